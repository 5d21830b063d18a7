using System.Numerics;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.BaseModel.Values;
using Torridor.Client.AppLifetime;
using Torridor.Client.AppLifetime.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Host;
using Torridor.Ui.ObjectViews;
using File = Torridor.BaseModel.Entities.File;

namespace Torridor.Tests;

/// <summary>A project's objects as the client's screens create, edit, link, list and file them, against the server stand-in.</summary>
public sealed class ObjectTests : ClientHarness
{
    /// <summary>
    /// A board of the views given a filter, a sort and its columns' field in its header and saved as a view opens
    /// again as a board whose columns are the field's values, each holding the matching objects in the sorted order.
    /// </summary>
    [Fact]
    public Task ASavedBoardShowsTheFieldsValuesAsColumnsOfTheMatchingObjectsSorted() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        foreach (var (name, kind) in new[] { ("Beds", View.KindEnum.List), ("Sheds", View.KindEnum.Grid), ("Weeds", View.KindEnum.Grid), ("Paths", View.KindEnum.Grid) })
            new View(project.Session) { Name = name, Kind = kind };
        await Until(() => !project.Sync.HasUnsavedChanges());
        string Label(Guid field) => project.Session.ModelCollection.GetById<IField>(field).Label;
        var tabs = project.Workspace!.Focused;
        project.Workspace.Open(RouteLinks.Link(new KanbanRoute(View.TypId.ToString())));

        await Click(await Icon(Icons.Layout));
        await Pick(Label(View.Fields.Kind));
        await Click(await Icon(Icons.Filter));
        await Click(UiText.AddCondition);
        await Pick(Label(View.Fields.Name));
        await Click(Find("text-input").Single());
        await Type("eds");
        await Press(Key.Escape);
        await Click(await Icon(Icons.Sort));
        await Click(UiText.AddSort);
        await Pick(Label(View.Fields.Name));
        await Click(UiText.Ascending);
        await Press(Key.Escape);
        await Click(UiText.SaveView);
        await Press(Key.LeftCtrl, Key.A);
        await Type("Garden board");
        await Press(Key.Enter);
        await Until(() => Shown(UiText.SaveView) is null && !project.Sync.HasUnsavedChanges());

