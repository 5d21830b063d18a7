using System.Numerics;
using Microsoft.Extensions.Logging;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.BaseModel.Widgets;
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
    /// The history panel, opened from the command palette, shows a commit with the count of objects it changed and,
    /// clicked, lists as many as it counts (a link between two objects among them, so "Load more objects" goes once
    /// all have come); an object's history lists its changes newest first.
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

        await Press(Key.LeftCtrl, Key.P);
        await Pick(BaseModelText.History);
        await Click(UiText.ObjectCount(3));
        await Until(() => Shown(UiText.OpenEntity("Sheds")) is not null);
        Assert.NotNull(Shown(UiText.OpenEntity("Gardeners")));
        Assert.Null(Shown(UiText.LoadMoreObjects));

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
        // On the access panel, the cell of Everyone's column in the row of the rule for every type.
        project.Workspace!.Open(RouteLinks.Link(new AccessRoute()));
        await Until(() => Shown("Everyone") is not null && Shown(UiText.EveryType) is not null);
        await Click(new PgRect(Shown("Everyone")!.Value.Center.X, Shown(UiText.EveryType)!.Value.Center.Y, 1, 1));
        await Click(UiText.Read);
        await Until(() => !project.Sync.HasUnsavedChanges());
        await Until(() => bobs.Session.GetObjFromGuid<Tag>(tag) is not null);

        var shed = bobs.Session.GetObjFromGuid<Tag>(tag)!.Value;
        shed.Name = "Bob's tools";
        bobs.Autosaver.SaveNow();
        await Until(bobs.Autosaver.HasFailed);
        Assert.Equal(tag, Assert.Single(bobs.Session.ErrorsByObject).Key);
    });

    /// <summary>A member's object open on his screen turns read-only when the owner lowers Everyone's access to all
    /// objects from Full to Read on another device.</summary>
    [Fact]
    public Task AMembersOpenObjectTurnsReadOnlyWhenARuleLowersHisAccess() => OnMainThread(async () =>
    {
        var bobs = await SignIn("bob@example.com", "bobbobbob");
        var adas = await SignIn(device: "laptop");
        var created = await adas.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], ["bob@example.com"]);
        var theirs = await Load(adas, created.ProjectId);
        var tag = new Tag(theirs.Session) { Name = "Tools" };
        Assert.True(await theirs.Autosaver.SavedAsync());
        (await Open(bobs, created.ProjectId)).Workspace!.Open(tag);
        bool Editable() => Find("text-input").Any(input => Shown("Tools", within: input) is not null);
        await Until(Editable);

        // Ada's device reads the role and the rule, as her access panel lists them, and sets the level as its cell does.
        await theirs.ServerProcedures.GetObjData([BuiltInRoles.Everyone, BuiltInRules.AllObjects]);
        var everyone = theirs.Session.GetObjFromGuid<Role>(BuiltInRoles.Everyone)!.Value;
        var link = theirs.Session.GetObjFromGuid<ObjectRule>(BuiltInRules.AllObjects)!.Value.RolesLink(everyone);
        link.Level = RoleObjectRulesLink.LevelEnum.Read;
        Assert.True(await theirs.Autosaver.SavedAsync());
        await Until(() => Shown("Tools") is not null && !Editable());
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

        project.Workspace!.Open(link);
        await Click(UiText.EditLayout);
        await Click(UiText.Widget);
        await Click(BaseModelText.CountWidget);
        await Until(() => Find("command-palette").Count == 0);
        await Press(Key.Escape);
        await Click(UiText.Widget);
        await Click(BaseModelText.Commands);
        await Until(() => Find("command-palette").Count == 0);
        // The count, half the grid wide in the first row, is dragged by its body into the second column.
        var count = Shown("Counter")!.Value.Center;
        await Drag(count, count + new Vector2(300, 0), count + new Vector2(600, 0));
        await Click(UiText.Done);
        await Until(() => !project.Sync.HasUnsavedChanges());

        await Until(() => theirs.Session.GetObjFromGuid<Dashboard>(dashboard) is { JsonData.Length: > 0 });
        var reopened = (ILayoutSource)PanelUri.PanelFromUri(link, theirs)!;
        var block = Assert.Single(BlockLayoutView.LoadVariants(reopened.Json)).Blocks.First(x => x.LayoutControl.ControlId == widget.Declaration.Id);
        Assert.Equal((0, 1), (block.Row, block.Column));
    });

    /// <summary>A Commands block given a Create button for tags on a dashboard is saved, and its button creates a tag.</summary>
    [Fact]
    public Task ACommandsBlocksCreateButtonIsSavedAndCreatesAnObjectOfItsType() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var dashboard = new Dashboard(project.Session) { Name = "Shed" }.ObjId;
        project.Workspace!.Open(RouteLinks.Link(new DashboardRoute(dashboard)));
        await Click(UiText.EditLayout);
        await Click(UiText.Widget);
        await Pick("Commands");
        await Click(UiText.CreateButton);
        await Pick("Tag");
        await Click(UiText.Done);
        await Until(() => !project.Sync.HasUnsavedChanges() || project.Autosaver.HasFailed());
        Assert.False(project.Autosaver.HasFailed());

        await Click("Tag");
        await Fill(UiText.Name, "Tools");
        await Click(UiText.Create);
        await Until(() => Searcher.Search(project.Session, Tag.TypId).Length == 1);
    });

    /// <summary>
    /// A dump downloaded from one project imports into another through the import panel: the file picked in its
    /// dialog lists its objects, and Save writes them into the project.
    /// </summary>
    [Fact]
    public Task ADumpImportsIntoAnotherProjectThroughTheImportPanel() => OnMainThread(async () =>
    {
        var app = await SignIn();
        var from = (await NewProject(app)).Sync;
        var tag = new Tag(from.Session) { Name = "Spades" }.ObjId;
        await Until(() => !from.HasUnsavedChanges());
        ClientData.InstallFiles(new PickedFile("Garden shed.json", await from.ServerProcedures.DownloadBackup()));
        var into = await NewProject(app, "Allotment");

        into.Workspace!.Open(RouteLinks.Link(new ImportDumpRoute()));
        // The file box is the focusable before Preview: Shift+Tab from there, and Enter opens its dialog.
        await Click(UiText.Preview);
        await Press(Key.LeftShift, Key.Tab);
        await Press(Key.Enter);
        await Until(() => Shown("Spades") is not null);
        await Click(UiText.Save);
        await Until(() => into.Session.GetObjFromGuid<Tag>(tag) is not null);
        Assert.Equal("Spades", into.Session.GetObjFromGuid<Tag>(tag)!.Value.Name);
    });

    /// <summary>The test data command says that no plugin provides a generator.</summary>
    [Fact]
    public Task TheTestDataCommandSaysNoPluginProvidesAGenerator() => OnMainThread(async () =>
    {
        var app = await SignIn();
        (await NewProject(app)).PluginScope.CommandRegistry.Run("BaseModel::GenerateTestData");
        await Until(() => app.Notifications.Items.Any(x => x.Title == UiText.NoTestDataGenerators));
    });

    /// <summary>The model export command writes the model picked in the palette.</summary>
    [Fact]
    public Task TheModelExportCommandWritesThePickedModel() => OnMainThread(async () =>
    {
        var app = await SignIn();
        (await NewProject(app)).PluginScope.CommandRegistry.Run("BaseModel::ExportModel");
        await Pick("LocalModel");
        await Until(() => app.Notifications.Items.Any(x => x.Title == UiText.ModelExported));
        Assert.Single(Directory.GetFiles(Folder, "LocalModel.json", SearchOption.AllDirectories));
    });

    /// <summary>
    /// A backup downloaded from a project's card uploads, by the projects overview's Upload project button, as a
    /// new project named after the file, whose members page lists the uploader alone: the backup's users are removed.
    /// </summary>
    [Fact]
    public Task ABackupUploadsAsANewProjectWhoseOnlyMemberIsTheUploader() => OnMainThread(async () =>
    {
        var app = await SignIn();
        await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], ["bob@example.com"]);
        ClientData.InstallFiles(new PickedFile("Allotment.torridor"));
        await Click("Garden shed", 0, MouseButtons.Right);
        await Click(UiText.DownloadProject);
        await Until(() => Shown(UiText.ProjectDownloaded) is not null);
        await Click(UiText.UploadProjectButton);
        await Until(() => Find("project-card").Count == 3);
        await Click("Allotment");

        await Until(() => app.Project is { IsLoaded: true });
        var session = app.Project!.Session;
        Guid bob = (await app.Meta.Sync.DirectoryProcedures.FindPerson("bob@example.com")).Found!.Value.UserId;
        app.Project.Workspace!.Open(RouteLinks.Link(new SettingsRoute("members")));
        // Once Bob's user has come, the page's next frame lists him unless he was removed.
        await Until(() => Shown("ada@example.com") is not null && session.LookupObj<User>(bob).Presence != ObjPresence.Loading);
        await Frame();
        Assert.Null(Shown("bob@example.com"));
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

    /// <summary>A password changed on the account page, its fields filled as a person types them, is the one that
    /// signs in next, on another device.</summary>
    [Fact]
    public Task APasswordChangedOnTheAccountPageSignsIn() => OnMainThread(async () =>
    {
        await SignIn();
        await OpenSettings(UiText.Account);
        await Fill(UiText.CurrentPassword, "lovelace-1843");
        await Fill(UiText.NewPassword, "analytical-engine");
        await Fill(UiText.RepeatNewPassword, "analytical-engine");
        await Click(UiText.ChangePassword);
        await Until(() => Shown(UiText.PasswordChanged) is not null);
        await SignIn(password: "analytical-engine", device: "laptop");
    });

    /// <summary>On the shortcuts page, with no project open, a command's row clicked and new keys pressed rebinds it
    /// to those keys in the store the page waits on; two actions set before the next pass are both kept.</summary>
    [Fact]
    public Task AShortcutReboundOnTheShortcutsPageIsStored() => OnMainThread(async () =>
    {
        var app = await SignIn();
        await OpenSettings(UiText.Shortcuts);
        await Click(UiText.SearchActions);
        await Type("objects");
        await Click(UiText.SearchObjects);
        await Press(Key.LeftCtrl, Key.K);
        Assert.Equal(["Ctrl+K"], ClientData.GetSetting(DirectoryModelSettings.Shortcuts)?.GetValueOrDefault(ShortcutActions.SearchObjects.Id));

        app.Shortcuts.Set(ShortcutActions.NextTab, []);
        app.Shortcuts.Set(ShortcutActions.PreviousTab, []);
        Assert.Equal(["Ctrl+K", "", ""], new[] { ShortcutActions.SearchObjects, ShortcutActions.NextTab, ShortcutActions.PreviousTab }
            .Select(action => string.Join(" ", ClientData.GetSetting(DirectoryModelSettings.Shortcuts)![action.Id])));
    });

    /// <summary>
    /// In the meta project the directory's Owner creates a user through Create's User flow, which says the code was
    /// emailed; on the login screen the added account's "I have a code" takes the code the server sent (its log, in
    /// the stand-in) with a new password and signs the user in.
    /// </summary>
    [Fact]
    public Task TheOwnerCreatesAUserWhoSignsInWithTheCode() => OnMainThread(async () =>
    {
        var log = new ServerLog();
        ((ILoggerFactory)Server.Services.GetService(typeof(ILoggerFactory))!).AddProvider(log);
        var app = await SignIn();
        await Open(app, ProjectIds.Meta);
        await Click(UiText.Create);
        await Pick(UiText.User);
        await Type("cleo@example.com");
        await Fill(UiText.Name, "Cleo");
        await Click(UiText.Create);
        await Until(() => Shown(UiText.WeEmailedCode("cleo@example.com")) is not null);
        await Click(UiText.Done);
        string code = Assert.Single(log.Messages, x => x.StartsWith("Code for cleo@example.com: "))[^6..];

        await Click(Find("user-avatar")[0]);
        await Click(UiText.AddAccount);
        await Click(UiText.IHaveACode);
        await Fill(UiText.Email, "cleo@example.com");
        await Fill(UiText.Code, code);
        await Fill(UiText.NewPassword, "needle-of-cleopatra");
        await Fill(UiText.RepeatPassword, "needle-of-cleopatra");
        await Click(UiText.SetPasswordAndSignIn);
        await Until(() => app.CurrentUser?.Name == "Cleo");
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

    /// <summary>The file a person names in the save dialog and picks in the open dialog: the last one saved.</summary>
    private sealed class PickedFile(string name, byte[]? bytes = null) : IUserFiles
    {
        public Task<UserFile?> Open(string? extension) => Task.FromResult<UserFile?>(bytes is null ? null : new UserFile(name, bytes));
        public Task<bool> Save(string proposed, byte[] saved)
        {
            bytes = saved;
            return Task.FromResult(true);
        }
        public Task<string?> PickFolder(string title, string? start) => throw new NotSupportedException();
    }

    /// <summary>Opens the user settings on this page as a person does: the avatar's menu, its Settings, the page's entry.</summary>
    private static async Task OpenSettings(string page)
    {
        await Until(() => Find("user-avatar").Count > 0);
        await Click(Find("user-avatar")[0]);
        await Click(UiText.Settings);
        await Click(page);
    }

    /// <summary>Clicks the text box under the label shown and types the text into it.</summary>
    private static async Task Fill(string label, string text)
    {
        await Until(() => Shown(label) is not null);
        var at = Shown(label)!.Value;
        await Click(Find("text-input").Where(x => x.Y > at.Center.Y && x.X <= at.X + 1 && at.X < x.Right).MinBy(x => x.Y));
        await Type(text);
    }

    /// <summary>
    /// Picks an entry of the list the command palette shows, once it is open, as a person types its name and presses
    /// Enter; then waits until the palette has gone, as it takes the clicks until then.
    /// </summary>
    private static async Task Pick(string entry)
    {
        await Until(() => Find("palette-item").Count > 0);
        await Type(entry);
        await Frame();
        await Press(Key.Enter);
        await Until(() => Find("palette-item").Count == 0);
    }
}
