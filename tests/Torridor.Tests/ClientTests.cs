using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Client.AppLifetime;
using Torridor.Client.PluginLifetime.Commands;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Commands;
using Torridor.Core;
using Torridor.Core.Plugins;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Diagnostics;
using Torridor.DirectoryModel;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Tests;

/// The client's own directory client and project syncs against the server stand-in, on a main thread
/// run as the desktop program runs it.
[Collection(nameof(ProcessLog))]
public sealed class ClientTests : IAsyncLifetime
{
    private WebApplication _server = null!;
    private Uri _address = null!;
    private string _folder = null!;
    private AppScope? _app;
    private readonly List<ProjectSync> _opened = [];

    public async Task InitializeAsync()
    {
        _folder = TestModel.Folder();
        Directory.CreateDirectory(_folder);
        string settings = Path.Combine(_folder, "settings.json");
        await System.IO.File.WriteAllTextAsync(settings, """
            { "DataFolder": "data", "Accounts": [ { "Email": "ada@example.com", "Password": "lovelace-1843", "Name": "Ada" },
              { "Email": "bob@example.com", "Password": "bobbobbob", "Name": "Bob" } ] }
            """);
        _server = TorridorServer.ServerApp.Build([settings, "--urls", "http://127.0.0.1:0"]);
        await _server.StartAsync();
        _address = new Uri(_server.Urls.First() + "/");
    }

    // Stopped first: the stand-in closes its databases when the application stops, not on dispose.
    public async Task DisposeAsync()
    {
        await _server.StopAsync();
        await _server.DisposeAsync();
    }

