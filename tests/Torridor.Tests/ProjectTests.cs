using System.Text.Json;
using Microsoft.Extensions.Logging;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.BaseModel.Widgets;
using Torridor.Client.AppLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Commands;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.DirectoryModel;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Tests;

/// <summary>A project's own jobs, its model and data, its plugin folder and the user's settings, as the screens
/// run them against the server stand-in.</summary>
public sealed class ProjectTests : ClientHarness
{
    /// <summary>
    /// The history panel lists a commit with as many objects as its summary counts (a link between two objects
    /// among them, so "Load more objects" goes once all have come), and an object's history lists its changes
    /// newest first.
    /// </summary>
    [Fact]
    public Task ACommitListsTheObjectsItCountsAndAnObjectsHistoryItsChanges() => OnMainThread(async () =>
    {
        var sync = (await NewProject(await SignIn())).Sync;
        var role = new Role(sync.Session) { Name = "Gardeners" };
        var rule = new ObjectRule(sync.Session) { Name = "Sheds", TargetType = Tag.TypId.ToString() };
        var link = rule.RolesLink(role);
        link.Level = RoleObjectRulesLink.LevelEnum.Edit;
        await Until(() => !sync.HasUnsavedChanges());

        var commit = Assert.Single(await sync.ServerProcedures.GetCommits(CommitId.Newest, 1));
        Assert.Equal(commit.ObjectCount, (await sync.ServerProcedures.GetCommitObjects(commit.CommitId, 0, 50)).Length);

        rule.Name = "Tool sheds";
        await Until(() => !sync.HasUnsavedChanges());
        var history = await ClientData.Host.GetObjectHistory(rule.ObjId, CommitId.Newest, 30);
        Assert.Equal(2, history.Length);
        var renamed = Assert.Single(history[0].Events, x => x.FldId == Rule.Fields.Name);
        Assert.Equal(("Sheds", "Tool sheds"), (renamed.OldValue, renamed.NewValue));
        Assert.Contains(history[1].Events, x => x.Type == ChangeKind.Creation);
    });

    /// <summary>A member whose only role reads all objects has his save of an edit refused, and the edited object
    /// carries the refusal that the chrome's error list shows.</summary>
    [Fact]
    public Task AnAccessRuleThatGivesAMemberReadOnlyRefusesHisSave() => OnMainThread(async () =>
    {
        var (project, bobs) = await OpenOnTwoDevices("bob@example.com", "bobbobbob");
        var session = project.Session;
        var tag = new Tag(session) { Name = "Tools" }.ObjId;
        // As the access panel's cell sets it: Everyone's level on the rule for all objects.
        await project.ServerProcedures.GetObjData([BuiltInRoles.Everyone, BuiltInRules.AllObjects]);
        var link = session.GetObjFromGuid<ObjectRule>(BuiltInRules.AllObjects)!.Value.RolesLink(session.GetObjFromGuid<Role>(BuiltInRoles.Everyone)!.Value);
        link.Level = RoleObjectRulesLink.LevelEnum.Read;
        await Until(() => !project.Sync.HasUnsavedChanges());
        await Until(() => bobs.Session.GetObjFromGuid<Tag>(tag) is not null);

        var shed = bobs.Session.GetObjFromGuid<Tag>(tag)!.Value;
        shed.Name = "Bob's tools";
        bobs.Autosaver.SaveNow();
        await Until(bobs.Autosaver.HasFailed);
        Assert.Equal("You may not change this object.", Assert.Single(bobs.Session.ErrorsOf(tag)).ValidationMessage.Text(bobs.Session.ModelCollection).ToString());
    });