        // Closed, then opened by the saved view's address.
        var saved = tabs.CaptureState().OpenTabsInOrder[^1];
        await Click(Find("tab-close")[^1]);
        project.Workspace.Open(saved);
        await Until(() => Shown("Weeds") is not null);
        Assert.Equal(["List, Beds", "Grid, Weeds, Sheds", "Kanban", "Gallery"],
            Columns("List", "Grid", "Kanban", "Gallery", "Beds", "Sheds", "Weeds", "Paths"));
    });

    /// <summary>
    /// Rename on a search result's menu edits its name in place: a name typed and kept with Enter is saved, and Escape
    /// keeps the name as it was and saves nothing, also when the name typed no longer matches the search.
    /// </summary>
    [Fact]
    public Task EscapeInAnInlineRenameKeepsTheOldName() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var tag = new Tag(project.Session) { Name = "Tools" }.ObjId;
        await Until(() => !project.Sync.HasUnsavedChanges());
        string Name() => project.Session.GetObjFromGuid<Tag>(tag)!.Value.Name;

        await Press(Key.LeftCtrl, Key.F);
        await Type("Tools");
        await Until(() => Find("row").Count == 1);
        await Click(Find("row")[0], MouseButtons.Right);
        await Click(UiText.Rename);
        await Type(" and pots");
        await Press(Key.Enter);
        await Until(() => !project.Sync.HasUnsavedChanges());
        Assert.Equal("Tools and pots", Name());

        await Click(Find("row")[0], MouseButtons.Right);
        await Click(UiText.Rename);
        await Press(Key.LeftCtrl, Key.A);
        await Type("Zap");
        await Press(Key.Escape);
        await Frame();
        Assert.Equal("Tools and pots", Name());
        Assert.False(project.Sync.HasUnsavedChanges());
    });

    /// <summary>An inline rename in a list with more rows than fit keeps its keys once the wheel scrolls the list, and Enter writes the name.</summary>
    [Fact]
    public Task AnInlineRenameKeepsItsKeysWhenTheListScrolls() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var tags = Enumerable.Range(0, 40).Select(i => new Tag(project.Session) { Name = $"Tool {i:00}" }.ObjId).ToList();
        await Until(() => !project.Sync.HasUnsavedChanges());

        await Press(Key.LeftCtrl, Key.F);
        await Type("Tool");
        await Until(() => Find("row").Count > 3);
        await Click(Find("row")[3], MouseButtons.Right);
        await Click(UiText.Rename);
        // Far enough that the first two rows are no longer drawn, not so far that the renamed row isn't.
        await Frame(InputEvent.CreateSetCursorPosition(Find("row")[0].Center), InputEvent.CreateScroll(new Vector2(0, -2)));
        await Press(Key.LeftCtrl, Key.A);
        await Type("Rakes");
        await Press(Key.Enter);
        await Until(() => !project.Sync.HasUnsavedChanges());
        Assert.Contains(tags, tag => project.Session.GetObjFromGuid<Tag>(tag)!.Value.Name == "Rakes");
    });

    /// <summary>Open in's Browser on a search result's menu hands the browser the object's web link on the server.</summary>
    [Fact]
    public Task OpenInBrowserHandsTheBrowserTheObjectsLink() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var browser = new Browser();
        project.AppScope.OtherClient = browser;
        var tag = new Tag(project.Session) { Name = "Tools" }.ObjId;
        await Until(() => !project.Sync.HasUnsavedChanges());

        await Press(Key.LeftCtrl, Key.F);
        await Type("Tools");
        await Until(() => Find("row").Count == 1);
        await Click(Find("row")[0], MouseButtons.Right);
        await Click(UiText.OpenIn);
        await Click(UiText.Browser);
        Assert.Equal([$"{Address.GetLeftPart(UriPartial.Authority)}/p/{project.ProjectId}/{RouteLinks.Link(new ObjectRoute(tag))}"], browser.Opened);
    });

    /// <summary>
    /// A role created by the New button of a rule's Roles list and named in its inline edit, then linked by the
    /// reference picker to another rule in place of the first, reaches another device as it was edited.
    /// </summary>
    [Fact]
    public Task AnObjectCreatedFromAListNamedAndRelinkedInThePickerReachesAnotherDevice() => OnMainThread(async () =>
    {
        var (mine, theirs) = await OpenOnTwoDevices();
        var session = mine.Session;
        var sheds = new ObjectRule(session) { Name = "Sheds", TargetType = Tag.TypId.ToString() };
        var beds = new ObjectRule(session) { Name = "Beds", TargetType = Tag.TypId.ToString() }.ObjId;
        Assert.True(session.ModelCollection.TryGetById(Role.Fields.ObjectRules, out ReferenceField rules));
        await Until(() => !mine.Sync.HasUnsavedChanges());
        mine.Workspace!.Open(sheds);

        await Click(UiText.New);
        await Type("Gardeners");
        await Press(Key.Enter);
        await Until(() => !mine.Sync.HasUnsavedChanges());
        var role = Assert.Single(session.GetAsoValues(sheds.ObjId, ObjectRule.Fields.Roles).ToArray());

        // The role opened from the list, and the Add… of its rules list's menu, scrolled into view.
        await Click(await Shows("row", "Gardeners"));
        await Until(() => Shown(rules.Label) is not null);
        await Frame(InputEvent.CreateSetCursorPosition(Find("text-input")[0].Center), InputEvent.CreateScroll(new Vector2(0, -20)));
        var list = Shown(rules.Label)!.Value;
        await Click(Find("icon-button").Single(button => button.Top < list.Center.Y && button.Bottom > list.Center.Y));
        await Click(UiText.AddEntityEllipsis(rules.OtherEntity.Label));
        // Sheds is ticked; unticked, and Beds ticked by its checkbox, then Save.
        await Until(() => Shown("Beds") is not null);
        var picker = Find("panel-popup").Single();
        var shedsRow = await Shows("row", "Sheds", picker);
        // The row's own checkbox stands before its name; the page's, under the picker, may lie in the row too.
        var name = Shown("Sheds", within: shedsRow)!.Value;
        var box = Assert.Single(Find("checkbox"), box => shedsRow.Contains(box.Center) && box.Right < name.Left);
        await Click(shedsRow);
        // Beds by the checkbox its row shows under the pointer.
        var bedsRow = await Shows("row", "Beds", picker);
        await Click(box with { Y = bedsRow.Center.Y - box.Height / 2 });
        Assert.NotNull(Shown(UiText.PickChanges(1, 1)));
        await Click(UiText.Save);
        await Until(() => !mine.PluginScope.Popups.HasOpen && !mine.Sync.HasUnsavedChanges());

        // The role comes in a save of its own before the picker's.
        await Until(() => theirs.Session.LookupObj<Role>(role).Presence == ObjPresence.Present
            && theirs.Session.GetAsoValues(role, Role.Fields.ObjectRules).SequenceEqual([beds]));
        Assert.Equal("Gardeners", theirs.Session.GetObjFromGuid<Role>(role)!.Value.Name);
    });

    /// <summary>
    /// An entity with fields added in the model graph and saved becomes a type of the project's model, whose object
    /// with a field set is saved, so the server lists it by the field's value. On the graph, Down on the card moves
    /// the selection from a clicked field's row to the next one, also after an edit rebuilt the draft.
    /// </summary>
    [Fact]
    public Task AnEntityAddedInTheModelGraphIsSavedAndAnObjectOfItIsSaved() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var draft = project.ModelDraft;
        var plant = draft.CreateEntity("Plant");
        EntityDefinition Plant() => project.PluginScope.DraftCollection.Collection.GetById<EntityDefinition>(plant);
        var text = project.PluginScope.DraftCollection.FieldTypes().Single(type => type.FullKey == "BaseModel::String");
        var height = draft.CreateField(Plant(), "Height", text);
        draft.CreateField(Plant(), "Width", text);

        // The row is clicked once the graph has eased to fit; an edit then rebuilds the draft under the selection.
        project.Workspace!.Open(RouteLinks.Link(new ModelGraphRoute()));
        for (PgRect? last = null, now; (now = Shown("Height")) is null || now != last; last = now)
            await Frame();
        await Click("Height");
        draft.CreateField(Plant(), "Depth", text);
        await Press(Key.Down);
        Assert.NotNull(Shown("Plant.Width"));
        draft.Save();
        await Until(() => project.IsLoaded && project.Session.ModelCollection.TryGetById(height, out FieldDefinition _));

        var session = project.Session;
        var obj = session.CreateObj(plant);
        session.SetStringFldValue(obj, height, "Two metres");
        await Until(() => !project.Sync.HasUnsavedChanges());
        var set = new ObjectSet(new ObjectQuery
        {
            Sources = [new TypeSource { TypId = plant }],
            Filter = new FieldCriterion { FieldId = height, Filter = new StringSearchFilter { Type = StringMatchType.Exact, Value = "Two metres" } },
        });
        await Listed(set, session);
        Assert.Equal([obj], set.Ids);
    });

    /// <summary>A file uploaded through one device's host into a File's content downloads on another device.</summary>
    [Fact]
    public Task AFileUploadedOnOneDeviceDownloadsOnAnother() => OnMainThread(async () =>
    {
        var (mine, theirs) = await OpenOnTwoDevices();
        byte[] bytes = "Sow in spring"u8.ToArray();
        var file = new File(mine.Session) { Name = "Seeds.txt", Content = await ClientData.Host.UploadFile(bytes, "Seeds.txt") }.ObjId;
        await Until(() => !mine.Sync.HasUnsavedChanges());

        await Until(() => theirs.Session.LookupObj<File>(file).Presence == ObjPresence.Present);
        var content = theirs.Session.GetBlobHandleValue(file, File.Fields.Content);
        Assert.Equal(bytes, await theirs.Files!.GetAsync(new HeldBlob(file, File.Fields.Content, content.Guid)));
    });

    /// <summary>Until the set lists the server's answer to its query, as a view's frames update it.</summary>
    private static Task Listed(ObjectSet set, DbSession session) => Until(() =>
    {
        set.Update(session);
        return !set.IsLoading;
    });

    /// <summary>Where the last frame draws this icon, the last time it is drawn (on top), once it does.</summary>
    private static async Task<PgRect> Icon(string icon)
    {
        PgRect? found = null;
        await Until(() =>
        {
            foreach (ref var command in GuiRoot.ManagedGui.gui.CurrentUiMesh.Commands.AsSpan())
            {
                var file = command.Font.IsAlive ? command.Font.FontFile : null;
                if (command.Kind != DrawCommandKind.Glyph || file is null || command.GlyphIndex == 0 || command.GlyphIndex != file.GlyphIndex(icon[0])) continue;
                var size = file.HorizontalMetrics(command.GlyphIndex).Advance * command.GlyphScale;
                var at = PgMath.TransformPoint(command.Position, command.Transform);
                found = new PgRect(at.X, at.Y - size, size, size);
            }
            return found is not null;
        });
        return found!.Value;
    }

    /// <summary>
    /// The element of this node name that shows the text, inside the rect given (a popup) or anywhere, once it is
    /// there and stays in place for a frame.
    /// </summary>
    private static async Task<PgRect> Shows(string name, string text, PgRect? within = null)
    {
        bool Holds(PgRect element) => (within?.Contains(element.Center) ?? true) && Shown(text, within: element) is not null;
        for (PgRect? last = null; ; await Frame())
        {
            var found = Find(name).Where(Holds).Select(element => (PgRect?)element).FirstOrDefault();
            if (found is not null && found == last) return found.Value;
            last = found;
        }
    }

    /// <summary>Picks the entry of the open pick list that shows this text, and waits until the list is gone.</summary>
    private static async Task Pick(string text)
    {
        await Click(await Shows("palette-item", text));
        await Until(() => Find("palette-item").Count == 0);
    }

    /// <summary>The board's columns as they read: which of these texts each shows, top to bottom.</summary>
    private static string[] Columns(params string[] texts) => [.. Find("kanban-column").Select(column => string.Join(", ", texts
        .Select(text => (text, at: Shown(text, within: column)))
        .Where(shown => shown.at is not null).OrderBy(shown => shown.at!.Value.Y).Select(shown => shown.text)))];

    /// <summary>The browser the desktop program opens links in, keeping the links it is handed.</summary>
    private sealed class Browser : IOtherClient
    {
        public readonly List<string> Opened = [];
        public string Name => UiText.Browser;
        public string OpenTitle => UiText.OpenInBrowser;
        public bool IsDesktopApp => false;
        public void Open(string link) => Opened.Add(link);
    }
}
