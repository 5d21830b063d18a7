/*
 * Edits a boolean field through a checkbox. Each draw reads the stored value from the session and
 * writes the new value back when the user toggles it. The session, object and field are captured
 * from the setup once, at construction.
 */
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.BaseModel.Values;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>Yes/no editing via a checkbox; a change is written back unless the widget is read-only.</summary>
internal class BooleanControl : IWidget
{
	private readonly DbSession _session;
	private readonly Guid _objId;
	private readonly IField _field;

	public BooleanControl(WidgetSetup setup)
	{
		_session = setup.Session;
		_objId = setup.ObjId;
		_field = setup.Field;
	}

	public WidgetResult Draw(Gui gui, WidgetDrawContext context)
	{
		// Centres the checkbox vertically in the node the host placed the widget in.
		gui.CurrentNode.ContentAlignY(0.5f);
		Control<bool> checkbox = GuiControls.Checkbox(gui, _session.GetBooleanFldValue(_objId, _field.Id),
		                                              context.ReadOnly);
		// Testing ReadOnly here as well means no write happens in read-only mode, even if the
		// checkbox reports a change.
		if (checkbox.Changed && !context.ReadOnly)
			_session.SetBooleanValue(_objId, _field.Id, checkbox.Value);

		return WidgetResult.None;
	}
}
