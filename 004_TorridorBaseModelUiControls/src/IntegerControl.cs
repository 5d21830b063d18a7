/*
 * Edits 64-bit integer fields in two places. IntegerControl draws a number field on a form and
 * writes the value back when it changes. IntegerFieldUi serves tables: it formats the stored value
 * as cell text, creates an inline cell editor, and draws a range filter for searches. Both read
 * and write through BuiltInValueAccessors, using the session, object id and field id.
 */
using System;
using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.BaseModel.Ui.Controls;

internal class IntegerControl(WidgetSetup setup) : IWidget
{
    private readonly DbSession _session = setup.Session;
    private readonly Guid _objId = setup.ObjId;
    private readonly IField _field = setup.Field;

    /// <inheritdoc />
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        var field = GuiControls.NumberField(
            gui,
            BuiltInValueAccessors.GetIntegerFldValue(_session, _objId, _field.Id),
            context.Errors, 
            200f,
            context.ReadOnly);
        
        // Let the field shrink below its default minimum width.
        field.LayoutNode.MinWidth(0f);
        
        // Focus is requested only on frames where the host sets Focus.
        if (context.Focus)
            field.ValueInteractable.RequestFocus();
        
        // Writing needs both a change and an editable context, so a read-only form never stores a
        // value.
        if (field.Changed && !context.ReadOnly)
        {
            BuiltInValueAccessors.SetIntegerFldValue(_session, _objId, _field.Id, field.Value);
        }

        // The width is set after the field is drawn, so the row expands while the minimum width
        // stays at 0.
        field.LayoutNode.Width(Size.Expand());

        return WidgetResult.None;
    }
}

internal sealed class IntegerFieldUi : IFieldTypeUi
{
    public void DrawTableCellValue(Gui gui, DbSession session, Guid objId, FieldDefinition field)
    {
        // 24 characters fit any long; the longest, long.MinValue, takes 20 including its sign.
        // TryFormat therefore always succeeds here.
        Span<char> buf = stackalloc char[24];
        BuiltInValueAccessors.GetIntegerFldValue(session, objId, field.Id).TryFormat(buf, out var len);
        GuiControls.DrawFrameText(gui, session, buf[..len]);
    }
    
    public ICellEditor CreateCellEditor(DbSession session, Guid objId, FieldDefinition field) 
        => new CellEditor(session, objId, field);

    /// <summary>
    /// The filter must be a RangeSearchFilter&lt;long&gt;, or the cast throws. Each bound is drawn
    /// as an editable 80-pixel number field with no errors.
    /// </summary>
    public bool DrawSearchFilter(Gui gui, FieldDefinition field, ISearchFilter filter) => 
        SearchFilterControls.DrawRangeFilter<long>(gui, (RangeSearchFilter<long>)filter, static (g, v) => 
            GuiControls.NumberField(g, v, [], 80f, false));
    
    private sealed class CellEditor(DbSession session, Guid objId, FieldDefinition field) : ICellEditor
    {
        public unsafe void Draw(Gui gui, EditContext editContext)
        {
            using (gui.Node().Width(Size.Expand()).ContentAlignY(0.5f).Enter())
            {
                var interactable = gui.CurrentNode.GetInteractable().MakeFocusable();
                if (gui.State.GuiMode == GuiMode.Edit)
                    interactable.PassThroughPropagation();
                
                // I-beam cursor on hover while focused; losing focus commits the edit.
                if (interactable.OnHover() && interactable.HasFocus())
                    gui.SetCursor(PgCursor.Text);
                
                // Losing focus reports the change to the edit context.
                if (interactable.OnLostFocus())
                    editContext.HasChanged();
                
                // Written only when the edit is accepted and the text parses as a number; otherwise the old value stays.
                var current = BuiltInValueAccessors.GetIntegerFldValue(session, objId, field.Id).ToString();
                var edited = GuiControls.DrawEditableText2(gui, current, gui.CurrentNode, interactable, out var accepted);
                if (!accepted)
                    return;

                // Pinned only for the parse; a value that does not parse as a 64-bit integer leaves the
                // stored value unchanged.
                fixed (char* p = edited)
                    if (GuiControls.TryParseNumber(new View<char>(p, edited.Length), out long val))
                        BuiltInValueAccessors.SetIntegerFldValue(session, objId, field.Id, val);
            }
        }
    }
}