    /// <summary>
    /// A widget placed on a dashboard is stored in the dashboard its route opens, saved past the server's check
    /// that it fits a dashboard, and is there when the dashboard opens on another device.
    /// </summary>
    [Fact]
    public Task ADashboardsWidgetsAreKeptAfterReopening() => OnMainThread(async () =>
    {
        var (project, theirs) = await OpenOnTwoDevices();
        var dashboard = new Dashboard(project.Session) { Name = "Shed" }.ObjId;
        string link = RouteLinks.Link(new DashboardRoute(dashboard));
        var widget = project.PluginScope.Widgets.All.First(x => x.Declaration.Key == "BaseModel::SearchResultCountWidget");

        // As the grid's Done stores it: its column variants, a block of the widget placed in the widest.
        var layout = new EditLayout(new LayoutData { Columns = LayoutData.ColumnCounts[0] });
        layout.AutoInsert(Guid.NewGuid(), widget.PreferredSize.Width, widget.PreferredSize.Height, new LayoutControl { ControlId = widget.Declaration.Id });
        ((ILayoutSource)PanelUri.PanelFromUri(link, project)!).Store(JsonSerializer.Serialize(new List<LayoutData> { layout.ToData() }, CompactJson.Options));
        await Until(() => !project.Sync.HasUnsavedChanges());

        await Until(() => theirs.Session.GetObjFromGuid<Dashboard>(dashboard) is { JsonData.Length: > 0 });
        var reopened = (ILayoutSource)PanelUri.PanelFromUri(link, theirs)!;
        var block = Assert.Single(Assert.Single(BlockLayoutView.LoadVariants(reopened.Json)).Blocks);
        Assert.Equal(widget.Declaration.Id, block.LayoutControl.ControlId);
    });

    /// <summary>
    /// A dump downloaded from one project imports into another through the import panel's steps (a working
    /// session of the sync, the dump imported into it, the session saved); the test data command says that no
    /// plugin provides a generator, and the model export command writes the model picked in the palette.
    /// </summary>
    [Fact]
    public Task ADumpImportsIntoAnotherProjectAndTheTestDataAndModelExportCommandsRun() => OnMainThread(async () =>
    {
        var app = await SignIn();
        var from = (await NewProject(app)).Sync;
        var tag = new Tag(from.Session) { Name = "Tools" }.ObjId;
        await Until(() => !from.HasUnsavedChanges());
        byte[] dump = await from.ServerProcedures.DownloadBackup();
        var into = await NewProject(app, "Allotment");

        var edit = into.Sync.Edit();
        var result = JsonDump.Import(edit, System.Text.Encoding.UTF8.GetString(dump));
        Assert.False(result.HasErrors, string.Join("\n", result.Issues));
        bool? saved = null;
        Saver.StartSave(edit, into, success => saved = success);
        await Until(() => saved is not null);
        Assert.True(saved);
        await Until(() => into.Session.GetObjFromGuid<Tag>(tag) is not null);
        Assert.Equal("Tools", into.Session.GetObjFromGuid<Tag>(tag)!.Value.Name);

        var registry = into.PluginScope.CommandRegistry;
        bool Shown(string title) => app.Notifications.Items.Any(x => x.Title == title);
        registry.Run("BaseModel::GenerateTestData");
        await Until(() => Shown(UiText.NoTestDataGenerators));
        registry.Run("BaseModel::ExportModel");
        await Pick("LocalModel");
        await Until(() => Shown(UiText.ModelExported));
        Assert.Single(Directory.GetFiles(Folder, "LocalModel.json", SearchOption.AllDirectories));
    });

    /// <summary>A project uploaded from a backup keeps the backup's users removed, so its uploader is its one member
    /// as its card counts.</summary>
    [Fact]
    public Task AnUploadedBackupsUsersAreRemovedFromTheNewProject() => OnMainThread(async () =>
    {
        var app = await SignIn();
        var from = await NewProject(app, "Garden shed", "bob@example.com");
        var uploaded = await app.Meta!.Sync.DirectoryProcedures.UploadProject(await from.ServerProcedures.DownloadBackup(), "Allotment");
        var session = (await Open(app, uploaded.ProjectId)).Session;
        var users = session.Search<User>().Where(x => x.RemovedAt == default && x.ObjId != session.DbEnvironment.ServiceUserId);
        Assert.Equal(app.CurrentUser!.Value.ObjId, Assert.Single(users).ObjId);
    });

