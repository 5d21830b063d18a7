using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Client.AppLifetime;
using Torridor.Client.AppLifetime.Ui.UserSettings;
using Torridor.Client.Desktop;
using Torridor.Client.ProjectLifetime;
using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Tests;

/// <summary>The client's jobs as the desktop program runs them, against the server stand-in.</summary>
public sealed class ClientTests : ClientHarness
{
    /// <summary>A wrong password is refused; a right one keeps the account on the device for the next start, which
    /// creates a project that its list then shows.</summary>
    [Fact]
    public Task AUserSignsInStaysSignedInOnTheDeviceAndCreatesAProjectTheListThenShows() => OnMainThread(async () =>
    {
        var store = new FileDeviceStore(Path.Combine(Folder, "device"));
        var directory = new DirectoryClient(new HttpDirectoryEndpoint(Address), Address.Authority, store);
        Assert.Equal(UiText.WrongEmailOrPassword, await directory.Login("ada@example.com", "babbage"));
        Assert.Null(directory.Token);
        Assert.Null(await directory.Login("ada@example.com", "lovelace-1843"));

        // The next start finds the account and its token on the device, stored under the server key
        // with its port ("127.0.0.1:port") in file names that every platform takes (Windows refuses ':').
        Assert.DoesNotContain(Directory.EnumerateFileSystemEntries(Path.Combine(Folder, "device"), "*", SearchOption.AllDirectories),
            path => Path.GetFileName(path).IndexOfAny(['<', '>', ':', '"', '\\', '|', '?', '*']) >= 0);
        var reopened = new DirectoryClient(new HttpDirectoryEndpoint(Address), Address.Authority, store);
        Assert.Equal("ada@example.com", reopened.Account?.Email);
        Assert.Equal(directory.Token, reopened.Token);

        var app = await Start(reopened, store);
        var created = await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], []);
        Assert.Null(created.Error);
        await Until(() => app.CurrentUser?.Projects.Any(project => project.ObjId == created.ProjectId) == true);
        Assert.Equal("Garden shed", app.FindProject(created.ProjectId)?.Name);
    });

    /// <summary>Switched to on the avatar's menu while a project is open, another account on the device starts on its
    /// own projects, not in the project the first left open.</summary>
    [Fact]
    public Task AnAccountSwitchedToWithAProjectOpenStartsOnItsOwnProjects() => OnMainThread(async () =>
    {
        var store = new FileDeviceStore(Path.Combine(Folder, "device"));
        Assert.Null(await new DirectoryClient(new HttpDirectoryEndpoint(Address), Address.Authority, store).Login("bob@example.com", "bobbobbob"));
        var app = await SignIn();
        await NewProject(app);

        await Click(Find("user-avatar")[0]);
        await Click("bob@example.com");
        await Until(() => app.CurrentUser?.Name == "Bob");
        Assert.Null(app.Project);
    });

    /// <summary>With the theme left at Follow system, a change of the system's theme that the desktop host reports
    /// changes the colours the app draws with.</summary>
    [Fact]
    public Task TheColoursFollowAChangeOfTheSystemsTheme() => OnMainThread(async () =>
    {
        var app = await SignIn();
        Assert.Equal(AppScope.FollowSystem, app.Theme);
        var light = Colors.Surface;

        // As the desktop program does on SDL's SystemThemeChanged.
        app.SystemTheme = ThemeKind.Dark;
        await Until(() => Colors.Surface != light);
    });

    /// <summary>With a drop-down open in the settings dialog, one Escape closes the drop-down alone, the next the dialog.</summary>
    [Fact]
    public Task EscapeClosesTheInnermostPopupFirst() => OnMainThread(async () =>
    {
        var app = await SignIn();
        UserSettingsDialog.Open(app);
        // The language list.
        await Click(UiText.FollowSystem);
        await Until(() => Find("dropdown-popup").Count == 1);
        await Press(Key.Escape);
        await Until(() => Find("dropdown-popup").Count == 0);
        Assert.Single(Find("user-settings-dialog"));
        await Press(Key.Escape);
        await Until(() => Find("user-settings-dialog").Count == 0);
    });

    /// <summary>An edit the open project's autosaver saves reaches the same project open on another device.</summary>
    [Fact]
    public Task AnEditTheAutosaverSavesReachesAnotherClientThatHasTheProjectOpen() => OnMainThread(async () =>
    {
        var (mine, theirs) = await OpenOnTwoDevices();

        var tag = new Tag(mine.Session) { Name = "Tools" }.ObjId;
        await Until(() => !mine.Sync.HasUnsavedChanges());

        await Until(() => theirs.Session.GetObjFromGuid<Tag>(tag) is not null);
        Assert.Equal("Tools", theirs.Session.GetObjFromGuid<Tag>(tag)!.Value.Name);
    });

    /// <summary>A project's card on the projects overview reads that it was never opened until its member opens it,
    /// then when they did.</summary>
    [Fact]
    public Task AProjectsCardReadsWhenItsMemberLastOpenedIt() => OnMainThread(async () =>
    {
        var app = await SignIn();
        Assert.Null((await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], [])).Error);
        await Until(() => CardReads("Garden shed", UiText.NeverOpened));
        var opened = DateTime.Now;

        await Click("Garden shed");
        await Until(() => app.Project is { IsLoaded: true });
        // The project's title opens its menu, which goes back to the projects.
        await Click("Garden shed");
        await Click(UiText.Projects);
        string Today(DateTime at) => UiText.TodayAt(at.ToString("t", Loc.Culture));
        await Until(() => CardReads("Garden shed", Today(opened)) || CardReads("Garden shed", Today(DateTime.Now)));
    });

    /// <summary>A member removed on the project's members page leaves the list it draws, until added there again.</summary>
    [Fact]
    public Task AMemberRemovedOnTheMembersPageLeavesItsListUntilAddedAgain() => OnMainThread(async () =>
    {
        await NewProject(await SignIn(), "Garden shed", "bob@example.com");
        await Click("Garden shed");
        await Click(UiText.ProjectSettings);
        await Click(UiText.Members);
        await Until(() => Shown("bob@example.com") is not null);

        var bob = Shown("bob@example.com")!.Value;
        // The remove button at the end of Bob's row.
        await Click(Find("icon-button").Where(button => button.X > bob.Right).MinBy(button => MathF.Abs(button.Center.Y - bob.Center.Y)));
        await Until(() => Shown("bob@example.com") is null);
        await Click(UiText.AddByEmailPlaceholder);
        await Type("bob@example.com");
        await Press(Key.Enter);
        await Until(() => Shown(UiText.AddByEmailPlaceholder) is not null && Shown("bob@example.com") is not null);
    });

    /// <summary>The new project wizard makes the project named on its first page, with the member added on its last:
    /// the projects overview shows its card with both members.</summary>
    [Fact]
    public Task TheNewProjectWizardMakesAProjectWithTheMemberAdded() => OnMainThread(async () =>
    {
        await SignIn();
        await Click(UiText.NewProjectButton);
        await Until(() => Shown(UiText.Name) is not null);
        await Click(Find("text-input").First(input => input.Y >= Shown(UiText.Name)!.Value.Bottom));
        await Type("Tool shed");
        await Click(UiText.Next);
        await Click(UiText.Next);
        await Click(UiText.AddByEmailPlaceholder);
        await Type("bob@example.com");
        await Press(Key.Enter);
        await Until(() => Shown(UiText.AddByEmailPlaceholder) is not null && Shown("bob@example.com") is not null);
        await Click(UiText.CreateProject);

        await Until(() => CardReads("Tool shed", UiText.MemberCount(2)));
    });

    /// <summary>Space with the new project wizard open, before anything in it has the focus, does not press the
    /// New project button behind it: one wizard stays open.</summary>
    [Fact]
    public Task SpaceWithTheNewProjectWizardOpenLeavesOneWizard() => OnMainThread(async () =>
    {
        await SignIn();
        await Click(UiText.NewProjectButton);
        await Until(() => Shown(UiText.Name) is not null);
        await Press(Key.Space);
        await Frame();

        Assert.NotNull(Shown(UiText.Name));
        Assert.Null(Shown(UiText.Name, 1));
    });

    /// <summary>With the server gone the title bar says the project is offline and its popup that the project is
    /// reconnecting; with the server back on its address and data the indicator goes.</summary>
    [Fact]
    public Task TheConnectionIndicatorShowsTheServerGoneUntilItIsBack() => OnMainThread(async () =>
    {
        await NewProject(await SignIn());
        Assert.Null(Shown(UiText.Offline));
        // Not graceful: the server ends its connections at once.
        await Server.StopAsync(new CancellationToken(true));
        await Server.DisposeAsync();

        await Click(UiText.Offline);
        // The popup's row for the project (the title bar shows its name first) says it is reconnecting.
        await Until(() => Shown(UiText.Reconnecting) is { } state && Shown("Garden shed", 1) is { } name
            && MathF.Abs(state.Center.Y - name.Center.Y) < name.Height);
        Server = TorridorServer.ServerApp.Build([Path.Combine(Folder, "settings.json"), "--urls", Address.GetLeftPart(UriPartial.Authority)]);
        await Server.StartAsync();
        await Until(() => Shown(UiText.Offline) is null);
    });

    /// <summary>The network messages panel names the connection of the project the app opened at its start, before the
    /// account's projects came, by the project's name rather than the id it was logged under.</summary>
    [Fact]
    public Task TheNetworkMessagesPanelNamesTheConnectionOfTheProjectOpenedAtTheStart() => OnMainThread(async () =>
    {
        var first = await SignIn();
        var projectId = (await NewProject(first)).ProjectId;
        // The next start on the device opens the project it had open last.
        App = null;
        first.Quit();
        var store = new FileDeviceStore(Path.Combine(Folder, "device"));
        var app = await Start(new DirectoryClient(new HttpDirectoryEndpoint(Address), Address.Authority, store), store);
        await Until(() => app.Project is { IsLoaded: true });

        await Press(Key.LeftCtrl, Key.P);
        await Type(UiText.NetworkMessages);
        await Press(Key.Enter);
        await Until(() => Shown(UiText.MessageCount(0)) is not null);
        // What is saved goes over the project's connection, which its rows name after the title bar does.
        new Tag(app.Project!.Session) { Name = "Tools" };
        await Until(() => Shown("Garden shed", 1) is not null);
        Assert.Null(Shown(projectId.ToString()));
    });

    /// <summary>
    /// A client whose build the server refuses (426) shows the update screen with the server's version and the
    /// desktop updater's error, as the download fails here; Try again runs the updater again.
    /// </summary>
    [Fact]
    public Task AClientWhoseBuildTheServerRefusesShowsTheUpdateScreen() => OnMainThread(async () =>
    {
        var store = new FileDeviceStore(Path.Combine(Folder, "device"));
        var directory = new DirectoryClient(new HttpDirectoryEndpoint(Address), Address.Authority, store);
        Assert.Null(await directory.Login("ada@example.com", "lovelace-1843"));
        var updater = new Updates(new DesktopUpdater(directory));
        var app = App = new AppScope(directory, new RemoteProjectServer(directory, Address, "0.0.1"), SynchronizationContext.Current!, store);
        Apps.Add(app);
        app.Updater = updater;
        ClientData.InstallSettings(app);
        app.UpdateMeta();
        await Until(() => Shown(UiText.TryAgain) is not null);
        Assert.NotNull(Shown(UiText.ServerRunsVersion(BuildVersion.Current)));
        Assert.All(updater.Error!.Split(' '), word => Assert.NotNull(Shown(word)));

        await Click(UiText.TryAgain);
        await Until(() => updater.Runs == 2 && Shown(UiText.TryAgain) is not null);
    });

    /// <summary>A link for another server, handed over at the start as the desktop program does before its first frame,
    /// warns with its text, not its key.</summary>
    [Fact]
    public Task ALinkForAnotherServerHandedOverAtTheStartWarnsWithItsText() => OnMainThread(() =>
    {
        // The program starts with no text readied.
        Loc.Use("", []);
        var store = new FileDeviceStore(Path.Combine(Folder, "device"));
        var directory = new DirectoryClient(new HttpDirectoryEndpoint(Address), Address.Authority, store);
        var app = new AppScope(directory, new RemoteProjectServer(directory, Address, BuildVersion.Current), SynchronizationContext.Current!, store);
        Apps.Add(app);
        ClientData.InstallSettings(app);

        var link = $"http://127.0.0.1:5999/p/{Guid.NewGuid()}";
        app.OpenHandOff("torridor://open?url=" + Uri.EscapeDataString(link));
        var notice = Assert.Single(app.Notifications.Items);
        Assert.Equal(("Link not opened", $"The link {link} is not for this server ({Address.GetLeftPart(UriPartial.Authority)})"),
            (notice.Title, notice.Description));
        return Task.CompletedTask;
    });

    /// <summary>
    /// Exporting the project plugin when no plugin carries the active model's key ends in the code's
    /// own message, not a null read: here the active model is the base model, which no project
    /// plugin is for.
    /// </summary>
    [Fact]
    public Task ExportingWithNoPluginForTheActiveModelSaysSo() => OnMainThread(async () =>
    {
        var app = await SignIn();
        var project = await NewProject(app);
        project.Sync.ApplyModel(project.Sync.Model!.Value with { ActiveModelKey = "BaseModel" }, project.PluginScope.PluginHost.Resolver);
        ClientData.InstallFiles(new PickedFolder(Directory.CreateDirectory(Path.Combine(Folder, "export")).FullName));

        await project.PluginFolder!.ExportAsync();
        var notice = Assert.Single(app.Notifications.Items);
        Assert.Equal((MessageSeverity.Error, UiText.ProjectHasNoPlugin("BaseModel").ToString()), (notice.Severity, notice.Description));
    });

    /// <summary>Every shortcut that runs a command, Ctrl+O's among them, names a command the project registers.</summary>
    [Fact]
    public Task EveryCommandShortcutNamesARegisteredCommand() => OnMainThread(async () =>
    {
        var registry = (await NewProject(await SignIn())).PluginScope.CommandRegistry;
        Assert.All(registry.ShortcutActions.Where(action => action.IsCommand), action => Assert.NotNull(registry.GetCommand(action.Id)));
    });

    /// <summary>A tag's menu in a list offers Rename, not where no view edits it in place, and its list creates it
    /// inline; a user's offers the directory's rename, email change and code, and no second Rename.</summary>
    [Fact]
    public Task NamedObjectsAreRenamedAndCreatedInlineAndUsersThroughTheDirectory() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var registry = project.PluginScope.CommandRegistry;
        var session = project.Session;
        var tag = new Tag(session) { Name = "Tools" }.ObjId;
        await Until(() => session.LookupObj<User>(project.UserId).Presence == ObjPresence.Present);
        // A list's row edits the name in place; a tab's menu or an object's header has no place to.
        var inList = new CommandContext { OnInlineEdit = _ => { } };
        string?[] Keys(Guid objId, CommandContext? context = null) => [.. registry.GetObjectContextCommands(context ?? inList, [objId]).Select(entry => entry.CommandKey)];

        Assert.Contains("BaseModel::Rename", Keys(tag));
        Assert.DoesNotContain("BaseModel::Rename", Keys(tag, CommandContext.Default));
        Assert.Equal(["BaseModel::RenameUser", "BaseModel::ChangeEmail", "BaseModel::SendCode"],
            Keys(project.UserId).Where(key => key is "BaseModel::Rename" or "BaseModel::RenameUser" or "BaseModel::ChangeEmail" or "BaseModel::SendCode"));
        var favorite = new Favorite(session) { Name = "Shed" };
        Assert.True(session.ModelCollection.TryGetById(Favorite.Fields.Children, out ReferenceField children));
        Assert.Contains((string)UiText.NewEntity(children.OtherEntity.Label), registry.GetListContextCommands(CommandContext.Default, favorite, children).Select(entry => entry.Title));
    });

    /// <summary>Whether a project's card on the projects overview shows the text (an account has other cards).</summary>
    private static bool CardReads(string project, string text) =>
        Find("project-card").Any(card => Shown(project, within: card) is not null && Shown(text, within: card) is not null);

    /// <summary>The app's updater, counting its runs and keeping its last answer.</summary>
    private sealed class Updates(IClientUpdater updater) : IClientUpdater
    {
        public int Runs;
        public string? Error;
        public int Progress => updater.Progress;
        public async Task<string?> Update()
        {
            Runs++;
            return Error = await updater.Update();
        }
    }

    /// <summary>The folder a person picks in the export's dialog.</summary>
    internal sealed class PickedFolder(string folder) : IUserFiles
    {
        public Task<UserFile?> Open(string? extension) => throw new NotSupportedException();
        public Task<bool> Save(string name, byte[] bytes) => throw new NotSupportedException();
        public Task<string?> PickFolder(string title, string? start) => Task.FromResult<string?>(folder);
    }
}
