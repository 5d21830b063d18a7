using System.Linq;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Data.Model;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// Edits one card as a draft, opened next to the Edit menu.
///
/// A card is plain arrangement data, so unlike a layout there is no object to create
/// first and to discard with it: it is a value, saved by overwriting, and cancelling
/// simply leaves the stored card alone.
/// </summary>
internal sealed class CardEditor
{
    // Short: They sit beside a label in a narrow column
    readonly string[] _coverLabels = [UiText.None, UiText.Icon, UiText.CoverFile];

    readonly ModelCollection _model;
    readonly string _heading;
    readonly string _usedBy;

    readonly FieldDefinition[] _files;
    readonly DropDownItem[] _fileItems;

    readonly FieldDefinition[] _titles;
    readonly DropDownItem[] _titleItems;

    bool _opened;

    public readonly EntityDefinition Entity;
    public readonly ObjectLayout Layout;
    public bool IsGenerated;

    public CardLayout Draft;

    /// Times the draft was edited. Counted rather than compared so a re-added
    /// duplicate is still a change, and for keying the preview.
    public int Edits;

    public CardEditor(
        ModelCollection model, EntityDefinition entity, ObjectLayout layout,
        CardLayout card, bool generated)
    {
        _model = model;
        Entity = entity;
        IsGenerated = generated;
        Layout = layout;
        // Copied so edits stay in the draft and cancelling leaves the stored card untouched.
        Draft = card.Copy();
        _heading = UiText.CardFor(entity.Label);
        _usedBy = UiText.CardUsedBy(entity.Label);
        // Only file fields can be a cover, so the cover drop-down lists just these.
        _files = entity.GetAllFieldDefinitions().Where(CardLayout.IsFile).ToArray();
        _fileItems = _files.Select(x => new DropDownItem(x.Label, x.TypeIcon)).ToArray();
        // Index i in _titles is item i + 1 in _titleItems, because the display name takes item 0.
        _titles = entity.GetAllFieldDefinitions().AsSpan().ToArray();
        List<DropDownItem> titles = [new DropDownItem(UiText.DisplayName)];
        titles.AddRange(_titles.Select(x => new DropDownItem(x.Label, x.TypeIcon)));
        _titleItems = titles.ToArray();
    }

    /// Draws the draft. The editor closes itself when the popup closes by any means.
    public CardEditorResult Draw(Gui gui, LayoutNode anchor)
    {
        var popup = gui.GetPopup();

        // The first call opens the popup; on later calls a closed popup means it was dismissed
        // from outside, which counts as cancelling.
        if (!_opened)
        {
            popup.Open();
            _opened = true;
        }
        else if (!popup.IsOpen())
        {
            return CardEditorResult.Cancelled;
        }

        var result = CardEditorResult.Open;

        var addField = gui.GetPicker<IField>();
        var addBadge = gui.GetPicker<IField>();
        // Pickers deliver their choice on a later frame, so results are read before drawing. A
        // null pick is a dismissed picker and changes nothing.
        if (addField.TryGetPicked(out var field) && field != null)
        {
            Draft.Fields.Add(field.Id);
            MarkEdited();
        }

        if (addBadge.TryGetPicked(out var badge) && badge != null)
        {
            Draft.Badges.Add(badge.Id);
            MarkEdited();
        }

        using var scope = popup.Enter(
            PopupPlacement.Anchored(anchor).Offset(0f, ObjectLayoutActions.ContextMenuGap),
            PopupBehavior.Transient);
        using var node = gui.Node()
            .Name("card-editor")
            .Width(420f)
            .Padding(16f, 14f)
            .Gap(12f)
            .Enter();

        gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode);

        using (gui.Node().Width(Size.Expand()).Gap(2f).Enter())
        {
            gui.TextSize = 15f;
            gui.TextFont = Fonts.FontSemiBold;
            gui.TextColor = Colors.TextTitle;
            gui.DrawText(_heading);

            gui.TextSize = 12f;
            gui.TextFont = Fonts.FontRegular;
            gui.TextColor = Colors.TextMuted;
            gui.DrawText(_usedBy);
        }

        DrawCover(gui);
        DrawTitle(gui);

        // Separate data scopes keep the two row lists and pickers, fetched the same way, from
        // sharing state.
        using (gui.EnterDataScope(2))
            DrawList(gui, UiText.CardFields, Draft.Fields, UiText.AddField, addField);
        using (gui.EnterDataScope(3))
            DrawList(gui, UiText.Badges, Draft.Badges, UiText.AddBadge, addBadge);

