using System.Numerics;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Client.AppLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels.Settings;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Tests;

/// <summary>The workspace, its search, favorites and command palette, and what the app shows around it, as the
/// desktop program runs them against the server stand-in, with keys and text given to the window as a person types them.</summary>
public sealed class WorkspaceTests : ClientHarness
{
    /// <summary>An object opened in a tab beside the search, then dragged in one quick motion to the pane's right edge,
    /// splits the pane, and that is the layout the project opens with again after it is closed.</summary>
    [Fact]
    public Task TabsAndASplitAreKeptAcrossARestart() => OnMainThread(async () =>
    {
        var app = await SignIn();
        var project = await NewProject(app);
        var tag = new Tag(project.Session) { Name = "Tools" };
        await Until(() => !project.Sync.HasUnsavedChanges());
        var workspace = project.Workspace!;
        workspace.Open(tag);
        await Until(() => workspace.Focused.TabCount == 2);
        // The tag's tab dragged in one quick motion to the pane's right edge.
        var tab = Find("tab")[1].Center;
        await Drag(tab, tab + new Vector2(20, 100), new Vector2(1260, 400));
        await Until(() => workspace.Root.Split is not null);
        var layout = Layout(workspace);

        app.ShowAllProjects();
        await Until(() => app.Project is null);
        // The layout file is written in the background.
        await Until(() => UiStateFile.Read(project)?.Root?.Split is not null);
        var reopened = (await Open(app, project.ProjectId)).Workspace!;
        Assert.Equal(Axis.X, reopened.Root.Split?.Axis);
        Assert.Equal(layout, Layout(reopened));
    });

    /// <summary>
    /// Text typed into the search tab finds an object and Ctrl+Enter opens its result in a tab; the object added to
    /// the favorites from its menu is saved in the user's favorites, and opening the favorite, by its obj/ link,
    /// finds the tab that shows the object's detail page rather than opening another.
    /// </summary>
    [Fact]
    public Task SearchOpensAnObjectAndItsFavoriteFindsItsTab() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var tag = new Tag(project.Session) { Name = "Tools" }.ObjId;
        await Until(() => !project.Sync.HasUnsavedChanges());
        var tabs = project.Workspace!.Focused;

        await Press(Key.LeftCtrl, Key.F);
        await Type("Tools");
        // F3 selects the first result once the server's results have come.
        while (tabs.TabCount == 1)
        {
            await Press(Key.F3);
            await Press(Key.LeftCtrl, Key.Enter);
        }
        Assert.Equal(RouteLinks.Link(new DetailRoute(tag)), tabs.CaptureState().OpenTabsInOrder[^1]);

