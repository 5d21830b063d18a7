using System.Text.Json;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.Ui.ObjectViews;

/// <summary>
/// Makes a card stack of a set of objects, shared by the kanban board and the gallery.
///
/// Both need the same three things: the card's layout, the card's own menu entry to
/// draw and edit it, and the editor's draft between its opening and the entry's frame.
/// It is kept across frames rather than computed in the entry's push closure, which a
/// frame in which one exists discards without drawing, so that opening the editor
/// would not take effect.
/// </summary>
internal sealed class CardSource
{
    EntityDefinition? _entity;
    ObjectLayout? _layout;
    string _json = "";
    CardLayout? _card;

    // Cached by the version, so that a frame that changed nothing keeps the
    // resolution
    int _version = -1;

    CardView? _view;

    CardLayout? _viewFor;
    Guid _viewHidden;
    int _viewEdits;
    int _viewVersion = -1;

    // Kept across frames, see the class summary
    CardEditor? _editor;

    public CardView View(
        DbSession session, EntityDefinition entity, Guid hiddenFieldId = default)
    {
        // A draft for another entity would show that entity's fields, so the editor is dropped.
        if (_editor != null && _editor.Entity != entity)
            _editor = null;

        // While editing, the preview follows the draft rather than the stored card.
        var drafted = _editor?.Draft ?? Card(session, entity);
        // Edits is compared because the draft is changed in place and stays the same reference.
        var edits = _editor?.Edits ?? 0;

        // Resolving is linear in the entity's fields, and reading an image is disk I/O,
        // so it is not repeated for a frame that did not change
        if (_view == null
            || _viewFor != drafted
            || _viewHidden != hiddenFieldId
            || _viewEdits != edits
            || _viewVersion != session.Version)
        {
            _viewFor = drafted;
            _viewHidden = hiddenFieldId;
            _viewEdits = edits;
            _viewVersion = session.Version;
            _view = drafted.Resolve(session.ModelCollection, hiddenFieldId);
        }

        return _view;
    }

    /// Adds the card's editing entry, disabled when the host gave no authoring.
    public void AddEditEntry(
        ContextMenuBuilder menu, DbSession session, EntityDefinition entity)
    {
        var drafted = Card(session, entity);
        // Card has just set _layout, so it is filled here.
        var layout = _layout!.Value;
        var title = UiText.EditCardFor(entity.Label);
        if (ClientData.Host.IsEditable(layout))
        {
            menu.Add(title, Icons.Edit, () =>
                _editor = new CardEditor(
                    session.ModelCollection, entity, layout, drafted,
                    generated: _json.Length == 0));
        }
        else
        {
            menu.AddDisabled(title, Icons.Edit, UiText.CardNotEditable);
        }
    }

    /// Draws the editor, saving or closing it as it asks.
    public void DrawEditor(Gui gui, LayoutNode anchor)
    {
        if (_editor == null)
            return;

        // Keyed per editor instance, so a new editor does not inherit the previous popup's state.
        using var scope = gui.EnterDataScope(_editor.GetHashCode());
        var result = _editor.Draw(gui, anchor);
        if (result == CardEditorResult.Saved)
        {
            var layout = ClientData.Host.StoreLayout(_editor.Layout);
            // A generated card is stored as empty so it keeps following the model instead of
            // freezing a copy.
            layout.CardData = _editor.IsGenerated ? "" : _editor.Draft.ToJson();
            ClientData.TrySave();
            // Forces Card to read the stored value again on the next frame.
            _version = -1;
        }

        if (result != CardEditorResult.Open)
            _editor = null;
    }

    CardLayout Card(DbSession session, EntityDefinition entity)
    {
        if (_version == session.Version && _entity == entity && _card != null)
            return _card;

        var entityChanged = _entity != entity;
        _version = session.Version;
        _entity = entity;
        var layout = ClientData.Host.GetLayout(entity, ObjectLayout.KindEnum.Card);
        _layout = layout;
        var json = layout.CardData;

        // Read again only when the stored value changed or the entity did: An empty
        // value derives the layout from the model, which has to follow those
        if (json != _json || json.Length == 0 || entityChanged || _card == null)
        {
            _json = json;
            _card = CardLayout.Read(json, entity);
        }

        return _card;
    }
}