    /// <summary>
    /// A new project's plugin exports into the picked folder with the tooling to build it, and a refresh after a
    /// model edit writes the edited model's generated sources, carrying the new type's id.
    /// </summary>
    [Fact]
    public Task TheProjectPluginExportsAndItsToolingRefreshesForTheEditedModel() => OnMainThread(async () =>
    {
        var app = await SignIn();
        var project = await NewProject(app);
        string folder = Path.Combine(Folder, "export");
        ClientData.InstallFiles(new ClientTests.PickedFolder(folder));

        await project.PluginFolder!.ExportAsync();
        Assert.Equal(UiText.ProjectPluginExported, Assert.Single(app.Notifications.Items).Title);
        Assert.True(System.IO.File.Exists(Path.Combine(folder, "Plugin.slnx")));
        Assert.True(System.IO.File.Exists(Path.Combine(folder, ".torridor", "api", "Torridor.Data.dll")));

        Guid shed = project.ModelDraft.CreateEntity("Shed");
        project.ModelDraft.Save();
        await Until(() => project.IsLoaded && project.Session.ModelCollection.TryGetById<EntityDefinition>(shed, out _));
        await project.PluginFolder.RefreshToolingAsync();
        Assert.Equal(UiText.PluginToolingRefreshed, app.Notifications.Items[^1].Title);
        string source = System.IO.File.ReadAllText(Path.Combine(folder, "Shared", "Generated", "Shed.cs"));
        Assert.Contains($"TypId {{ get; }} = new Guid(new byte[]{{{string.Join(", ", shed.ToByteArray())}}});", source);
        Assert.Contains("public global::Torridor.BaseModel.Entities.User CreatedBy", source);
    });

    /// <summary>
    /// On the account page a changed password is the one that signs in next, on another device; on the shortcuts
    /// page, with no project open, a rebound shortcut is saved in the store the page waits on.
    /// </summary>
    [Fact]
    public Task AChangedPasswordSignsInAndAReboundShortcutIsStored() => OnMainThread(async () =>
    {
        var app = await SignIn();
        Assert.Null(await app.Meta!.Sync.DirectoryProcedures.ChangePassword("lovelace-1843", "analytical-engine"));
        await SignIn(password: "analytical-engine", device: "laptop");

        app.Shortcuts.Set(ShortcutActions.SearchObjects, [Shortcut.Create(Modifiers.Control, Key.K)]);
        Assert.Contains(ShortcutActions.SearchObjects.Id, app.For(SettingScope.Session)?.Get(DirectoryModelSettings.Shortcuts.Key, true));
    });

    /// <summary>
    /// In the meta project the directory's Owner creates a user through the creation flow the users' list
    /// offers; the code the server sends to the new address (its log, in the stand-in) signs the user in.
    /// </summary>
    [Fact]
    public Task TheOwnerCreatesAUserWhoSignsInWithTheCode() => OnMainThread(async () =>
    {
        var log = new ServerLog();
        ((ILoggerFactory)Server.Services.GetService(typeof(ILoggerFactory))!).AddProvider(log);
        var meta = await Open(await SignIn(), ProjectIds.Meta);
        var users = meta.Session.ModelCollection.GetById<EntityDefinition>(User.TypId);
        Assert.IsType<UserCreationFlow>(Assert.Single(meta.PluginScope.EntityUis.CreationFlows(users)));

        var created = await meta.Directory!.CreateUser("cleo@example.com", "Cleo");
        Assert.Null(created.Error);
        Assert.Null(created.Created!.Value.EmailError);
        string code = Assert.Single(log.Messages, x => x.StartsWith("Code for cleo@example.com: "))[^6..];

        var store = new FileDeviceStore(Path.Combine(Folder, "cleo"));
        var directory = new DirectoryClient(new HttpDirectoryEndpoint(Address), Address.Authority, store);
        Assert.Null(await directory.ResetPassword("cleo@example.com", code, "needle-of-cleopatra"));
        Assert.Equal("Cleo", (await Start(directory, store)).CurrentUser!.Value.Name);
    });

    /// <summary>The stand-in's log as its ILogger writes it, for the codes it writes in place of mails.</summary>
    private sealed class ServerLog : ILoggerProvider, ILogger
    {
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Messages = new();
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            Messages.Enqueue(formatter(state, exception));
        public void Dispose() { }
    }

    /// <summary>Picks an entry of the list the command palette shows, as a person types its name and presses Enter.</summary>
    private static async Task Pick(string entry)
    {
        for (int i = 0; i < 3; i++)
            await Frame();
        await Type(entry);
        await Frame();
        await Press(Key.Enter);
    }
}