        using (gui.Node().Width(Size.Expand()).FlowX().Gap(8f).ContentAlignY(0.5f).Enter())
        {
            if (gui.Link(UiText.ResetToGenerated))
            {
                // Stop storing the custom layout rather than store a copy of the
                // generated one, so that it keeps following the model
                Draft = CardLayout.Generated(Entity);
                MarkEdited();
                // Set after MarkEdited, which clears it; the other order would save the generated
                // layout as a custom one.
                IsGenerated = true;
            }

            gui.Node().Width(Size.Expand());
            if (gui.Button(UiText.Cancel, false))
                result = CardEditorResult.Cancelled;
            if (gui.Button(UiText.Save, true))
                result = CardEditorResult.Saved;
        }

        // Both Save and Cancel close the popup, so the next Draw never sees a stale open state.
        if (result != CardEditorResult.Open)
            popup.Close();

        return result;
    }

    void DrawCover(Gui gui)
    {
        using (gui.EnterLabeledRow(UiText.Cover))
        {
            var cover = gui.SegmentedControl(_coverLabels, (int)Draft.Cover);
            if (cover.Changed)
            {
                Draft.Cover = (CardCover)cover.Value;

                // Pick a file right away, so that the list is not shown empty
                if (Draft.Cover == CardCover.Field
                    && Draft.CoverFieldId == Guid.Empty
                    && _files.Length > 0)
                {
                    // Only filled when no field was chosen before, so switching away and back
                    // keeps the earlier pick.
                    Draft.CoverFieldId = _files[0].Id;
                }

                MarkEdited();
            }

            // With no file fields there is nothing to pick; the cover stays File with no field.
            if (Draft.Cover != CardCover.Field || _files.Length == 0)
                return;

            using (gui.EnterDataScope(1))
            {
                var file = gui.DropDown(_fileItems, IndexOf(_files, Draft.CoverFieldId),
                    new DropDownOptions { MinWidth = 120f });
                // A negative value means nothing is selected and is ignored.
                if (file.Changed && file.Value >= 0)
                {
                    Draft.CoverFieldId = _files[file.Value].Id;
                    MarkEdited();
                }
            }
        }
    }

    void DrawTitle(Gui gui)
    {
        using (gui.EnterLabeledRow(UiText.Title))
        {
            // 0 = the display name, otherwise a field
            var drop = gui.DropDown(_titleItems, IndexOf(_titles, Draft.TitleFieldId) + 1);
            if (drop.Changed)
            {
                // A stored field that no longer exists gives IndexOf -1, so it shows as item 0,
                // the display name.
                Draft.TitleFieldId = drop.Value <= 0 ? Guid.Empty : _titles[drop.Value - 1].Id;
                MarkEdited();
            }
        }
    }

    void DrawList(
        Gui gui, string label, List<Guid> ids, string add, Picker<IField> picker)
    {
        var rows = gui.GetRowList<Guid>();
        using (gui.Node().Width(Size.Expand()).Gap(4f).Enter())
        {
            gui.TextFont = Fonts.FontMedium;
            gui.TextColor = Colors.TextLabel;
            gui.DrawText(label);
            gui.TextFont = Fonts.FontRegular;

            using (var list = rows.Begin(gui))
            {
                foreach (var id in ids)
                {
                    using var row = rows.Row(gui, id, dragAndDrop: true);
                    gui.TextColor = Colors.Text;
                    // An id whose field was deleted still keeps its row, shown as empty, so it can
                    // be removed.
                    if (_model.TryGetById<IField>(id, out var field))
                        gui.DrawText(field.Label);
                    else
                        gui.DrawText(BaseModel.BaseModelText.EmptyInParentheses);

                    gui.Node().Width(Size.Expand());
                    rows.RemoveButton(gui);
                }
            }

            // Apply writes reorders and removals back into ids and reports whether anything
            // changed.
            if (rows.Apply(ids))
                MarkEdited();

            if (gui.Link(add, Icons.Plus))
            {
                // Offer each field only once
                var options = Entity.GetAllFields()
                    .Where(x => !ids.Contains(x.Id))
                    .ToArray();
                picker.Open(ClientData.PickFromList(add, options, x => x.Label, x => x.TypeIcon));
            }
        }
    }

    void MarkEdited()
    {
        Edits++;
        // Any edit makes the draft a custom layout, even if it matches the generated one.
        IsGenerated = false;
    }

    static int IndexOf(FieldDefinition[] fields, Guid id)
    {
        for (var i = 0; i < fields.Length; i++)
        {
            if (fields[i].Id == id)
                return i;
        }

        return -1;
    }
}

/// <summary>What the object-layout editors share.</summary>
internal static class ObjectLayoutActions
{
    /// <summary>The gap between a menu or popover and what opened it, as the layout editor's block popover has it.</summary>
    public const float ContextMenuGap = 6f;
}
