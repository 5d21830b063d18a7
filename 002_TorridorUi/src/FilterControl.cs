using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using Torridor.Ui.ObjectViews;
using CritType = Torridor.Data.DatabaseLayer.AssocCriterion.AssocCriterionType;

namespace Torridor.Ui;

[SuppressMessage("ReSharper", "UsageOfDefaultStructEquality")]
internal class FilterControl
{
    public static Control<bool> DrawFilterToggle(RalnoNia.Gui gui, List<ISearchCriterion> criterions, bool open)
    {
        Interactable interactable;
        PgColor color;
        using (gui.Node().Height(Size.Expand()).PaddingX(4f).ContentAlignY().Enter())
        using (gui.Node().Height(20f).FlowX().PaddingX(5f).Gap(4f).ContentAlign().Enter())
        {
            interactable = gui.CurrentNode.GetInteractable();

            var nonEmpty = criterions.Count > 0;
            // An active filter set keeps the accent fill even when the panel is closed; the hover
            // fill only shows while nothing is active.
            if (nonEmpty)
                gui.DrawSdBackgroundRect(4f).SolidColor(Colors.AccentSubtle);
            else if (open || interactable.OnHover())
                gui.DrawSdBackgroundRect(4f).SolidColor(Colors.SurfaceHover);

            color = nonEmpty ? Colors.Accent : Colors.TextMuted;
            Icons.DrawIcon(gui, Icons.Filter, 12f, color);
            if (nonEmpty)
            {
                gui.SetTextFont(Fonts.FontSemiBold);
                float num = 12f;
                gui.SetTextSize(ref num);
                gui.SetTextColor(ref color);
                gui.DrawText(criterions.Count.ToString());
            }

            gui.AddTooltip(gui.CurrentNode, new Tooltip(open ? UiText.HideFilters : UiText.ShowFilters, default(Shortcut)));

            var clicked = interactable.OnClick();
            return new Control<bool>
            {
                Value = clicked,
                Changed = clicked,
                ValueInteractable = interactable,
                LayoutNode = gui.CurrentNode,
            };
        }
    }

