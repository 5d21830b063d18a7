/*
 * Shows a popup under a chip input listing objects of one entity type that match the typed text,
 * then an optional create row and a browse row that is always last, and returns the user's choice.
 * Draw runs each pass: it opens or closes the popup from focus, pointer and key events, and
 * rebuilds the query on the shared ObjectSet only when the text or entity changes. It also keeps
 * the highlight in _moved across passes. Row draws one entry, lets mouse hover move the highlight,
 * and fires on a left click or on submit while highlighted.
 */
using System;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using RalnoNia;
using Torridor.BaseModel.Entities;
using System.Numerics;

namespace Torridor.Ui.ObjectViews
{
    /// <summary>The add field's suggestions, listed under the field's drawn row</summary>
    internal sealed class ObjectSuggestions
    {
        /// <summary>
        /// Caps the match rows shown, counted after excluded ids are skipped.
        /// </summary>
        private const int Limit = 8;

        private readonly ObjectSet _matches = new();
        /// <summary>
        /// -1 means the highlight has not been moved since the query last changed, so a default is
        /// used. Otherwise it holds the row index chosen by arrow keys or hover.
        /// </summary>
        private int _moved = -1;
        /// <summary>
        /// The text the current query was built from, compared each pass to decide whether to
        /// rebuild.
        /// </summary>
        private string _text = "";

        /// <summary>Returns the user's action for the matches for <paramref name="input"/>
        /// as typed so far</summary>
        public Suggestion Draw(Gui gui, DbSession session, EntityDefinition entity,
            Interactable box, LayoutNode anchor, in ChipInput input, ReadOnlySpan<Guid> exclude,
            bool canCreate = false)
        {
            var popup = gui.GetPopup();

            if (!input.Focused)
            {
                popup.Close(false);
                return default;
            }

            if (box.OnGainedFocus() || box.OnPointerDown(MouseButtons.Left) || input.Changed ||
                box.OnKeyDown(Key.ArrowDown))
                popup.Open();
            else if (box.OnKeyDown(Key.Escape))
                popup.Close(false);

            if (!popup.IsOpen()) return default;

            // Keeps the previous text unless the draft changed this pass, but an emptied draft
            // always clears it.
            var text = _text;
            if (input.Changed)
                text = input.Draft.ToString();
            else if (input.Draft.IsEmpty)
                text = "";

            // Also rebuilds when the stored query does not have exactly one type source for this
            // entity.
            if (text != _text ||
                _matches.Query is not { Sources: [TypeSource { TypId: var type }] } || type != entity.Id)
            {
                _text = text;
                _matches.SetQuery(new ObjectQuery
                {
                    Sources = [new TypeSource { TypId = entity.Id }],
                    Filter = text.Length > 0 ? new FullTextCriterion { Value = text } : null,
                    Sorts = entity.PrimaryNameField is { } name
                        ? [new QuerySort { FieldId = name.Id }]
                        : [],
                });
                _moved = -1;
            }

            _matches.Update(session);

            // For example, 10 ids with 3 excluded gives 7, and 12 ids with none excluded stops at
            // 8.
            var shown = 0;
            foreach (var id in _matches.Ids)
                if (!exclude.Contains(id) && ++shown == Limit) break;
            // The create row sits directly after the matches and is -1 when absent.
            var create = canCreate && _text.Length > 0 ? shown : -1;

            var rows = shown + (create >= 0 ? 1 : 0);
            var browse = rows; // The Browse row, always last
            rows++;

            // With shown 3 and a create row, rows is 5: matches 0 to 2, create 3, browse 4. The
            // stored index is clamped because rows can shrink between passes.
            var highlighted = _moved < 0
                ? shown > 0 && _text.Length > 0 ? 0 : -1
                : Math.Min(_moved, rows - 1);

            if (box.OnKeyDownWithRepeat(Key.ArrowDown))
            {
                // From -1 this goes to 0. The extra pass redraws with the new highlight.
                _moved = Math.Min(highlighted + 1, rows - 1);
                gui.RequestPass("Suggestion moved");
            }
            else if (box.OnKeyDownWithRepeat(Key.ArrowUp) && highlighted > 0)
            {
                _moved = highlighted - 1;
                gui.RequestPass("Suggestion moved");
            }

            var action = default(Suggestion);
            using (popup.Enter(PopupPlacement.Below(anchor)))
            using (GuiControls.EnterDropDownFrame(gui, anchor))
            {
                gui.CurrentNode.Name("suggestions");
                var list = gui.CurrentNode.Rect;

                var row = 0;
                foreach (var id in _matches.Ids)
                {
                    // Counts only non-excluded ids, so it stops on the same id as the counting
                    // loop above.
                    if (row == shown) break;
                    if (exclude.Contains(id)) continue;

                    var value = session.LookupObj<RootEntity>(id);
                    // Scoping by the id's hash keeps each row's interaction state with its object
                    // rather than its position.
                    using (gui.EnterDataScope(id.GetHashCode()))
                        if (Row(gui, list, row, highlighted, false,
                            value.Presence == ObjPresence.Present
                                ? value.Value.DisplayName
                                : ObjPresenceText.AbsentText(value.Presence), input.Submitted))
                            action = new(SuggestionAction.Pick, id);
                    row++;
                }

                // Waits until loading ends so the hint does not flash while results are pending.
                if (shown == 0 && _text.Length > 0 && !_matches.IsLoading)
                {
                    using var _ = gui.Node().PaddingX(9).PaddingY(2).Enter();
                    gui.SetTextColor(in Colors.TextHint);
                    GuiControls.DrawDropDownEntry(gui, UiText.NoMatch(entity.Label, _text));
                }

                if (create >= 0 &&
                    Row(gui, list, create, highlighted, shown > 0, UiText.CreateNamed(entity.Label, _text),
                        input.Submitted))
                    action = new(SuggestionAction.Create, Guid.Empty);

                // Starts a group before Browse only when matches exist and no create row has
                // already started one.
                if (Row(gui, list, browse, highlighted, create < 0 && shown > 0, UiText.BrowseAll, input.Submitted))
                    action = new(SuggestionAction.Browse, Guid.Empty);
            }

            return action;
        }

        private bool Row(Gui gui, PgRect list, int row, int highlighted, bool groupStart, string text,
            bool submitted)
        {
            using var _ = GuiControls.EnterDropDownRow(gui, gui.Node(), list, row == highlighted, false, groupStart,
                out var rowInteractable);

            // Requiring mouse movement stops a still pointer from overriding arrow-key moves.
            if (rowInteractable.OnHover() && gui.Input.MouseDelta != Vector2.Zero && _moved != row)
            {
                _moved = row;
                gui.RequestPass("Suggestion hovered");
            }

            GuiControls.DrawDropDownEntry(gui, text);

            return rowInteractable.OnPointerDown(MouseButtons.Left) || (submitted && row == highlighted);
        }
    }
}
