using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.ObjectViews;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Sets a single-valued association field with a dropdown of the objects of the field's target
/// type; choosing none clears the association.
/// </summary>
internal class DropdownAso : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly ReferenceField _field;
    private readonly ObjectSet _set;

    public DropdownAso(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        // The cast throws unless the configured field is a ReferenceField.
        _field = (ReferenceField)setup.Field;
        _set = new(new() { Sources = [new TypeSource { TypId = _field.OtherEntity.Id }] });
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        // Refreshed every frame, so objects created or deleted elsewhere show up in the list.
        _set.Update(_session);
        var current = _session.GetSingleAsoValue(_objId, _field.Id) ?? Guid.Empty;
        var picked = gui.DropDown(new Source(_session, _set.Ids), current,
                                  new GuiControls.DropDownOptions { AllowNone = true, MinWidth = 0, Readonly = context.ReadOnly });
        picked.LayoutNode.Width(Size.Expand());
        if (picked.Changed && !context.ReadOnly)
            _session.SetSingleAso(_objId, _field.Id, picked.Value == Guid.Empty ? null : picked.Value, _field.OtherId);
        return WidgetResult.None;
    }

    /// <summary>The target type's objects, each under its display name.</summary>
    private readonly struct Source(DbSession session, Guid[] ids) : IDropDownSource<Guid>
    {
        public int Count => ids.Length;
        public Guid this[int index] => ids[index];

        public GuiControls.DropDownItem Describe(Guid option)
        {
            var lookup = session.LookupObj<RootEntity>(option);
            return new(lookup.Presence == ObjPresence.Present ? lookup.Value.DisplayName : lookup.Presence.AbsentText());
        }
    }
}
