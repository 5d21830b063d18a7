using System;
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Ui.Controls;

/// <summary>Owns the table cell editor of one table, or of one cell of a particular display, which stays open across frames for as long as its cell is in edit mode (<seealso cref="IFieldTypeUi.CreateCellEditor" />).</summary>
/// <remarks>This is, like the <seealso cref="Picker{T}" />, a small manual lifetime to which <c>using</c> scopes and dependency providers are too confined.</remarks>
internal sealed class CellEditorSlot
{
	private ICellEditor? _editor;
	private (Guid Obj, Guid Field)? _editing;

	public void Draw(Gui gui, DbSession session, Guid objId, FieldDefinition field, EditContext editContext)
	{
		var widget = Host.ClientData.Host.Widgets.FieldTypeUi(field.FieldType);
		// A different object or field disposes the old editor and creates a new one, so at most
		// one editor is ever open.
		if (_editing is not ({ } editingObj, { } editingField) || editingObj != objId || editingField != field.Id)
		{
			Close();
			_editing = (objId, field.Id);
			_editor = widget.CreateCellEditor(session, objId, field);
		}

		// CreateCellEditor may return null, in which case the cell is drawn as a plain value while
		// still counted as being edited.
		if (_editor is { } editor)
			editor.Draw(gui, editContext);
		else
			widget.DrawTableCellValue(gui, session, objId, field);
	}

	/// <summary>Releases the open editor, if any, and forgets the edited cell.</summary>
	public void Close()
	{
		(_editor as IDisposable)?.Dispose();
		_editor = null;
		_editing = null;
	}
}