    /// <summary>
    /// Returns true when "add condition" was clicked; the caller runs PickCondition and appends the
    /// result. Edits to the list are reported through changed.
    /// </summary>
    public static bool DrawFilters(RalnoNia.Gui gui, DbSession session, EntityDefinition selectedType, List<ISearchCriterion> criterions, out bool changed)
    {
        var didPickFilter = false;
        changed = false;
        using (gui.Node().Width(Size.Expand()).Gap(8f).Enter())
        {
            int removed;
            using (gui.Node().Width(Size.Expand()).Height(20f).FlowX().Gap(10f).ContentAlignY().Enter())
            {
                using (gui.Node().Enter())
                {
                    gui.SetTextFont(Fonts.FontSemiBold);
                    float num = 11f;
                    gui.SetTextSize(ref num);
                    gui.SetTextColor(ref Colors.TextHint);
                    gui.DrawText(UiText.FiltersHeading);
                }

                using (gui.Node().Width(Size.Expand()).Height(1f).Enter())
                    Drawing.DrawBackgroundRect(gui, ref Colors.SurfaceHover);

                // Clicking Clear on an empty list does not report a change.
                if (Controls.GuiControls.Link(gui, UiText.Clear, null, Colors.TextMuted, Colors.TextTitle) && criterions.Count > 0)
                {
                    criterions.Clear();
                    changed = true;
                }
            }

            // The removal is stored and applied after the loop, so the list is not shortened while
            // it is being walked by index.
            removed = -1;
            for (var i = 0; i < criterions.Count; i++)
            {
                // An inverted condition is a NotCriterion wrapping the real one. The row edits the
                // inner condition and keeps the wrapper only as a flag.
                NotCriterion wasInverted = criterions[i] as NotCriterion;
                var condition = wasInverted?.Criterion ?? criterions[i];
                // The data scope is keyed by object identity, not list position. A row's widget
                // state therefore follows its condition when an earlier row is removed, and a
                // replaced condition starts with fresh state.
                using var scope = gui.EnterDataScope(RuntimeHelpers.GetHashCode(condition));
                using (gui.Node().Width(Size.Expand()).FlowX().Gap(8f).Padding(4f, 2f).Enter())
                {
                    if (wasInverted != null)
                        gui.DrawSdBackgroundRect(4f).SolidColor(Colors.FilterHighlight);
                    var field = selectedType.Model.Collection.GetById<IField>(FieldOf(condition));
                    using (gui.Node().Width(140f).Height(29f).FlowX().Gap(5f).ContentAlignY().Enter())
                    {
                        gui.SetClipRect(gui.CurrentNode.Rect);
                        var wordWrap = WordWrap.None;
                        gui.SetWordWrap(ref wordWrap);
                        if (wasInverted != null)
                        {
                            using (gui.Node().PaddingX(4f).PaddingY(1f).Enter())
                            {
                                gui.DrawSdBackgroundRect(3f).SolidColor(Colors.FilterBadge);
                                gui.SetTextFont(Fonts.FontSemiBold);
                                float num = 10f;
                                gui.SetTextSize(ref num);
                                var color = Colors.OnAccent;
                                gui.SetTextColor(ref color);
                                gui.DrawText(UiText.Not);
                            }
                        }

                        float textSize = 13f;
                        gui.SetTextSize(ref textSize);
                        var color2 = Colors.TextTitle;
                        gui.SetTextColor(ref color2);
                        gui.DrawText(field.Label);
                    }

                    // Plain field filters edit their filter object in place and only report the
                    // change. Reference conditions may be replaced by a new object, so the result
                    // is written back and the NOT wrapper is kept.
                    if (field is FieldDefinition { FieldType: var fieldType } fieldDef)
                        changed |= Host.ClientData.Host.Widgets.FieldTypeUi(fieldType).DrawSearchFilter(gui, fieldDef, ((FieldCriterion)condition).GetFilter(fieldDef));
                    else if (field is ReferenceField refField && DrawReferenceCondition(gui, session, refField, ref condition))
                    {
                        criterions[i] = wasInverted == null ? condition : new NotCriterion { Criterion = condition };
                        changed = true;
                    }

                    using (gui.Node().Height(29f).FlowX().Gap(8f).ContentAlignY().Enter())
                    {
                        // The button shows as toggled while the condition is inverted. Clicking it
                        // either wraps the inner condition or unwraps it.
                        if (GuiControls.IconButton(gui, Icons.Minus, new Tooltip(wasInverted != null ? UiText.DontInvertCondition : UiText.InvertCondition, default(Shortcut)), 22f, false, wasInverted != null))
                        {
                            criterions[i] = wasInverted == null ? new NotCriterion { Criterion = condition } : condition;
                            changed = true;
                        }

                        if (GuiControls.IconButton(gui, Icons.Cross, new Tooltip(UiText.RemoveCondition, default(Shortcut)), 22f, false))
                            removed = i;
                    }
                }
            }

            if (removed >= 0)
            {
                criterions.RemoveAt(removed);
                changed = true;
            }

            var addCondition = GuiControls.Link(gui, UiText.AddCondition, Icons.Plus);
            addCondition.LayoutNode.PaddingLeft(8f).Height(24f);
            didPickFilter = addCondition;
        }

        return didPickFilter;
    }

    /// <summary>
    /// Returns Guid.Empty for condition kinds without a field. In DrawFilters such a lookup has to
    /// resolve to a field, because field.Label is read without a check.
    /// </summary>
    public static Guid FieldOf(ISearchCriterion condition) =>
            condition switch
            {
                FieldCriterion fc => fc.FieldId,
                TargetsCriterion fc => fc.FieldId,
                AssocCriterion fc => fc.FieldId,
                _ => Guid.Empty,
            };