    [Fact]
    public Task A_user_signs_in_stays_signed_in_on_the_device_and_creates_a_project_the_list_then_shows() => OnMainThread(async context =>
    {
        var store = new FileDeviceStore(Path.Combine(_folder, "device"));
        var directory = new DirectoryClient(new HttpDirectoryEndpoint(_address), _address.Authority, store);
        Assert.Equal(UiText.WrongEmailOrPassword, await directory.Login("ada@example.com", "babbage"));
        Assert.Null(directory.Token);
        Assert.Null(await directory.Login("ada@example.com", "lovelace-1843"));

        // The next start finds the account and its token on the device, stored under the server key
        // with its port ("127.0.0.1:port") in file names that every platform takes (Windows refuses ':').
        Assert.DoesNotContain(Directory.EnumerateFileSystemEntries(Path.Combine(_folder, "device"), "*", SearchOption.AllDirectories),
            path => Path.GetFileName(path).IndexOfAny(['<', '>', ':', '"', '\\', '|', '?', '*']) >= 0);
        var reopened = new DirectoryClient(new HttpDirectoryEndpoint(_address), _address.Authority, store);
        Assert.Equal("ada@example.com", reopened.Account?.Email);
        Assert.Equal(directory.Token, reopened.Token);

        var app = await Start(reopened, store, context);
        var created = await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], []);
        Assert.Null(created.Error);
        await Until(() => app.CurrentUser?.Projects.Any(project => project.ObjId == created.ProjectId) == true);
        Assert.Equal("Garden shed", app.FindProject(created.ProjectId)?.Name);
    });

    [Fact]
    public Task An_edit_the_autosaver_saves_reaches_another_client_that_has_the_project_open() => OnMainThread(async context =>
    {
        var store = new FileDeviceStore(Path.Combine(_folder, "device"));
        var directory = new DirectoryClient(new HttpDirectoryEndpoint(_address), _address.Authority, store);
        Assert.Null(await directory.Login("ada@example.com", "lovelace-1843"));
        var app = await Start(directory, store, context);
        var created = await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], []);

        var mine = await Open(app, created.ProjectId);
        var theirs = await Open(app, created.ProjectId);
        var tag = new Tag(mine.Session) { Name = "Tools" }.ObjId;
        Assert.True(await new Autosaver(mine, app.Notifications).SavedAsync());
        Assert.False(mine.HasUnsavedChanges());

        await Until(() => theirs.Session.GetObjFromGuid<Tag>(tag) is not null);
        Assert.Equal("Tools", theirs.Session.GetObjFromGuid<Tag>(tag)!.Value.Name);
    });

    [Fact]
    public Task A_project_its_member_opens_shows_when_they_last_opened_it() => OnMainThread(async context =>
    {
        var app = await SignIn(context);
        var created = await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], []);
        DateTime LastAccess() => app.FindProject(created.ProjectId)?.MembersLink(app.CurrentUser!.Value).LastAccessedAt ?? default;
        await Until(() => app.FindProject(created.ProjectId) is not null);
        Assert.Equal(default, LastAccess());

        await Open(app, created.ProjectId);
        await Until(() => LastAccess() != default);
    });

    [Fact]
    public Task A_member_removed_from_a_project_leaves_its_members_list_until_added_again() => OnMainThread(async context =>
    {
        var app = await SignIn(context);
        var created = await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], ["bob@example.com"]);
        Guid bob = (await app.Meta.Sync.DirectoryProcedures.FindPerson("bob@example.com")).Found!.Value.UserId;
        var sync = await Open(app, created.ProjectId);
        // As the members page lists them: users that exist and were not removed.
        bool Listed() => sync.Session.LookupObj<User>(bob) is { Presence: Torridor.Data.DatabaseLayer.ObjPresence.Exists } user && user.Value.RemovedAt == default;
        await Until(Listed);

        Assert.Null((await sync.ServerProcedures.RemoveMember(bob)).Error);
        await Until(() => !Listed());
        Assert.Null((await sync.ServerProcedures.AddMember("bob@example.com")).Error);
        await Until(Listed);
    });

    /// <summary>
    /// A dump downloaded from one project imports into another through the import panel's steps:
    /// a working session of the sync, the dump imported into it, the session saved.
    /// </summary>
    [Fact]
    public Task ADumpDownloadedFromOneProjectImportsIntoAnother() => OnMainThread(async context =>
    {
        var app = await SignIn(context);
        var from = await Open(app, (await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], [])).ProjectId);
        var into = await Open(app, (await app.Meta!.Sync.DirectoryProcedures.CreateProject("Allotment", "", 0, [], [])).ProjectId);
        var tag = new Tag(from.Session) { Name = "Tools" }.ObjId;
        Assert.True(await new Autosaver(from, app.Notifications).SavedAsync());

        var edit = into.Edit();
        var result = JsonDump.Import(edit, System.Text.Encoding.UTF8.GetString(await from.ServerProcedures.DownloadBackup()));
        Assert.False(result.HasErrors, string.Join("\n", result.Issues));
        Assert.True((await into.SaveAsync(edit)).Success);
        await Until(() => into.Session.GetObjFromGuid<Tag>(tag) is not null);
        Assert.Equal("Tools", into.Session.GetObjFromGuid<Tag>(tag)!.Value.Name);
    });

    /// <summary>
    /// Exporting the project plugin when no plugin carries the active model's key ends in the code's
    /// own message, not a null read: here the active model is the base model, which no project
    /// plugin is for.
    /// </summary>
    [Fact]
    public Task ExportingWithNoPluginForTheActiveModelSaysSo() => OnMainThread(async context =>
    {
        var app = await SignIn(context);
        var sync = await Open(app, (await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], [])).ProjectId);
        sync.ApplyModel(sync.Model!.Value with { ActiveModelKey = "BaseModel" }, new PluginHost([BaseModelPlugin.ModelAssembly]).Resolver);
        var scope = new ProjectScope { ProjectId = sync.Spec.ProjectId, AppScope = app, Sync = sync };
        scope.Local = new LocalProjectStore(scope, new FileDeviceStore(Path.Combine(_folder, "device")));
        ClientData.InstallFiles(new PickedFolder(Directory.CreateDirectory(Path.Combine(_folder, "export")).FullName));

        await new ProjectPluginFolder(scope, _folder).ExportAsync();
        var notice = Assert.Single(app.Notifications.Items);
        Assert.Equal((MessageSeverity.Error, UiText.ProjectHasNoPlugin("BaseModel").ToString()), (notice.Severity, notice.Description));
    });

    /// <summary>
    /// A commit that links two objects lists as many objects as its summary counts, so the
    /// history panel's "Load more objects" goes once all have come. The commit also writes the
    /// saver's created and updated ends, events no reader is shown.
    /// </summary>
    [Fact]
    public Task ACommitWithALinkBetweenTwoObjectsListsAsManyObjectsAsItCounts() => OnMainThread(async context =>
    {
        var app = await SignIn(context);
        var sync = await Open(app, (await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], [])).ProjectId);
        var role = new Role(sync.Session) { Name = "Gardeners" };
        var link = new ObjectRule(sync.Session) { Name = "Sheds", TargetType = Tag.TypId.ToString() }.RolesLink(role);
        link.Level = RoleObjectRulesLink.LevelEnum.Edit;
        Assert.True(await new Autosaver(sync, app.Notifications).SavedAsync());

        var commit = Assert.Single(await sync.ServerProcedures.GetCommits(CommitId.Newest, 1));
        var objects = await sync.ServerProcedures.GetCommitObjects(commit.CommitId, 0, 50);
        Assert.Equal(commit.ObjectCount, objects.Length);
    });

    /// <summary>Opening an object by its link (a favorite, Open, a search result) finds the tab that shows it
    /// in its detail layout, with the routes joined to the client's panels as a plugin scope joins them.</summary>
    [Fact]
    public void AnObjectsLinkFindsTheTabShowingItsDetailPage()
    {
        var registrations = new ClientConfigureContext();
        BuiltInPanels.Register(registrations, null!);
        var routes = PanelRoute.Join([.. Code.Routes("BaseModel"), .. Code.Routes("Directory")], registrations.Panels);
        var objId = Guid.NewGuid();

        Assert.True(PanelUri.Shows(routes, PanelUri.Target(routes, PanelUri.ObjectUri(objId)), RouteLinks.Link(new DetailRoute(objId))));
    }

    /// <summary>Every shortcut that runs a command, Ctrl+O's among them, names a command the project registers.</summary>
    [Fact]
    public Task EveryCommandShortcutNamesARegisteredCommand() => OnMainThread(async context =>
    {
        var (_, registry) = await OpenWithCommands(context);
        Assert.All(registry.ShortcutActions.Where(action => action.IsCommand), action => Assert.NotNull(registry.GetCommand(action.Id)));
    });

    /// <summary>A tag's menu offers Rename and its list creates it inline; a user's offers the directory's rename,
    /// email change and code, and no second Rename.</summary>
    [Fact]
    public Task NamedObjectsAreRenamedAndCreatedInlineAndUsersThroughTheDirectory() => OnMainThread(async context =>
    {
        var (project, registry) = await OpenWithCommands(context);
        var session = project.Session;
        var tag = new Tag(session) { Name = "Tools" }.ObjId;
        await Until(() => session.LookupObj<User>(project.UserId).Presence == ObjPresence.Present);
        string?[] Keys(Guid objId) => [.. registry.GetObjectContextCommands(CommandContext.Default, [objId]).Select(entry => entry.CommandKey)];

        Assert.Contains("BaseModel::Rename", Keys(tag));
        Assert.Equal(["BaseModel::RenameUser", "BaseModel::ChangeEmail", "BaseModel::SendCode"],
            Keys(project.UserId).Where(key => key is "BaseModel::Rename" or "BaseModel::RenameUser" or "BaseModel::ChangeEmail" or "BaseModel::SendCode"));
        var favorite = new Favorite(session) { Name = "Shed" };
        Assert.True(session.ModelCollection.TryGetById(Favorite.Fields.Children, out ReferenceField children));
        Assert.Contains((string)UiText.NewEntity(children.OtherEntity.Label), registry.GetListContextCommands(CommandContext.Default, favorite, children).Select(entry => entry.Title));
    });

    /// <summary>With no project open, a shortcut rebound on the shortcuts page is saved in the store the page
    /// waits on.</summary>
    [Fact]
    public Task WithNoProjectOpenTheShortcutsPagesStoreHoldsTheBindings() => OnMainThread(async context =>
    {
        var app = await SignIn(context);
        app.Shortcuts.Set(ShortcutActions.SearchObjects, [Shortcut.Create(RalnoNia.Modifiers.Control, RalnoNia.Key.K)]);
        Assert.Contains(ShortcutActions.SearchObjects.Id, app.For(SettingScope.Session)?.Get(DirectoryModelSettings.Shortcuts.Key, true));
    });

    private static readonly IModelCodeResolver Code = new AssemblyModelCodeResolver([BaseModelPlugin.ModelAssembly, DirectoryModelPlugin.ModelAssembly]);

    /// <summary>Signs in as the settings' account and starts the app on it.</summary>
    private async Task<AppScope> SignIn(SynchronizationContext context)
    {
        var store = new FileDeviceStore(Path.Combine(_folder, "device"));
        var directory = new DirectoryClient(new HttpDirectoryEndpoint(_address), _address.Authority, store);
        Assert.Null(await directory.Login("ada@example.com", "lovelace-1843"));
        return await Start(directory, store, context);
    }

    /// <summary>The folder a person picks in the export's dialog.</summary>
    private sealed class PickedFolder(string folder) : IUserFiles
    {
        public Task<UserFile?> Open(string? extension) => throw new NotSupportedException();
        public Task<bool> Save(string name, byte[] bytes) => throw new NotSupportedException();
        public Task<string?> PickFolder(string title, string? start) => Task.FromResult<string?>(folder);
    }

    /// <summary>A new project open, with its commands registered as its plugin scope registers them: the
    /// client's built-in ones joined with the models' declared ones.</summary>
    private async Task<(ProjectScope Project, CommandRegistry Registry)> OpenWithCommands(SynchronizationContext context)
    {
        var app = await SignIn(context);
        var created = await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], []);
        var project = new ProjectScope { ProjectId = created.ProjectId, AppScope = app, Sync = await Open(app, created.ProjectId) };
        var registrations = new ClientConfigureContext();
        BuiltInCommands.Register(registrations, project);
        return (project, new CommandRegistry(project, registrations, [.. Code.Commands("BaseModel"), .. Code.Commands("Directory")]));
    }

    /// The app scope as the desktop program builds it, its settings installed, with the account's
    /// meta project open.
    private async Task<AppScope> Start(DirectoryClient directory, FileDeviceStore store, SynchronizationContext context)
    {
        var app = new AppScope(directory, new RemoteProjectServer(directory, _address, BuildVersion.Current), context, store);
        ClientData.InstallSettings(_app = app);
        app.UpdateMeta();
        await Until(() => app.CurrentUser is not null);
        return app;
    }

    /// What ProjectLoader.Start and Load do for a project short of its GUI: the sync with the
    /// loader's queries, then the model applied through the plugin host.
    private async Task<ProjectSync> Open(AppScope app, Guid projectId)
    {
        var sync = ProjectSync.Open(new ScopeSynchronizationContext(app.MainThread), app.Server, new SyncSpec
        {
            ProjectId = projectId,
            Queries = [Query.OfType(ObjectLayout.TypId), Query.OfType(User.TypId), SettingsManager.MineOrShared],
        }, app.BlobCache, app.LastOpenKey(projectId));
        _opened.Add(sync);
        await Until(() => sync.State == ConnectionState.Open);
        var host = new PluginHost([BaseModelPlugin.ModelAssembly, DirectoryModelPlugin.ModelAssembly]);
        host.Load(sync.Plugins!.Value);
        sync.ApplyModel(sync.Model!.Value, host.Resolver);
        return sync;
    }

    // Gives up with the job, when the main thread's pump times out.
    private static async Task Until(Func<bool> condition)
    {
        while (!condition())
            await Task.Delay(10);
    }

    /// The client's startup on a thread of its own, then its context pumped until the job ends; the
    /// projects close and the app quits, and the process-wide client state is put back.
    private Task OnMainThread(Func<SynchronizationContext, Task> job)
    {
        var ended = new TaskCompletionSource();
        new Thread(() =>
        {
            var flags = Logging.LogFlags;
            var context = new RalnoNiaSynchronizationContext();
            ClientStartup.InitializeApp(context);
            try
            {
                var task = job(context);
                var clock = Stopwatch.StartNew();
                while (!task.IsCompleted && clock.Elapsed < TimeSpan.FromSeconds(30))
                    if (!context.RunPendingWork()) Thread.Sleep(1);
                Assert.True(task.IsCompleted, "Timed out waiting for the client.");
                task.GetAwaiter().GetResult();
                ended.SetResult();
            }
            catch (Exception e)
            {
                ended.SetException(e);
            }
            finally
            {
                _opened.ForEach(sync => sync.Dispose());
                _app?.Quit();
                Logging.LogFlags = flags;
                ClientInstance.Current = new ClientInstance();
            }
        }).Start();
        return ended.Task;
    }
}