        project.PluginScope!.CommandRegistry.RunCommandOn("BaseModel::AddToFavorites", tag, CommandContext.Default);
        Favorite? favorite = null;
        await Until(() => project.Session.GetObjFromGuid<User>(project.UserId)!.Value.Favorites.Ids is [var id]
            && (favorite = project.Session.GetObjFromGuid<Favorite>(id)) is not null && !project.Sync.HasUnsavedChanges());
        var count = tabs.TabCount;
        project.Workspace.Open(favorite!.Value.Uri);
        await Frame();
        Assert.Equal(count, tabs.TabCount);
    });

    /// <summary>A click on the tab menu's Open in, whose submenu the first click opened, leaves the submenu open.</summary>
    [Fact]
    public Task AClickOnTheEntryOfAnOpenSubmenuLeavesItOpen() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        project.Workspace!.Open(new Tag(project.Session) { Name = "Tools" });
        // The new tab's header widens from nothing as it comes.
        await Until(() => Find("tab") is [_, { Width: > 50 }]);
        await Click(Find("tab")[1], MouseButtons.Right);
        await Click(UiText.OpenIn);
        await Until(() => Find("context-submenu").Count == 1);
        // A quick click, pressed and let go in one frame.
        await Frame(InputEvent.CreateMouseButtonDown(MouseButtons.Left), InputEvent.CreateMouseButtonUp(MouseButtons.Left));
        await Frame();
        Assert.Single(Find("context-submenu"));
    });

    /// <summary>The wheel over a tab bar too long for its pane scrolls it back to the first tab while the last is active.</summary>
    [Fact]
    public Task TheWheelScrollsTheTabBarAwayFromTheActiveTab() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        await Until(() => Find("tab").Count == 1);
        var first = Find("tab")[0];
        for (var i = 0; i < 12; i++)
            project.Workspace!.Open(new Tag(project.Session) { Name = $"Garden tool {i}" });
        await Until(() => Find("tab").Count == 13);
        // The new tabs widen from nothing, and the bar follows the last, active one.
        float width;
        do
        {
            width = Find("tab")[^1].Width;
            await Frame();
        } while (Find("tab")[^1].Width != width);
        Assert.True(Find("tab")[0].X < first.X);

        await Frame(InputEvent.CreateSetCursorPosition(first.Center), InputEvent.CreateScroll(new Vector2(0, 50)));
        await Frame();
        await Frame();
        Assert.Equal(first.X, Find("tab")[0].X, 0.5f);
    });

    /// <summary>Ctrl+W on the only tab of the right pane, beside two panes stacked on the left, closes that pane, and
    /// Ctrl+Shift+T brings its tab back.</summary>
    [Fact]
    public Task ATabClosedWithItsPaneIsReopened() => OnMainThread(async () =>
    {
        var workspace = (await NewProject(await SignIn())).Workspace!;
        var left = workspace.Focused;
        workspace.Split(left, Axis.X);
        workspace.Split(left, Axis.Y);
        await Until(() => Find("tab").Count == 3);
        await Click(Find("tab").MaxBy(tab => tab.X));
        await Press(Key.LeftCtrl, Key.W);
        await Until(() => Find("tab").Count == 2);
        await Press(Key.LeftCtrl, Key.LeftShift, Key.T);
        await Frame();
        Assert.Equal(3, workspace.TabPanels().Sum(panel => panel.TabCount));
    });

    /// <summary>Ctrl+P opens the command palette; typing a command's name and Enter runs it, also when the name narrows
    /// the list below the entry the arrows had selected in the frame that Enter comes.</summary>
    [Fact]
    public Task ACommandTypedIntoThePaletteRuns() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        await Press(Key.LeftCtrl, Key.P);
        for (var i = 0; i < 10; i++)
            await Press(Key.ArrowDown);
        await Frame([.. UiText.ProjectSettings.ToString().Select(InputEvent.CreateText), InputEvent.CreateKeyDown(Key.Enter)]);
        await Until(() => project.Panels!.Find(project.Workspace!.Focused.CurrentLocation()!.Value.TabId) is SettingsPanel);
    });

    /// <summary>A save the server refuses, here a rule for a type that doesn't exist, saved as the create panel saves
    /// its draft, is reported in the app's notifications.</summary>
    [Fact]
    public Task ASaveTheServerRefusesRaisesANotification() => OnMainThread(async () =>
    {
        var app = await SignIn();
        var project = await NewProject(app);
        var draft = project.Sync.Edit();
        new ObjectRule(draft) { Name = "Sheds", TargetType = "no such type" };
        bool? saved = null;
        Saver.StartSave(draft, project, success => saved = success);

        await Until(() => saved is not null);
        Assert.False(saved);
        var notice = Assert.Single(app.Notifications.Items);
        Assert.Equal((MessageSeverity.Error, (string)UiText.ErrorDuringSaving), (notice.Severity, notice.Title));
    });

    /// <summary>A theme file put in the app's theme folder is offered, applies once chosen, and an edit to it while the
    /// app runs applies at once.</summary>
    [Fact]
    public Task AThemeFileIsOfferedAppliedAndFollowedWhenEdited() => OnMainThread(async () =>
    {
        var app = await SignIn();
        await Until(() => app.ThemeFiles is not null);
        var file = Path.Combine(app.ThemeFiles!.Folder, "Sepia.json");
        Task Write(byte red) => System.IO.File.WriteAllTextAsync(file, $$"""{ "kind": "Light", "colors": { "Surface": "#{{red:X2}}ECD8" } }""");
        Func<bool> Applied(byte red) => () => Colors.Surface == (PgColor)new PgColor4B(red, 0xEC, 0xD8, 0xFF);

        await Write(0xF4);
        await Until(() => app.ThemeNames().Contains("Sepia"));
        ClientData.SetSetting(AppScope.ThemeSetting, new ThemeChoice("Sepia"));
        await Until(Applied(0xF4));
        await Write(0xE0);
        await Until(Applied(0xE0));
    });

    /// <summary>The tabs of each panel of the workspace, in order.</summary>
    private static string[][] Layout(Workspace workspace) => [.. workspace.TabPanels().Select(panel => panel.CaptureState().OpenTabsInOrder)];
}
