using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using RalnoNia;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// How a string field is shown in the table: its text as-is. Editing is a
/// single-line cell editor.
/// </summary>
sealed class StringFieldUi : IFieldTypeUi
{
    /// <inheritdoc/>
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        gui.DrawFrameText(session, BuiltInValueAccessors.GetStringFldValueForFrame(session, objId, field.Id));
    }

    /// <inheritdoc/>
    /// <remarks>
    /// The editor is a focusable node that shows the text cursor while hovered
    /// and focused, and signals the change when it loses focus.
    /// </remarks>
    public ICellEditor? CreateCellEditor(DbSession session, Guid objId, FieldDefinition field)
    {
        return new CellEditor(session, objId, field);
    }

    /// <summary>
    /// The <see cref="StringFieldUi"/> cell editor.
    /// </summary>
    private sealed class CellEditor : ICellEditor
    {
        private DbSession _session;
        private Guid _objId;
        private FieldDefinition _field;

        public CellEditor(DbSession session, Guid objId, FieldDefinition field)
        {
            _session = session;
            _objId = objId;
            _field = field;
        }

        /// <inheritdoc/>
        public void Draw(Gui gui, EditContext editContext)
        {
            using var scope = gui.Node(Size.Expand()).ContentAlignY(0.5f).Enter();
            // The node is focusable on hover, so a click into the cell gives it focus.
            var interactable = gui.CurrentNode.GetInteractable()
                .MakeFocusable(Interactions.Hover, FocusReason.Script);
            // While receiving input, events pass through to the parent so table handling of the
            // cell still sees them.
            if (gui.State.GuiMode == GuiMode.ReceivingInput)
                interactable.PassThroughPropagation();

            if (interactable.OnHover() && interactable.HasFocus())
                gui.SetCursor(PgCursor.Ibeam);

            // Focus is requested on every frame StartFocused is set, and the caller decides when
            // to clear it.
            if (editContext.StartFocused)
                interactable.RequestFocus(FocusReason.Script);
            // Losing focus is what tells the table the edit is finished.
            if (interactable.OnLostFocus())
                editContext.HasChanged();

            // The value is read fresh each frame, so an edit written last frame is the text shown
            // now.
            var value = BuiltInValueAccessors.GetStringFldValue(_session, _objId, _field.Id);
            var editedText = gui.DrawEditableText2(value,
                gui.CurrentNode, interactable, out var editedTextChanged,
                Interactions.None, true,
                false, false, false, editContext.SelectAll);
            // The text is written to the database on each change, not only when focus is lost.
            if (editedTextChanged)
                BuiltInValueAccessors.SetStringFldValue(_session, _objId, _field.Id, editedText);
        }
    }
}
