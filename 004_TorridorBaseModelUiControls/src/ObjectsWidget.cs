using System.Collections.Immutable;
using System.Text.Json;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Host;
using Torridor.Ui.ObjectViews;
using Torridor.Ui.Controls;
using KindEnum = Torridor.BaseModel.Entities.View.KindEnum;

namespace Torridor.BaseModel.Ui.Controls;

/// The Objects widget: a set view that shows one of three things - a single type, a free query,
/// or a saved view object - and lets its options switch the one being shown. All three render
/// through the same object-view block.
internal
sealed class ObjectsWidget : IWidget
{
    private static readonly KindEnum[] Kinds = [KindEnum.List, KindEnum.Grid, KindEnum.Kanban, KindEnum.Gallery];

    private readonly DbSession _session;

    /// The definition as saved. Every change is saved back immediately.
    private ObjectsDefinition _definition;

    private ObjectViewBlock? _block;
    private bool _built;

    // A linked view's row is reread when the session version changes, and its query decoded
    // again only when its query or kind changed.
    private int _linkedVersion;
    private string? _linkedQuery;
    private KindEnum _linkedKind;
    private string? _linkedName;

    public ObjectsWidget(WidgetSetup setup)
    {
        _session = setup.Session;
        _definition = Read(setup.Data);
        // Minus one cannot match a session version, assuming versions start at zero or above, so
        // the first linked draw always reads the view row.
        _linkedVersion = -1;
    }

    public WidgetResult Draw(Gui gui, WidgetDrawContext context)
    {
        // A linked view draws from its own row; anything else from this content's query.
        if (_definition.View is { } viewId)
            DrawLinked(gui, viewId, context);
        else
            DrawInline(gui, context);
        return WidgetResult.None;
    }

    public WidgetResult DrawOptions(Gui gui)
    {
        Picker<ObjectsDefinition> viewPicker = gui.GetPicker<ObjectsDefinition>();
        ObjectsDefinition? next = null;

        // A direct title, because this one belongs to the object: a linked view's name lives
        // with that view, and shows on its own card until this is set.
        using (gui.EnterLabeledRow(UiText.Title))
        {
            Control<string> title = gui.TextInput(
                _definition.Title ?? "",
                new Torridor.Ui.Controls.GuiControls.TextInputOptions { Width = Size.Expand(), MinWidth = 0 });
            if (title.Changed)
            {
                // An emptied title is stored as null, so a linked view's own name shows again on
                // its card.
                _definition = _definition with { Title = title.Value.Length > 0 ? title.Value : null };
                // Returning at once saves the title alone; any other option change in the same
                // frame is picked up on a later frame.
                return WidgetResult.Save(Write(_definition));
            }
        }

        if (_definition.View is { } viewObjId)
        {
            // A linked view shows its name, with a link to choose a different one.
            using (gui.EnterLabeledRow(UiText.View))
            {
                using (gui.Node().Width(Size.Expand()).Height(28).ContentAlignY(0.5f).Enter())
                    gui.DrawText(_linkedName ?? "");
                if (gui.Link(BaseModelText.Change))
                    viewPicker.Open(ChooseView());
            }

            // Leaving the view drops back to an empty type object, keeping the title.
            if (gui.Link(BaseModelText.ShowTypeInstead))
                next = new ObjectsDefinition(null, null, null, _definition.Title);
        }
        else
        {
            // The type shown in the dropdown is read back from the built block's query, so it
            // stays null until the first draw has built the block.
            EntityDefinition? pickedType = _block == null ? null : ObjectSet.ListedEntity(_session.ModelCollection, _block.Query);

            using (gui.EnterLabeledRow(UiText.Type))
            {
                Control<EntityDefinition?> type = gui.DropDown(
                    new EntityDropDownSource(_session.ModelCollection.EntityDefinitionsWithoutLinks.AsSpan()),
                    pickedType,
                    new Torridor.Ui.Controls.GuiControls.DropDownOptions { MinWidth = 0, HasIcons = true });
                type.LayoutNode.Width(Size.Expand());
                // Picking a type starts a fresh single-type query and keeps the current kind,
                // falling back to list when none is set.
                if (type.Changed && type.Value is { } picked)
                    next = new ObjectsDefinition(
                        new ObjectQuery { Sources = [new TypeSource { TypId = picked.Id }] },
                        _definition.Kind ?? KindEnum.List.Id,
                        null,
                        _definition.Title);
            }

            // The kind switcher sits on the type, where you come to look at it; a view's own kind
            // is its definition's, changed from inside the view instead.
            if (_definition.Query != null)
            {
                // A stored kind outside the four listed leaves the index at minus one, so no
                // segment shows as selected.
                int kindIndex = -1;
                for (int i = 0; i < Kinds.Length; i++)
                    if (Kinds[i].Id == _definition.Kind) kindIndex = i;
                using (gui.EnterLabeledRow(BaseModelText.ShowAs))
                {
                    Control<int> kind = gui.SegmentedControl([UiText.List, BaseModelText.Grid, BaseModelText.Kanban, UiText.Gallery], kindIndex);
                    kind.LayoutNode.Width(Size.Expand());
                    if (kind.Changed)
                        next = _definition with { Kind = Kinds[kind.Value].Id };
                }
            }

            if (gui.Link(BaseModelText.ShowSavedView))
                viewPicker.Open(ChooseView());
        }

        // A free query is saved with this content; a view's query is saved on the view itself.
        ObjectQuery? authored = _block?.DrawOptions(gui);
        if (authored != null)
        {
            // An edited free query is saved into this content at once; a linked view's query is
            // written onto the view row instead, and this content's own definition is left
            // unchanged.
            if (_definition.View == null)
            {
                _definition = _definition with { Query = authored };
                return WidgetResult.Save(Write(_definition));
            }

            ObjLookup<View> linkedView = _session.LookupObj<View>(_definition.View.Value);
            if (linkedView.Presence == ObjPresence.Present)
            {
                // A view that is not present at this moment drops the edit silently.
                View linked = linkedView.Value;
                linked.Query = authored.Encode();
                ClientData.TrySave();
            }
        }

        // A picked view takes the current title, because the definition built by ChooseView
        // carries none.
        if (viewPicker.TryGetPicked(out ObjectsDefinition? pickedView) && pickedView != null)
            next = pickedView with { Title = _definition.Title };
        if (next == null) return WidgetResult.None;

        // Any change of what is shown drops the built block and the linked-view cache, so the next
        // draw rebuilds from the new definition instead of reusing a block built for the old type
        // or view.
        _definition = next;
        _block = null;
        _built = false;
        _linkedQuery = null;
        _linkedVersion = -1;
        return WidgetResult.Save(Write(next));
    }

