/*
 * Registers this project's built-in list providers, entity UIs, file types, context commands and
 * palette commands with a configure context. Most commands close over the given ProjectScope and
 * read its Workspace, its focused tab panel or its AppScope only when they run, not when they are
 * registered. Commands that use the project plugin folder are registered only when the scope has
 * one. Context commands under the "BaseModel::OpenIn" submenu refer to it by parentKey, and the
 * submenu is registered before them.
 */
using System;
using System.Collections.Immutable;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Files;
using Torridor.BaseModel.Routes;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.PluginLifetime.Ui.Panels.ModelGraph;
using Torridor.Client.PluginLifetime.Ui.Panels.Settings;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Files;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// Commands and entity UIs that are always available in every project.
/// </summary>
internal static class BuiltInCommands {
    /// <summary>
    /// ctx collects every registration; projectScope is handed to the commands and UIs that need
    /// the session, workspace, directory or app scope, while the two list providers get none.
    /// </summary>
    public static void Register(ClientConfigureContext ctx, ProjectScope projectScope) {
        // List commands (plus button on view panels)
        ctx.RegisterListCommandProvider(new CreateObjectCommands());
        // Its entries are built per reference field when GetEntries runs, with one entry for each
        // type the field's other entity can create.
        ctx.RegisterListCommandProvider(new AddExistingObjectCommand());

        // Entity UIs
        ctx.RegisterEntityUi(new Ui.Panels.ViewUi());
        ctx.RegisterEntityUi(new DashboardUi());
        // UserUi is the only entity UI here that is given the project scope.
        ctx.RegisterEntityUi(new UserUi(projectScope));
        ctx.RegisterEntityUi(new FileUi());

        // File types
        foreach (var fileType in FileTypes.BuiltIn) {
            ctx.RegisterFileType(fileType);
        }
        // One ImageFileTypeUi instance serves png, jpeg and gif, so any state it holds is shared
        // by all three.
        var imageTypeUi = new ImageFileTypeUi();
        foreach (var mimeType in new[] {"image/png", "image/jpeg", "image/gif"}) {
            ctx.RegisterFileTypeUi(mimeType, imageTypeUi);
        }
        ctx.RegisterFileTypeUi("text/plain", new TextFileTypeUi());

        // Upload sits in the new group as a single list command, next to the two providers
        // registered above.
        ctx.RegisterListCommand("BaseModel::UploadFile", new UploadFileCommand(), Group.NewGroup);

        // Object commands
        ctx.RegisterContextCommand("BaseModel::OpenObj",
            new OpenObjectCommand(projectScope), Group.OpenGroup);

        // The key string here must match the parentKey used by each OpenIn child command below
        // exactly.
        ctx.RegisterContextSubmenu(
            key: "BaseModel::OpenIn",
            title: () => UiText.OpenIn,
            iconName: "Open",
            group: Group.OpenGroup,
            1);
        ctx.RegisterContextCommand("BaseModel::OpenInNewTab",
            new OpenObjectInNewTabCommand(projectScope), parentKey: "BaseModel::OpenIn");
        ctx.RegisterContextCommand("BaseModel::OpenInBackgroundTab",
            new OpenObjectInNewTabCommand(projectScope, background: true), parentKey: "BaseModel::OpenIn");
        // The four split variants share Group("Split", 1) inside the submenu and differ only in
        // FocusDirection and the trailing integer argument.
        ctx.RegisterContextCommand("BaseModel::OpenObjRightSplit", new OpenObjectInSplitCommand(projectScope, Client.ProjectLifetime.Ui.FocusDirection.Right), new Group("Split", 1), parentKey: "BaseModel::OpenIn");
        ctx.RegisterContextCommand("BaseModel::OpenInSplitDown", new OpenObjectInSplitCommand(projectScope, Client.ProjectLifetime.Ui.FocusDirection.Down), new Group("Split", 1), 1, parentKey: "BaseModel::OpenIn");
        ctx.RegisterContextCommand("BaseModel::OpenInSplitLeft", new OpenObjectInSplitCommand(projectScope, Client.ProjectLifetime.Ui.FocusDirection.Left), new Group("Split", 1), 2, parentKey: "BaseModel::OpenIn");
        ctx.RegisterContextCommand("BaseModel::OpenInSplitUp", new OpenObjectInSplitCommand(projectScope, Client.ProjectLifetime.Ui.FocusDirection.Up), new Group("Split", 1), 3, parentKey: "BaseModel::OpenIn");
        // Opening in another client gets its own group, separate from the split variants.
        ctx.RegisterContextCommand("BaseModel::OpenInOtherClient",
            new OpenObjectInOtherClientCommand(projectScope), new Group("OtherClient", 2), parentKey: "BaseModel::OpenIn");

        // Favorites goes in the link group with the extra argument 10; AddToFavoritesCommand
        // checks the session's create right on Favorite itself.
        ctx.RegisterContextCommand("BaseModel::AddToFavorites",
            new AddToFavoritesCommand(projectScope), Group.LinkGroup, 10);
        // These four use the default group; ChangeEmailCommand uses the scope's Directory and
        // Notifications.
        ctx.RegisterContextCommand("BaseModel::Rename", new RenameCommand());
        ctx.RegisterContextCommand("BaseModel::RenameUser", new RenameUserCommand(projectScope));
        ctx.RegisterContextCommand("BaseModel::ChangeEmail", new ChangeEmailCommand(projectScope));
        ctx.RegisterContextCommand("BaseModel::SendCode", new SendCodeCommand(projectScope));
        // Delete and Remove share the delete group, which keeps the destructive entries together.
        ctx.RegisterContextCommand("BaseModel::Delete", new DeleteCommand(), Group.DeleteGroup);
        ctx.RegisterContextCommand("BaseModel::Remove", new RemoveCommand(), Group.DeleteGroup);
        // Copy id, copy and paste share one group.
        ctx.RegisterContextCommand("BaseModel::CopyId", new CopyIdCommand(), Group.CopyPasteGroup);
        ctx.RegisterContextCommand("BaseModel::Copy", new CopyCommand(), Group.CopyPasteGroup);
        ctx.RegisterContextCommand("BaseModel::Paste", new PasteCommand(), Group.CopyPasteGroup);

        // Tab commands (shown as actions)
        ctx.RegisterCommand("BaseModel::CloseActiveTab", CloseTabs(projectScope, TabPanel.TabCloseScope.Tab));
        ctx.RegisterCommand("BaseModel::CloseOtherTabs", CloseTabs(projectScope, TabPanel.TabCloseScope.Others));
        ctx.RegisterCommand("BaseModel::CloseRightTabs", CloseTabs(projectScope, TabPanel.TabCloseScope.Right));
        // Tab actions read Workspace.Focused each time they run, so they act on whichever panel
        // has focus at that moment.
        ctx.RegisterCommand("BaseModel::DuplicateTab", new ActionCommand(UiText.DuplicateTab, "OpenNew",
            () => { projectScope.Workspace.Focused.DuplicateTab(); }));
        ctx.RegisterCommand("BaseModel::ReopenLastTab", new ActionCommand(UiText.ReopenLastTab, "Undo",
            () => { projectScope.Workspace.Focused.ReopenLastTab(); }));
        ctx.RegisterCommand("BaseModel::NextTab", new ActionCommand(UiText.NextTab, "ChevronRight",
            () => { projectScope.Workspace.Focused.ActivateNextTab(); }));
        ctx.RegisterCommand("BaseModel::PreviousTab", new ActionCommand(UiText.PreviousTab, "ChevronLeft",
            () => { projectScope.Workspace.Focused.ActivatePreviousTab(); }));
        // History lives on the AppScope rather than on the project workspace, and GoBack receives
        // that same AppScope.
        ctx.RegisterCommand("BaseModel::NavigateBackwards", new ActionCommand(UiText.Back, "ArrowLeft",
            () => {
                projectScope.AppScope.History.GoBack(projectScope.AppScope);
            }));
        ctx.RegisterCommand("BaseModel::NavigateForward", new ActionCommand(UiText.Forward, "ArrowRight",
            () => {
                projectScope.AppScope.History.GoForward(projectScope.AppScope);
            }));
        ctx.RegisterCommand("BaseModel::OpenNewTab", new ActionCommand(UiText.OpenNewTab, "OpenNew",
            () => { projectScope.Workspace.Focused.OpenNewTab(); }));
        // SplitVertically splits the focused panel along RalnoNia.Axis.Y and SplitHorizontally
        // along RalnoNia.Axis.X.
        ctx.RegisterCommand("BaseModel::SplitVertically", new ActionCommand(UiText.SplitVertically, "SplitVertically",
            () => { projectScope.Workspace.Split(projectScope.Workspace.Focused, RalnoNia.Axis.Y); }));
        ctx.RegisterCommand("BaseModel::SplitHorizontally", new ActionCommand(UiText.SplitHorizontally, "SplitHorizontally",
            () => { projectScope.Workspace.Split(projectScope.Workspace.Focused, RalnoNia.Axis.X); }));
        // Each focus command moves focus to the neighboring tab panel in one FocusDirection.
        ctx.RegisterCommand("BaseModel::FocusPanelLeft", new ActionCommand(UiText.FocusPanelLeft, "ArrowLeft",
            () => { projectScope.Workspace.FocusTabPanelInDirection(Client.ProjectLifetime.Ui.FocusDirection.Left); }));
        ctx.RegisterCommand("BaseModel::FocusPanelRight", new ActionCommand(UiText.FocusPanelRight, "ArrowRight",
            () => { projectScope.Workspace.FocusTabPanelInDirection(Client.ProjectLifetime.Ui.FocusDirection.Right); }));
        ctx.RegisterCommand("BaseModel::FocusPanelUp", new ActionCommand(UiText.FocusPanelUp, "ArrowUp",
            () => { projectScope.Workspace.FocusTabPanelInDirection(Client.ProjectLifetime.Ui.FocusDirection.Up); }));
        ctx.RegisterCommand("BaseModel::FocusPanelDown", new ActionCommand(UiText.FocusPanelDown, "ArrowDown",
            () => { projectScope.Workspace.FocusTabPanelInDirection(Client.ProjectLifetime.Ui.FocusDirection.Down); }));

        // BaseModel commands
        ctx.RegisterCommand("BaseModel::CreateObject", new CreateObjectOfTypeCommand(projectScope));
        // This command has no icon; ActionCommand passes the null through as IconName.
        ctx.RegisterCommand("BaseModel::OpenCommandPalette",
            new ActionCommand(UiText.OpenCommandPalette, null,
                () => { projectScope.PluginScope.CommandPalette.Open(); }));
        ctx.RegisterCommand("BaseModel::ChooseTheme", new ChooseThemeCommand(projectScope));
        // Import opens a route link built from ImportDumpRoute rather than a fixed panel URI.
        ctx.RegisterCommand("BaseModel::ImportJsonDump",
            new ActionCommand(UiText.ImportJsonDump, "Import",
                () => { projectScope.Workspace.Open(RouteLinks.Link(new ImportDumpRoute())); }));
        ctx.RegisterCommand("BaseModel::GenerateTestData", new GenerateTestDataCommand(projectScope));
        ctx.RegisterCommand("BaseModel::ExportModel", new ExportModelCommand(projectScope));
        // The pattern captures a non-null folder, and the method groups below are bound to that
        // instance now, so each command keeps using this folder even if projectScope.PluginFolder
        // later refers to another one.
        if (projectScope.PluginFolder is { } pluginFolder) {
            ctx.RegisterCommand("BaseModel::ExportProjectPlugin",
                new ActionCommand(UiText.ExportProjectPluginToDisk, "Export", pluginFolder.ExportAsync));
            ctx.RegisterCommand("BaseModel::RefreshProjectPluginTooling",
                new ActionCommand(UiText.RefreshProjectPluginTooling, "Export", pluginFolder.RefreshToolingAsync));
            ctx.RegisterCommand("BaseModel::ApplyProjectPlugin",
                new ActionCommand(UiText.ApplyProjectPluginFromDisk, "Import", pluginFolder.Apply));
        }
        // Each panel command comes from OpenPanel, which pairs a URI with its title and icon.
        ctx.RegisterCommand("BaseModel::OpenNetworkMessages",
            OpenPanel(projectScope, NetworkMessagesPanel.Uri, UiText.NetworkMessages, "Default"));
        ctx.RegisterCommand("BaseModel::OpenIconGallery",
            OpenPanel(projectScope, IconGalleryPanel.Uri, UiText.IconGallery, "ViewGallery"));
        ctx.RegisterCommand("BaseModel::OpenModelGraph",
            OpenPanel(projectScope, ModelGraphPanel.Uri, UiText.ModelGraph, "Graph"));
        ctx.RegisterCommand("BaseModel::SearchObjects",
            OpenPanel(projectScope, SearchPanel.Uri, UiText.SearchObjects, "Graph"));
        ctx.RegisterCommand("BaseModel::OpenSettings",
            OpenPanel(projectScope, SettingsPanel.Uri, UiText.ProjectSettings, "Settings"));
        // Access and History open route links, built here from AccessRoute and HistoryRoute,
        // instead of panel URI constants.
        ctx.RegisterCommand("BaseModel::OpenAccess",
            OpenPanel(projectScope, RouteLinks.Link(new AccessRoute()), UiText.Access, "Locked"));
        ctx.RegisterCommand("BaseModel::OpenHistory",
            OpenPanel(projectScope, RouteLinks.Link(new HistoryRoute()), BaseModelText.History, "Time"));
    }

    /// <summary>
    /// The label and icon are derived from scope once, at registration; the focused panel is looked
    /// up again on each run.
    /// </summary>
    private static ActionCommand CloseTabs(ProjectScope projectScope, TabPanel.TabCloseScope scope) {
        return new ActionCommand(TabPanel.CloseTabsLabel(scope), TabPanel.CloseTabsIcon(scope),
            () => { projectScope.Workspace.Focused.CloseTabs(scope); });
    }

    /// <summary>
    /// uri may be a panel constant or a route link. For example, OpenPanel(projectScope,
    /// SettingsPanel.Uri, UiText.ProjectSettings, "Settings") opens the settings panel in the
    /// workspace each time the command runs.
    /// </summary>
    private static ActionCommand OpenPanel(ProjectScope projectScope, string uri, string title, string icon) {
        return new ActionCommand(title, icon, () => { projectScope.Workspace.Open(uri); });
    }
}
