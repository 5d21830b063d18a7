/*
 * Draws one object's string list field as chips followed by a text input. A trimmed, non-empty
 * submission is appended, and at most one entry is removed per frame. Each write replaces the
 * whole list.
 */
using System.Linq;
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
/// Editable tag list of a string list field.
/// </summary>
class StringListControl : IWidget
{
    private readonly DbSession _session;
    private readonly Guid _objId;
    private readonly IField _field;

    public StringListControl(WidgetSetup setup)
    {
        _session = setup.Session;
        _objId = setup.ObjId;
        _field = setup.Field;
    }

    /// <inheritdoc/>
    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        Interactable box = default;
        using var scope = ChipBox.Enter(gui, context.ReadOnly, out box);

        var items = BuiltInValueAccessors.GetStringListFldValueForFrame(_session, _objId, _field.Id);
        // -1 means nothing to remove.
        var removed = -1;
        var index = 0;
        foreach (var item in items)
        {
            // The position-keyed scope keeps equal strings from sharing chip state.
            using var dataScope = gui.EnterDataScope(index);
            if (ChipBox.Chip(gui, item, !context.ReadOnly))
                removed = index;
            index++;
        }

        // In read-only mode, chips have no remove button and nothing is written.
        if (context.ReadOnly)
            return WidgetResult.None;

        var input = ChipBox.DrawInput(gui, box, BaseModelText.AddText);
        // A blank submission trims to empty and adds nothing; "  a " becomes "a".
        var text = input.Submitted ? input.Draft.ToString().Trim() : null;
        if (text is { Length: > 0 })
        {
            BuiltInValueAccessors.SetStringListFldValue(_session, _objId, _field.Id,
                [..BuiltInValueAccessors.GetStringListFldValue(_session, _objId, _field.Id), text]);
            input.Clear();
        }
        else if (input.RemoveLast && index > 0)
        {
            // index now equals the chip count, so with 3 chips entry 2 goes.
            removed = index - 1;
        }

        if (removed >= 0)
        {
            // Removal filters by position, so only one of several duplicates is removed. Any entry
            // added above sits past removed.
            BuiltInValueAccessors.SetStringListFldValue(_session, _objId, _field.Id,
                BuiltInValueAccessors.GetStringListFldValue(_session, _objId, _field.Id)
                    .Where((_, i) => i != removed).ToList());
        }

        return WidgetResult.None;
    }
}