    /// <summary>
    /// Returns true when the condition changed. The condition may be replaced outright, for example
    /// when the mode switches between a target list and an emptiness check.
    /// </summary>
    private static bool DrawReferenceCondition(RalnoNia.Gui gui, DbSession session, ReferenceField reference, ref ISearchCriterion condition)
    {
        // The index follows the dropdown order: Any of, All of, Is empty. Any other condition kind
        // gets -1 and is shown as read-only text.
        var selectedIndex = condition switch
        {
            TargetsCriterion { Match: TargetsCriterion.MatchType.Any } => 0,
            TargetsCriterion => 1,
            AssocCriterion { Type: CritType.Empty } => 2,
            _ => -1,
        };
        using (gui.Node().Width(Size.Expand()).Gap(8f).FlowX().Enter())
        {
            using (gui.Node().Height(29f).ContentAlignY().Enter())
            {
                if (selectedIndex < 0)
                {
                    float textSize = 13f;
                    gui.SetTextSize(ref textSize);
                    gui.SetTextColor(ref Colors.TextMuted);
                    gui.DrawText(UiText.MatchesCondition);
                    return false;
                }

                var modeChoice = GuiControls.DropDown(gui, [UiText.AnyOf, UiText.AllOf, UiText.IsEmpty], selectedIndex, new GuiControls.DropDownOptions { MinWidth = 100 });
                if (modeChoice.Changed && modeChoice.Value != selectedIndex)
                {
                    condition = modeChoice.Value switch
                    {
                        2 => new AssocCriterion { FieldId = reference.Id, Type = CritType.Empty },
                        _ => new TargetsCriterion
                        {
                            FieldId = reference.Id,
                            Targets = (condition as TargetsCriterion)?.Targets ?? [],
                            Match = modeChoice.Value == 0 ? TargetsCriterion.MatchType.Any : TargetsCriterion.MatchType.All,
                        },
                    };
                    // Returning right after a mode change skips the chip editor for this frame,
                    // because it would be working on the replaced condition.
                    return true;
                }
            }

            if (!(condition is TargetsCriterion crit))
                return false;

            var changed = false;
            var picker = gui.GetPicker<RootEntity?>();

            using (ChipBox.Enter(gui, false, out var inputInteractable))
            {
                // Only one removal per frame is honoured. A backspace on the empty input removes
                // the last chip, and it wins over a chip's own remove button.
                var removed = -1;
                var drawLayout = gui.CurrentNode;
                for (var i = 0; i < crit.Targets.Length; i++)
                {
                    if (ChipBox.ObjectChip(gui, session, crit.Targets[i], true))
                        removed = i;
                }

                var chipInput = ChipBox.DrawInput(gui, inputInteractable, UiText.AddEllipsis);
                if (chipInput.RemoveLast && crit.Targets.Length != 0)
                    removed = crit.Targets.Length - 1;

                var suggestion = ScopedGui.Current.GetObj<ObjectSuggestions>().Draw(gui, session, reference.OtherEntity, inputInteractable, drawLayout, in chipInput, crit.Targets);
                if (suggestion.Action == SuggestionAction.Pick)
                {
                    // Each change builds a new array rather than resizing the old one, so any
                    // earlier reference to Targets is left as it was.
                    crit.Targets = [.. crit.Targets, suggestion.ObjId];
                    chipInput.Clear();
                    changed = true;
                }
                else if (suggestion.Action == SuggestionAction.Browse)
                {
                    picker.Open(ClientData.Pick(reference.OtherEntity, null));
                    chipInput.Clear();
                }

                if (removed >= 0)
                {
                    // Removal is by position, so only the clicked occurrence of a repeated id is
                    // dropped.
                    crit.Targets = crit.Targets.Where((a, index) => index != removed).ToArray();
                    changed = true;
                }
            }

            // The picker result may arrive in a later frame than the Browse action, so it is
            // checked outside the chip box. Ids already present are ignored.
            if (picker.TryGetPicked(out var p) && p.HasValue)
            {
                if (!crit.Targets.Contains(p.Value.ObjId))
                {
                    crit.Targets = [.. crit.Targets, p.Value.ObjId];
                    changed = true;
                }
            }

            return changed;
        }
    }

    public static async Task<ISearchCriterion?> PickCondition(EntityDefinition selectedType)
    {
        // Computed fields and lazy references are not offered as filter targets.
        var allFields = selectedType.GetAllFields()
            .Where(x => x is FieldDefinition { IsComputed: false } or ReferenceField { IsLazy: false })
            .ToArray();
        var pickedField = await Host.ClientData.PickFromList(UiText.ChooseField, allFields, x => x.Label, x => x.TypeIcon);
        return pickedField switch
        {
            FieldDefinition f => new FieldCriterion { FieldId = f.Id, Filter = f.Search.CreateDefaultFilter() },
            ReferenceField f => new TargetsCriterion { FieldId = f.Id },
            _ => null,
        };
    }
}
