using RalnoNia;
using Torridor.Data;

namespace Torridor.Ui.Controls;

/// <summary>
/// The editors of the built-in search filters, for field type UIs to draw as their search filter: each
/// edits its filter in place and tells whether it changed.
/// </summary>
public static class SearchFilterControls
{
    /// <summary>The match type, in <see cref="StringMatchType"/> order, and the text.</summary>
    public static bool DrawStringFilter(Gui gui, StringSearchFilter filter)
    {
        var changed = false;
        using (gui.Node().Width(Size.Expand()).FlowX().Gap(8).ContentAlignY(0.5f).Enter())
        {
            var type = gui.DropDown([UiText.Contains, UiText.Is, UiText.StartsWith, UiText.EndsWith, UiText.IsSimilarTo],
                (int)filter.Type, new GuiControls.DropDownOptions { MinWidth = 110 });
            if (type.Changed && type.Value != (int)filter.Type)
            {
                filter.Type = (StringMatchType)type.Value;
                changed = true;
            }

            var value = gui.TextInput(filter.Value, new GuiControls.TextInputOptions { Width = Size.Expand(), MinWidth = 0 });
            if (value.Changed)
            {
                filter.Value = value.Value;
                changed = true;
            }
        }

        return changed;
    }

    public static bool DrawBooleanFilter(Gui gui, BooleanSearchFilter filter)
    {
        var choice = gui.DropDown([UiText.IsChecked, UiText.IsNotChecked], filter.Value ? 0 : 1,
            new GuiControls.DropDownOptions { MinWidth = 120 });
        if (!choice.Changed || choice.Value == 0 == filter.Value)
            return false;
        filter.Value = choice.Value == 0;
        return true;
    }

    /// <summary>The operator, in <see cref="RangeOperator"/> order, then the start and, for Between, the end, each drawn by <paramref name="drawInput"/>.</summary>
    public static bool DrawRangeFilter<T>(Gui gui, RangeSearchFilter<T> filter, Func<Gui, T, Control<T>> drawInput)
        where T : unmanaged, IComparable<T>
    {
        var changed = false;
        using (gui.Node().Width(Size.Expand()).FlowX().Gap(8).ContentAlignY(0.5f).Enter())
        {
            var op = gui.DropDown([UiText.Is, UiText.IsBetween, UiText.IsAtLeast, UiText.IsAtMost],
                (int)filter.Operator, new GuiControls.DropDownOptions { MinWidth = 110 });
            if (op.Changed && op.Value != (int)filter.Operator)
            {
                filter.Operator = (RangeOperator)op.Value;
                changed = true;
            }

            using (gui.EnterDataScope("from"))
            {
                var from = drawInput(gui, filter.From);
                if (from.Changed)
                {
                    filter.From = from.Value;
                    changed = true;
                }
            }

            if (filter.Operator != RangeOperator.Between)
                return changed;
            gui.SetTextColor(Colors.TextMuted);
            gui.DrawText(UiText.And);
            using (gui.EnterDataScope("to"))
            {
                var to = drawInput(gui, filter.To);
                if (to.Changed)
                {
                    filter.To = to.Value;
                    changed = true;
                }
            }
        }

        return changed;
    }
}