    // --- Drawing -------------------------------------------------------------

    private void DrawInline(Gui gui, WidgetDrawContext context)
    {
        // The inline block is built once per definition; the flag, not a null block, marks that,
        // so a definition without both query and kind does not retry on every frame.
        if (!_built)
        {
            _built = true;
            if (_definition is { Query: { } query, Kind: { } kind })
                _block = new ObjectViewBlock(_session, query, new KindEnum(kind));
        }
        if (_block == null)
        {
            gui.DrawText(BaseModelText.ChooseTypeOrView);
            return;
        }

        _block.Draw(gui, _session, _definition.Title, context);
    }

    private void DrawLinked(Gui gui, Guid viewId, WidgetDrawContext context)
    {
        ObjLookup<View> lookup = _session.LookupObj<View>(viewId);
        // A view that cannot be seen, is still loading or was deleted shows a status line instead.
        if (lookup.Presence != ObjPresence.Present)
        {
            // Any presence other than not visible or loading reads as deleted.
            gui.DrawText(lookup.Presence switch
            {
                ObjPresence.NotVisible => BaseModelText.ViewNotVisible,
                ObjPresence.Loading => BaseModelText.LoadingView,
                _ => BaseModelText.ViewDeleted,
            });
            return;
        }
        View view = lookup.Value!;

        // The version check keeps the view row from being read every frame; the block is rebuilt
        // only when the query text or kind differs, so an unrelated change to the view, such as
        // its name, keeps the current block and its state.
        if (_linkedVersion != _session.Version)
        {
            _linkedVersion = _session.Version;
            _linkedName = view.Name;
            string? query = view.Query;
            if (query != _linkedQuery || view.Kind != _linkedKind)
            {
                _linkedQuery = query;
                _linkedKind = view.Kind;
                // A view whose stored query cannot be decoded leaves the block null, which draws
                // the cannot-be-shown line rather than failing.
                _block = ObjectQuery.TryDecode(query.AsSpan()) is { } parsed ? new ObjectViewBlock(_session, parsed, view.Kind) : null;
            }
        }

        if (_block == null)
        {
            gui.DrawText(BaseModelText.ViewCannotBeShown);
            return;
        }

        // The widget's own title wins; the linked view's name is used only while no title is set.
        _block.Draw(gui, _session, _definition.Title ?? _linkedName, context);
    }

    // --- Choosing ------------------------------------------------------------

    private async Task<ObjectsDefinition?> ChooseView()
    {
        // Without a View type in the model there is nothing to pick from, so choosing yields null
        // and the options stay as they are.
        if (!_session.ModelCollection.TryGetById<EntityDefinition>(View.TypId, out EntityDefinition viewType))
            return null;
        return await ClientData.Pick(viewType) is { } picked
            ? new ObjectsDefinition(null, null, picked.ObjId, null)
            : null;
    }

    // --- Storage -------------------------------------------------------------

    private static ObjectsDefinition Read(string? data)
        // A blank or unreadable one falls back to an empty type object.
        => (string.IsNullOrEmpty(data) ? null : SafeJson.Deserialize<ObjectsDefinition>(data.AsSpan(), QueryJson.Options).Item1)
           ?? new ObjectsDefinition(null, null, null, null);

    private static string Write(ObjectsDefinition definition) => JsonSerializer.Serialize(definition, QueryJson.Options);
}
