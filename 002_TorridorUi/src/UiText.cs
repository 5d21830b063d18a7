/*
 * Maps user-interface strings to typed static accessors: one shared TextKeys holds the key names
 * under "Ui" in a fixed order, and each accessor hands that TextKeys, the zero-based position of
 * its own name and its arguments to Text. Properties pass an argument count of 0 and three null
 * slots. Methods put their parameters, in declaration order, into the first slots, pass how many
 * they filled and leave the rest null. MemberCount, ObjectCount and ResultCount instead take an
 * int and go through Text.OfCount. Nothing changes after the list is built, so accessors can be
 * called in any order.
 */
using Torridor.Data.Localization;

namespace Torridor.Ui;

/// <summary>
/// Holds no state beyond _keys, so there is nothing to set up or tear down; the runtime initializes
/// the static field before any accessor can read it. Adding a string takes two edits that must
/// agree: append the name at the end of the list, and add an accessor whose literal is the next
/// position. After SharedNavigationAddSection at 719, that position would be 720.
/// </summary>
public static class UiText {
    /// <summary>
    /// The list is positional: the integer literal in each accessor is the zero-based index of that
    /// accessor's name here, so Edit is 0, Cancel is 1 and ThemeNotApplied is 48. Inserting or
    /// removing a name anywhere but the end would leave every later literal lining up with a
    /// different name. The compiler cannot notice, because the only link is a number. Renaming an
    /// accessor keeps this mapping only if the list entry at the same position is renamed with it.
    /// </summary>
    private static readonly TextKeys _keys = new("Ui",
    [
        "Edit",
        "Cancel",
        "Create",
        "Run",
        "CommandNotRun",
        "ChangesNotSavedFirst",
        "HideFilters",
        "ShowFilters",
        "FiltersHeading",
        "Clear",
        "Not",
        "DontInvertCondition",
        "InvertCondition",
        "RemoveCondition",
        "AddCondition",
        "ChooseField",
        "NoAccess",
        "NoAccessToObject",
        "NoAccessToLinkedObject",
        "LoadingEllipsis",
        "Deleted",
        "HideSorting",
        "Sort",
        "SortHeading",
        "SortBy",
        "ThenBy",
        "Descending",
        "Ascending",
        "RemoveSort",
        "AddSort",
        "StepOf",
        "Next",
        "Back",
        "LoadingDots",
        "CommandButton",
        "CreateButton",
        "NewEntity",
        "New",
        "LoadMore",
        "Created",
        "UploadingFile",
        "View",
        "Type",
        "List",
        "Gallery",
        "None",
        "Name",
        "Loading",
        "ThemeNotApplied",
        "OpenProject",
        "OpeningProjectDiscards",
        "LogOut",
        "LoggingOutDiscards",
        "SwitchAccount",
        "SwitchingAccountDiscards",
        "ShowingAllProjectsDiscards",
        "UnsavedChanges",
        "ProjectHasUnsavedChanges",
        "ThisProject",
        "Discard",
        "WaitingForAccountConnection",
        "WrongEmailOrPassword",
        "SignInFailed",
        "SendingCodeFailed",
        "CodeWrongOrExpired",
        "SettingPasswordFailed",
        "OfflineNetworkDebugTool",
        "PluginNotUnloaded",
        "PluginStillInMemory",
        "PluginStillReferenced",
        "UnobservedTaskFailed",
        "NoMethodToDecode",
        "UnknownProcedure",
        "RequestTooLargeToKeep",
        "ResponseTooLargeToKeep",
        "CouldNotDecode",
        "Request",
        "Response",
        "AttachmentBytes",
        "ErrorDetail",
        "Result",
        "ItemsFirst50",
        "ItemsCount",
        "DispatchFailed",
        "SavedButIncomplete",
        "EntriesDiscardedByServer",
        "FailedToRead",
        "StagedModelChangesDropped",
        "ModelMovedUnderneath",
        "StagedChangesDropped",
        "StagedChangesReplayed",
        "EntityNotInModel",
        "EntityFromPlugin",
        "FieldOnEntity",
        "EntityInheritsFromIt",
        "ReferencePointsAtIt",
        "CannotSendModelChanges",
        "CannotSaveModelChanges",
        "ProjectPluginApplied",
        "ModelVersion",
        "ModelChangedBeforeSave",
        "NothingSavedChangesKept",
        "ProjectPluginRejected",
        "ModelChangeRejected",
        "FailedToSaveModel",
        "ExportProjectPlugin",
        "NotExported",
        "FolderHoldsPluginCode",
        "ExportFailed",
        "ProjectHasNoPlugin",
        "ProjectPluginExported",
        "NothingToRefresh",
        "ExportPluginFirst",
        "PluginToolingRefreshed",
        "ToolingNotRefreshed",
        "NothingToApply",
        "UnreadableBuild",
        "ConnectionClosedBeforeOpen",
        "WaitingForConnection",
        "WaitingForServer",
        "NotSaved",
        "ErrorDuringSaving",
        "ErrorCount",
        "ModelChangedTryAgain",
        "NothingToShow",
        "FilterPlaceholder",
        "ClearFilter",
        "HidePassword",
        "ShowPassword",
        "AnErrorOccurred",
        "Remove",
        "Is",
        "Contains",
        "StartsWith",
        "EndsWith",
        "IsSimilarTo",
        "IsBetween",
        "IsAtLeast",
        "IsAtMost",
        "IsChecked",
        "IsNotChecked",
        "And",
        "Ok",
        "TaskFailed",
        "Unpin",
        "Pin",
        "NoDetailsAvailable",
        "WidgetNotAvailable",
        "Modified",
        "Revert",
        "Columns",
        "ColumnsFrom",
        "ChooseColumns",
        "ColumnsFromLabel",
        "PickEntity",
        "CreateNamed",
        "NoMatch",
        "BrowseAll",
        "AddEllipsis",
        "AnyOf",
        "AllOf",
        "IsEmpty",
        "MatchesCondition",
        "RemoveColumn",
        "AddColumn",
        "MoreCount",
        "GroupedBy",
        "AddGroupLevel",
        "GroupBy",
        "RemoveGrouping",
        "GroupToGetColumns",
        "NestedBy",
        "Nest",
        "NestBy",
        "RemoveNesting",
        "Other",
        "Filters",
        "ChangedSinceDefault",
        "SaveAsDefault",
        "SaveView",
        "Save",
        "ViewName",
        "EntityPlural",
        "Offline",
        "AccountOffline",
        "Connection",
        "AccountAndProjectsList",
        "ProjectsListStaysAsLoaded",
        "ProjectKeepsWorking",
        "AccountChangesWait",
        "RetryNow",
        "UnsavedSuffix",
        "ChangesStayOnDevice",
        "OneObjectUnsaved",
        "ObjectsUnsaved",
        "Reconnecting",
        "Connected",
        "Failed",
        "Connecting",
        "OfflineFor",
        "LoadingProject",
        "ConnectingDots",
        "ProjectDoesNotOpen",
        "UpdatePluginsFromDisk",
        "ShowAllProjects",
        "Retry",
        "SignIn",
        "SetYourPassword",
        "SessionEnded",
        "Email",
        "SignedInOnThisDevice",
        "Password",
        "SigningIn",
        "ForgotPassword",
        "IHaveACode",
        "WellEmailYouACode",
        "SendCode",
        "BackToSignIn",
        "Code",
        "NewPassword",
        "RepeatPassword",
        "PasswordsDontMatch",
        "SetPasswordAndSignIn",
        "SendNewCode",
        "CodeSentIfAccountExists",
        "EnterNameToContinue",
        "Shorthand",
        "Color",
        "CreateProject",
        "CreateProjectNamed",
        "ProjectNotCreated",
        "Members",
        "You",
        "MembersOptionalHint",
        "StopWaiting",
        "StoppedWaitingFor",
        "StoppedWaiting",
        "ServerMayStillComplete",
        "SearchPluginsPlaceholder",
        "Required",
        "ByAuthor",
        "Entities",
        "FieldTypes",
        "Needs",
        "AddedWithIt",
        "Installed",
        "VersionAvailable",
        "BaseModelName",
        "BuiltIn",
        "BaseModelDescription",
        "BackTo",
        "Projects",
        "UploadProjectButton",
        "NewProjectButton",
        "NewProject",
        "MemberCount",
        "NeverOpened",
        "TodayAt",
        "Yesterday",
        "DaysAgo",
        "OpenNow",
        "DownloadProject",
        "DownloadingProject",
        "ProjectDownloaded",
        "ProjectWasSaved",
        "UploadProject",
        "ProjectUploaded",
        "UploadedAsNewProject",
        "UploadFailed",
        "CouldNotLoadProjects",
        "LoadingProjects",
        "CreateAProject",
        "StartEmptyProject",
        "JoinAProject",
        "AskOwnerToInvite",
        "CopyEmail",
        "SignedIn",
        "UpdatingTorridor",
        "ServerRunsVersion",
        "DownloadingUpdate",
        "TryAgain",
        "AddEntityEllipsis",
        "AddEntity",
        "DuplicateTab",
        "ReopenLastTab",
        "NextTab",
        "PreviousTab",
        "Forward",
        "OpenNewTab",
        "SplitVertically",
        "SplitHorizontally",
        "FocusPanelLeft",
        "FocusPanelRight",
        "FocusPanelUp",
        "FocusPanelDown",
        "SearchObjects",
        "Search",
        "OpenCommandPalette",
        "ImportJsonDump",
        "ExportProjectPluginToDisk",
        "RefreshProjectPluginTooling",
        "ApplyProjectPluginFromDisk",
        "NetworkMessages",
        "IconGallery",
        "ModelGraph",
        "ProjectSettings",
        "ChangeEmail",
        "EmailNotChanged",
        "CommandOnObjects",
        "Copy",
        "NotImplemented",
        "CopyId",
        "NewEntityEllipsis",
        "CreateObject",
        "Delete",
        "ExportModel",
        "ModelExported",
        "GenerateTestData",
        "NoTestDataGenerators",
        "NoPluginProvidesGenerator",
        "TestDataGenerated",
        "GeneratingTestDataFailed",
        "Open",
        "OpenIn",
        "NewTabInBackground",
        "SplitRight",
        "SplitDown",
        "SplitLeft",
        "SplitUp",
        "Paste",
        "Rename",
        "RenameUser",
        "NotRenamed",
        "SearchByType",
        "NoCodeSent",
        "CodeSent",
        "UserGotCodeEmail",
        "UploadFile",
        "ReplaceFile",
        "CopyImage",
        "UploadAnImage",
        "Close",
        "CommandPalette",
        "InvalidUri",
        "SearchEverythingPlaceholder",
        "ChangesNotSaved",
        "ServerRejectedChanges",
        "ClickErrorToGoToIt",
        "DiscardChanges",
        "UnnamedObject",
        "DiscardUnsavedChangesQuestion",
        "DiscardOneObjectWarning",
        "DiscardObjectsWarning",
        "AddAccount",
        "Settings",
        "PanelCouldNotBeOpened",
        "CloseTab",
        "CloseOtherTabs",
        "CloseTabsToTheRight",
        "NoTabsToClose",
        "CopyLink",
        "LinkNotOpened",
        "LinkNotForThisServer",
        "OpenInDesktopApp",
        "OpenInBrowser",
        "DesktopApp",
        "Browser",
        "OpeningInDesktopApp",
        "DesktopAppNotInstalledHint",
        "OpenLinksInDesktopAppQuestion",
        "StayInBrowser",
        "OpenedInDesktopApp",
        "OpenedInDesktopAppHint",
        "ContinueInBrowser",
        "OpenLinksInDesktopApp",
        "OpenLinksInDesktopAppHint",
        "TabCouldNotBeOpened",
        "FailedToRestore",
        "FailedToWriteFile",
        "AddByEmailPlaceholder",
        "Add",
        "ChangePassword",
        "CurrentPassword",
        "RepeatNewPassword",
        "PasswordChanged",
        "AccountsOnThisDevice",
        "KeyCtrl",
        "KeyAlt",
        "KeyShift",
        "KeyEsc",
        "KeyBackspace",
        "KeyLeft",
        "KeyRight",
        "KeyUp",
        "KeyDown",
        "OnlyChangedShortcuts",
        "OnlyConflictingShortcuts",
        "SearchActions",
        "PressShortcut",
        "NoShortcutsMatch",
        "PressNewKeysHint",
        "AlsoAction",
        "WasShortcut",
        "ClickToChange",
        "NotAssigned",
        "Reset",
        "NotAssignedLower",
        "General",
        "Account",
        "Appearance",
        "Shortcuts",
        "NetworkConditions",
        "About",
        "Debug",
        "TorridorPreAlpha",
        "FollowSystem",
        "Language",
        "LanguageHint",
        "OpenLastProjectOnStart",
        "OpenLastProjectOnStartHint",
        "Theme",
        "KeptOnThisDevice",
        "ThemeHint",
        "UiScale",
        "Animations",
        "AnimationsOff",
        "AnimationsFast",
        "AnimationsNormal",
        "AnimationsSlow",
        "NetworkConditionsHint",
        "NoAddedLatency",
        "RoundTrip",
        "NoBandwidthLimit",
        "GoOnline",
        "GoOffline",
        "ObjectRuleOn",
        "CreateRuleOn",
        "FieldRuleOn",
        "ActionRuleOn",
        "CommandNotGranted",
        "CommandsWithoutObject",
        "DeleteRule",
        "Access",
        "RolesAndRules",
        "NewRule",
        "TypesAndRules",
        "AddRoleButton",
        "AddRuleTo",
        "FromSource",
        "EveryType",
        "Read",
        "Full",
        "AddRole",
        "NewRole",
        "CreateRule",
        "EditingLayoutForEveryone",
        "Done",
        "EditLayout",
        "NoAccessToDashboard",
        "DashboardDeleted",
        "NewIssue",
        "NewEpic",
        "CreateIssue",
        "CreateEpic",
        "ThisProduct",
        "ItsSupplier",
        "Table",
        "SegmentedControl",
        "Width",
        "Stepper",
        "Height",
        "ShowsFieldsOf",
        "Buttons",
        "NewItem",
        "ControlsDemo",
        "FailThisPanel",
        "OpenIconViewer",
        "Button",
        "LongerText",
        "CreateNotification",
        "TestNumber",
        "SomeDescription",
        "ClearNotifications",
        "ShowSimpleAlert",
        "SomeInformation",
        "SomeImportantInformation",
        "ShowAlert",
        "Title",
        "BodyText",
        "Form",
        "EditingFormForEveryNew",
        "ObjectCount",
        "OpenEntity",
        "ObjectNoLongerExists",
        "NoAccessToThisObject",
        "LoadMoreObjects",
        "Icons",
        "Preview",
        "ImportDump",
        "PanelFailed",
        "Details",
        "Reload",
        "Pause",
        "Record",
        "MessageCount",
        "Direction",
        "Message",
        "Size",
        "Duration",
        "Outgoing",
        "Incoming",
        "Pending",
        "ConnectionDetail",
        "KindDetail",
        "TimeDetail",
        "RequestIdDetail",
        "RequestDetail",
        "ResponseDetail",
        "DurationDetail",
        "ErrorLine",
        "NotificationMethod",
        "NewTabsAreEmpty",
        "NewTabPageHint",
        "ChooseNewTabPage",
        "NewTabTitle",
        "ObjNotFound",
        "ObjectNotFoundId",
        "NoAccessToObjectHelp",
        "ObjectNotFound",
        "ResultCount",
        "ShowInBig",
        "All",
        "SearchAllFieldsPlaceholder",
        "User",
        "UserGetsCodeEmail",
        "UserWasCreated",
        "CodeEmailNotSent",
        "WeEmailedCode",
        "Kind",
        "NewEntityNode",
        "PickTarget",
        "Reference",
        "SelectEntityFirst",
        "ReferenceStartsFromSelected",
        "FitToView",
        "AutoLayout",
        "Inherited",
        "References",
        "Inheritance",
        "RootEntity",
        "Undo",
        "DiscardModelChanges",
        "SaveModelChanges",
        "ZoomOut",
        "ZoomIn",
        "Abstract",
        "FieldsHeading",
        "ReferencesHeading",
        "ModelGraphSummary",
        "ReferenceLower",
        "Inherits",
        "MandatoryLower",
        "SelectEntityFieldOrReference",
        "EntityHeader",
        "FieldHeader",
        "ReferenceHeader",
        "Key",
        "Parent",
        "IsAbstract",
        "IsInput",
        "ServerOwned",
        "SubtypesAndDepth",
        "NamingAndIdentity",
        "DisplayNameField",
        "IdentityField",
        "Icon",
        "StatusField",
        "EntityFieldSummary",
        "AddField",
        "EditCardFor",
        "CardFor",
        "CardUsedBy",
        "CardNotEditable",
        "Cover",
        "CoverFile",
        "CardFields",
        "Badges",
        "AddBadge",
        "DisplayName",
        "ResetToGenerated",
        "EntityFromPluginReadOnly",
        "DeleteEntity",
        "CannotDeleteEntity",
        "NamesIn",
        "Constraints",
        "Mandatory",
        "Indexed",
        "ReadOnly",
        "Control",
        "DeclaredOn",
        "FromPlugin",
        "DeleteField",
        "ExactlyOne",
        "OneOrNone",
        "Many",
        "Cardinality",
        "OtherSide",
        "Lazy",
        "PartOfObject",
        "PartOfObjectHint",
        "LastPartOfObjectEnd",
        "ReferencePartOfBoth",
        "ReferencePartOfOnly",
        "EntityEnd",
        "InputNeverPartOfObject",
        "SeparatelyControlled",
        "SeparatelyControlledHint",
        "FieldHidden",
        "FieldHiddenHint",
        "FieldReadOnlyForYou",
        "FieldsOnReference",
        "FieldsOnReferenceHint",
        "DeleteReference",
        "EntityField",
        "AddWidget",
        "ChooseWidget",
        "UnknownWidget",
        "ReferencesTo",
        "ReferenceTo",
        "Widget",
        "RemoveFromLayout",
        "GrowWithContent",
        "ControlNotFound",
        "WidgetNeedsObject",
        "WidgetCannotDrawField",
        "FieldNotFound",
        "Edited",
        "Saved",
        "AutoGenerated",
        "UseAutoGenerated",
        "EmptyRow",
        "RemoveRow",
        "InsertRow",
        "EditingLayoutForEvery",
        "CopyField",
        "UpdatedBy",
        "AddTabsInBlockOptions",
        "NoTabs",
        "RemoveTab",
        "AddTab",
        "NewTab",
        "SaveAsJson",
        "DownloadLayout",
        "PluginsReachEveryoneOnRebuild",
        "Install",
        "InstallPlugins",
        "PluginsNotInstalled",
        "RemoveFromProject",
        "MembersPageHint",
        "ProjectPlugin",
        "Project",
        "ProjectPluginDescription",
        "ProjectPluginNeedsDesktop",
        "ExportToDisk",
        "ExportToDiskHint",
        "Folder",
        "ProjectPluginFolder",
        "ApplyFromDisk",
        "RefreshTooling",
        "ApplyFromDiskHint",
        "InstalledPlugins",
        "UpdatePlugins",
        "PluginsNotUpdated",
        "AddPlugins",
        "Plugins",
        "LayoutEditing",
        "ResetZoom",
        "FocusSearch",
        "NextResult",
        "PreviousResult",
        "OpenResultInNewTab",
        "TogglePreview",
        "RemoveSelectedBlock",
        "EntityGallery",
        "EntityBoard",
        "ThisField",
        "AllScopes",
        "NameInLanguage",
        "Navigation",
        "Favorites",
        "AddToFavorites",
        "NotAllowedToAddFavorites",
        "FavoritesEmpty",
        "ObjectEllipsis",
        "NewFolder",
        "PickAnObject",
        "Current",
        "EditReference",
        "PickChanges",
        "SearchEmptyHint",
        "LoadingPreview",
        "CouldNotLoadFile",
        "TooLargeToPreview",
        "PreviewsUpTo",
        "ShowingFirstOf",
        "DownloadForTheRest",
        "NoPreviewFor",
        "Download",
        "FileFallbackLabel",
        "NoPreview",
        "ShowAll",
        "OpenInNewTab",
        "AddObjectEllipsis",
        "RemoveFromFavorites",
        "EditSharedNavigation",
        "EditingForEveryone",
        "SharedNavigationEmpty",
        "NewSection",
        "AddSection",
        "SharedNavigationAddSection"
    ]);

    /// <summary>
    /// Fixed-string pattern: position 0, argument count 0, three null slots. An expression-bodied
    /// property runs its new expression on each read, so reading UiText.Edit twice constructs
    /// twice. A caller that keeps or compares the result gets a freshly built Text each time, not a
    /// shared one.
    /// </summary>
    public static Text Edit => new(_keys, 0, 0, null, null, null);
    /// <summary>
    /// Cancel sits at 1, right after Edit, and Create and Run follow at 2 and 3. A literal n names
    /// the list's (n+1)th entry, so Cancel refers to the second name.
    /// </summary>
    public static Text Cancel => new(_keys, 1, 0, null, null, null);
    public static Text Create => new(_keys, 2, 0, null, null, null);
    public static Text Run => new(_keys, 3, 0, null, null, null);
    /// <summary>
    /// First one-argument accessor: count 1, command in the first slot, nulls in the other two, so
    /// CommandNotRun(x) becomes position 4, count 1, slots x, null, null. Because the parameter is
    /// object, a value-type argument is boxed, and a null is forwarded without any check in this
    /// class.
    /// </summary>
    public static Text CommandNotRun(object command) => new(_keys, 4, 1, command, null, null);
    /// <summary>
    /// ChangesNotSavedFirst at 5 takes no arguments, so the Text it builds carries nothing about
    /// which changes are meant.
    /// </summary>
    public static Text ChangesNotSavedFirst => new(_keys, 5, 0, null, null, null);
    public static Text HideFilters => new(_keys, 6, 0, null, null, null);
    public static Text ShowFilters => new(_keys, 7, 0, null, null, null);
    public static Text FiltersHeading => new(_keys, 8, 0, null, null, null);
    public static Text Clear => new(_keys, 9, 0, null, null, null);
    public static Text Not => new(_keys, 10, 0, null, null, null);
    /// <summary>
    /// DontInvertCondition (11) and InvertCondition (12) are separate keys rather than one key with
    /// an argument, so the caller picks which of the two to use. Swapping their literals would swap
    /// which name each accessor refers to, with no compile error.
    /// </summary>
    public static Text DontInvertCondition => new(_keys, 11, 0, null, null, null);
    public static Text InvertCondition => new(_keys, 12, 0, null, null, null);
    public static Text RemoveCondition => new(_keys, 13, 0, null, null, null);
    public static Text AddCondition => new(_keys, 14, 0, null, null, null);
    public static Text ChooseField => new(_keys, 15, 0, null, null, null);
    /// <summary>
    /// NoAccess (16), NoAccessToObject (17) and NoAccessToLinkedObject (18) are three distinct
    /// positions with no arguments, so none of them names the object. NoAccessToThisObject at 494
    /// and NoAccessToObjectHelp at 527 are further separate entries, not aliases of these.
    /// </summary>
    public static Text NoAccess => new(_keys, 16, 0, null, null, null);
    public static Text NoAccessToObject => new(_keys, 17, 0, null, null, null);
    public static Text NoAccessToLinkedObject => new(_keys, 18, 0, null, null, null);
    /// <summary>
    /// LoadingEllipsis (19) is a different entry from LoadingDots at 33, Loading at 47 and
    /// LoadingPreview at 700. Each has its own position, so changing one list entry leaves the
    /// other three untouched.
    /// </summary>
    public static Text LoadingEllipsis => new(_keys, 19, 0, null, null, null);
    public static Text Deleted => new(_keys, 20, 0, null, null, null);
    /// <summary>
    /// The sort keys run consecutively from HideSorting at 21 through AddSort at 29, matching the
    /// order of their names in the list. A new sort string appended at the end would therefore get
    /// 720, not 30.
    /// </summary>
    public static Text HideSorting => new(_keys, 21, 0, null, null, null);
    public static Text Sort => new(_keys, 22, 0, null, null, null);
    public static Text SortHeading => new(_keys, 23, 0, null, null, null);
    public static Text SortBy => new(_keys, 24, 0, null, null, null);
    public static Text ThenBy => new(_keys, 25, 0, null, null, null);
    public static Text Descending => new(_keys, 26, 0, null, null, null);
    public static Text Ascending => new(_keys, 27, 0, null, null, null);
    public static Text RemoveSort => new(_keys, 28, 0, null, null, null);
    public static Text AddSort => new(_keys, 29, 0, null, null, null);
    /// <summary>
    /// Two-argument pattern: count 2, step in the first slot and steps in the second. StepOf(2, 5)
    /// traces to position 30, count 2, slots 2, 5, null. Swapping the arguments at a call site
    /// would swap the slots, since nothing here checks that step is no greater than steps.
    /// </summary>
    public static Text StepOf(object step, object steps) => new(_keys, 30, 2, step, steps, null);
    public static Text Next => new(_keys, 31, 0, null, null, null);
    public static Text Back => new(_keys, 32, 0, null, null, null);
    public static Text LoadingDots => new(_keys, 33, 0, null, null, null);
    public static Text CommandButton => new(_keys, 34, 0, null, null, null);
    public static Text CreateButton => new(_keys, 35, 0, null, null, null);
    /// <summary>
    /// NewEntity(e) yields position 36, count 1, slots e, null, null. NewEntityEllipsis at 312 and
    /// NewEntityNode at 539 are different positions, so editing one of those list entries does not
    /// change this one.
    /// </summary>
    public static Text NewEntity(object entity) => new(_keys, 36, 1, entity, null, null);
    public static Text New => new(_keys, 37, 0, null, null, null);
    public static Text LoadMore => new(_keys, 38, 0, null, null, null);
    public static Text Created => new(_keys, 39, 0, null, null, null);
    /// <summary>
    /// UploadingFile(f) yields position 40 with f in the first slot. The value is not inspected
    /// here, so a file object, a name string or null all reach Text as given.
    /// </summary>
    public static Text UploadingFile(object file) => new(_keys, 40, 1, file, null, null);
    public static Text View => new(_keys, 41, 0, null, null, null);
    public static Text Type => new(_keys, 42, 0, null, null, null);
    public static Text List => new(_keys, 43, 0, null, null, null);
    public static Text Gallery => new(_keys, 44, 0, null, null, null);
    public static Text None => new(_keys, 45, 0, null, null, null);
    public static Text Name => new(_keys, 46, 0, null, null, null);
    public static Text Loading => new(_keys, 47, 0, null, null, null);
    /// <summary>
    /// ThemeNotApplied(t) becomes position 48, count 1, slots t, null, null. ThemeNotApplied is the
    /// forty-ninth name in the list, which is what a zero-based 48 denotes.
    /// </summary>
    public static Text ThemeNotApplied(object theme) => new(_keys, 48, 1, theme, null, null);
    public static Text OpenProject => new(_keys, 49, 0, null, null, null);
    /// <summary>
    /// OpeningProjectDiscards(p) at 50 is the only discard warning here that takes an argument.
    /// LoggingOutDiscards (52), SwitchingAccountDiscards (54) and ShowingAllProjectsDiscards (55)
    /// pass count 0, so only the opening case can name its target.
    /// </summary>
    public static Text OpeningProjectDiscards(object project) => new(_keys, 50, 1, project, null, null);
    public static Text LogOut => new(_keys, 51, 0, null, null, null);
    public static Text LoggingOutDiscards => new(_keys, 52, 0, null, null, null);
    public static Text SwitchAccount => new(_keys, 53, 0, null, null, null);
    public static Text SwitchingAccountDiscards => new(_keys, 54, 0, null, null, null);
    public static Text ShowingAllProjectsDiscards => new(_keys, 55, 0, null, null, null);
    public static Text UnsavedChanges => new(_keys, 56, 0, null, null, null);
    /// <summary>
    /// Two-argument accessor at 57, with project first and consequence second. Both are object, so
    /// a Text built by this class, such as the result of LoggingOutDiscards, can be passed as the
    /// consequence without conversion. ProjectHasUnsavedChanges(a, b) yields count 2 and slots a,
    /// b, null.
    /// </summary>
    public static Text ProjectHasUnsavedChanges(object project, object consequence) => new(_keys, 57, 2, project, consequence, null);
    public static Text ThisProject => new(_keys, 58, 0, null, null, null);
    public static Text Discard => new(_keys, 59, 0, null, null, null);
    /// <summary>
    /// WaitingForAccountConnection(e) places the error in the first slot at position 60. The
    /// exception or message object is forwarded as is, with no formatting or null check in this
    /// class.
    /// </summary>
    public static Text WaitingForAccountConnection(object error) => new(_keys, 60, 1, error, null, null);
    /// <summary>
    /// WrongEmailOrPassword (61) carries no error, while SignInFailed (62) does. They are separate
    /// positions, so the choice between a fixed wording and one with an error attached is made by
    /// picking the accessor.
    /// </summary>
    public static Text WrongEmailOrPassword => new(_keys, 61, 0, null, null, null);
    public static Text SignInFailed(object error) => new(_keys, 62, 1, error, null, null);
    /// <summary>
    /// SendingCodeFailed (63) and SettingPasswordFailed (65) follow the SignInFailed shape, with
    /// one error in the first slot. CodeWrongOrExpired at 64, between them, takes none.
    /// </summary>
    public static Text SendingCodeFailed(object error) => new(_keys, 63, 1, error, null, null);
    public static Text CodeWrongOrExpired => new(_keys, 64, 0, null, null, null);
    public static Text SettingPasswordFailed(object error) => new(_keys, 65, 1, error, null, null);
    public static Text OfflineNetworkDebugTool => new(_keys, 66, 0, null, null, null);
    /// <summary>
    /// The plugin-unload keys run from 67 to 69. Only PluginStillInMemory at 68 takes an argument,
    /// so PluginStillInMemory(p) yields count 1 with p first, while its neighbours pass count 0.
    /// </summary>
    public static Text PluginNotUnloaded => new(_keys, 67, 0, null, null, null);
    public static Text PluginStillInMemory(object plugin) => new(_keys, 68, 1, plugin, null, null);
    public static Text PluginStillReferenced => new(_keys, 69, 0, null, null, null);
    public static Text UnobservedTaskFailed => new(_keys, 70, 0, null, null, null);
    public static Text NoMethodToDecode => new(_keys, 71, 0, null, null, null);
    /// <summary>
    /// UnknownProcedure(p) yields position 72 and count 1. NoMethodToDecode at 71, just before it,
    /// has no argument, so only the unknown-procedure case carries the procedure value.
    /// </summary>
    public static Text UnknownProcedure(object procedure) => new(_keys, 72, 1, procedure, null, null);
    /// <summary>
    /// RequestTooLargeToKeep (73) and ResponseTooLargeToKeep (74) take no size argument. The keys
    /// that do carry a size are RequestDetail and ResponseDetail at 516 and 517.
    /// </summary>
    public static Text RequestTooLargeToKeep => new(_keys, 73, 0, null, null, null);
    public static Text ResponseTooLargeToKeep => new(_keys, 74, 0, null, null, null);
    /// <summary>
    /// CouldNotDecode(e) at 75 puts the error first. It is a different entry from ErrorDetail at 79
    /// and ErrorLine at 519, though all three take one error value.
    /// </summary>
    public static Text CouldNotDecode(object error) => new(_keys, 75, 1, error, null, null);
    public static Text Request => new(_keys, 76, 0, null, null, null);
    public static Text Response => new(_keys, 77, 0, null, null, null);
    /// <summary>
    /// AttachmentBytes(b) at 78 forwards b as object. An int or long byte count is boxed and no
    /// unit conversion happens here, so AttachmentBytes(2048) passes 2048 unchanged.
    /// </summary>
    public static Text AttachmentBytes(object bytes) => new(_keys, 78, 1, bytes, null, null);
    public static Text ErrorDetail(object error) => new(_keys, 79, 1, error, null, null);
    public static Text Result => new(_keys, 80, 0, null, null, null);
    /// <summary>
    /// ItemsFirst50 (81) and ItemsCount (82) share the parameter order name then count, so both put
    /// the name in the first slot and the count in the second. The count is object here, not int,
    /// so these go through the plain constructor rather than Text.OfCount.
    /// </summary>
    public static Text ItemsFirst50(object name, object count) => new(_keys, 81, 2, name, count, null);
    public static Text ItemsCount(object name, object count) => new(_keys, 82, 2, name, count, null);
    public static Text DispatchFailed => new(_keys, 83, 0, null, null, null);
    public static Text SavedButIncomplete => new(_keys, 84, 0, null, null, null);
    /// <summary>
    /// EntriesDiscardedByServer(n) at 85 takes the count as object and does not use Text.OfCount.
    /// EntriesDiscardedByServer(3) yields count 1 and slots 3, null, null.
    /// </summary>
    public static Text EntriesDiscardedByServer(object count) => new(_keys, 85, 1, count, null, null);
    /// <summary>
    /// FailedToRead(k) at 86: the parameter named key is only the value for the first slot. It is
    /// unrelated to the _keys field passed as the constructor's first argument.
    /// </summary>
    public static Text FailedToRead(object key) => new(_keys, 86, 1, key, null, null);
    /// <summary>
    /// StagedModelChangesDropped (87) takes nothing, whereas StagedChangesDropped at 89 takes a
    /// count. ModelMovedUnderneath at 88 sits between them, so the two similar names are two
    /// positions apart.
    /// </summary>
    public static Text StagedModelChangesDropped => new(_keys, 87, 0, null, null, null);
    public static Text ModelMovedUnderneath => new(_keys, 88, 0, null, null, null);
    public static Text StagedChangesDropped(object count) => new(_keys, 89, 1, count, null, null);
    public static Text StagedChangesReplayed => new(_keys, 90, 0, null, null, null);
    public static Text EntityNotInModel => new(_keys, 91, 0, null, null, null);
    /// <summary>
    /// EntityFromPlugin, FieldOnEntity, EntityInheritsFromIt and ReferencePointsAtIt (92 to 95)
    /// each take two arguments, with model second. FieldOnEntity(f, m) yields count 2 and slots f,
    /// m, null, so the model lands in the second slot across the whole group.
    /// </summary>
    public static Text EntityFromPlugin(object entity, object model) => new(_keys, 92, 2, entity, model, null);
    public static Text FieldOnEntity(object field, object model) => new(_keys, 93, 2, field, model, null);
    public static Text EntityInheritsFromIt(object entity, object model) => new(_keys, 94, 2, entity, model, null);
    public static Text ReferencePointsAtIt(object reference, object model) => new(_keys, 95, 2, reference, model, null);
    public static Text CannotSendModelChanges => new(_keys, 96, 0, null, null, null);
    public static Text CannotSaveModelChanges => new(_keys, 97, 0, null, null, null);
    public static Text ProjectPluginApplied => new(_keys, 98, 0, null, null, null);
    /// <summary>
    /// ModelVersion(v) at 99 forwards the version object unchanged. A number, a string or a version
    /// object all arrive in the first slot as passed.
    /// </summary>
    public static Text ModelVersion(object version) => new(_keys, 99, 1, version, null, null);
    /// <summary>
    /// The save-outcome keys from ModelChangedBeforeSave to FailedToSaveModel (100 to 104) are
    /// fixed, so none of them carries a version or an error. Those details go through other
    /// accessors such as ModelVersion (99) or ErrorDetail (79).
    /// </summary>
    public static Text ModelChangedBeforeSave => new(_keys, 100, 0, null, null, null);
    public static Text NothingSavedChangesKept => new(_keys, 101, 0, null, null, null);
    public static Text ProjectPluginRejected => new(_keys, 102, 0, null, null, null);
    public static Text ModelChangeRejected => new(_keys, 103, 0, null, null, null);
    public static Text FailedToSaveModel => new(_keys, 104, 0, null, null, null);
    public static Text ExportProjectPlugin => new(_keys, 105, 0, null, null, null);
    public static Text NotExported => new(_keys, 106, 0, null, null, null);
    /// <summary>
    /// FolderHoldsPluginCode(f) at 107 and ExportPluginFirst(f) at 112 both take a folder in the
    /// first slot. ProjectHasNoPlugin at 109 takes a plugin the same way.
    /// </summary>
    public static Text FolderHoldsPluginCode(object folder) => new(_keys, 107, 1, folder, null, null);
    public static Text ExportFailed => new(_keys, 108, 0, null, null, null);
    public static Text ProjectHasNoPlugin(object plugin) => new(_keys, 109, 1, plugin, null, null);
    public static Text ProjectPluginExported => new(_keys, 110, 0, null, null, null);
    public static Text NothingToRefresh => new(_keys, 111, 0, null, null, null);
    public static Text ExportPluginFirst(object folder) => new(_keys, 112, 1, folder, null, null);
    public static Text PluginToolingRefreshed => new(_keys, 113, 0, null, null, null);
    public static Text ToolingNotRefreshed => new(_keys, 114, 0, null, null, null);
    public static Text NothingToApply => new(_keys, 115, 0, null, null, null);
    /// <summary>
    /// UnreadableBuild(e) at 116 takes the error as its one argument: count 1, slots e, null, null.
    /// </summary>
    public static Text UnreadableBuild(object error) => new(_keys, 116, 1, error, null, null);
    /// <summary>
    /// ConnectionClosedBeforeOpen, WaitingForConnection and WaitingForServer (117 to 119) are
    /// fixed. WaitingForAccountConnection at 60 is the connection wait that carries an error.
    /// </summary>
    public static Text ConnectionClosedBeforeOpen => new(_keys, 117, 0, null, null, null);
    public static Text WaitingForConnection => new(_keys, 118, 0, null, null, null);
    public static Text WaitingForServer => new(_keys, 119, 0, null, null, null);
    public static Text NotSaved => new(_keys, 120, 0, null, null, null);
    public static Text ErrorDuringSaving => new(_keys, 121, 0, null, null, null);
    /// <summary>
    /// ErrorCount(n) at 122 takes its count as object and uses the plain constructor, giving count
    /// 1 and slot n. Only MemberCount, ObjectCount and ResultCount in this class route a count
    /// through Text.OfCount.
    /// </summary>
    public static Text ErrorCount(object count) => new(_keys, 122, 1, count, null, null);
    public static Text ModelChangedTryAgain => new(_keys, 123, 0, null, null, null);
    public static Text NothingToShow => new(_keys, 124, 0, null, null, null);
    public static Text FilterPlaceholder => new(_keys, 125, 0, null, null, null);
    public static Text ClearFilter => new(_keys, 126, 0, null, null, null);
    public static Text HidePassword => new(_keys, 127, 0, null, null, null);
    public static Text ShowPassword => new(_keys, 128, 0, null, null, null);
    public static Text AnErrorOccurred => new(_keys, 129, 0, null, null, null);
    public static Text Remove => new(_keys, 130, 0, null, null, null);
    /// <summary>
    /// The condition-operator words Is through IsNotChecked occupy 131 to 140, in the list's order,
    /// and And follows at 141. Being fixed keys, none of them takes an operand, so the compared
    /// values are not part of these Text values.
    /// </summary>
    public static Text Is => new(_keys, 131, 0, null, null, null);
    public static Text Contains => new(_keys, 132, 0, null, null, null);
    public static Text StartsWith => new(_keys, 133, 0, null, null, null);
    public static Text EndsWith => new(_keys, 134, 0, null, null, null);
    public static Text IsSimilarTo => new(_keys, 135, 0, null, null, null);
    public static Text IsBetween => new(_keys, 136, 0, null, null, null);
    public static Text IsAtLeast => new(_keys, 137, 0, null, null, null);
    public static Text IsAtMost => new(_keys, 138, 0, null, null, null);
    public static Text IsChecked => new(_keys, 139, 0, null, null, null);
    public static Text IsNotChecked => new(_keys, 140, 0, null, null, null);
    public static Text And => new(_keys, 141, 0, null, null, null);
    public static Text Ok => new(_keys, 142, 0, null, null, null);
    /// <summary>
    /// TaskFailed(t) at 143 puts the task in the first slot. StoppedWaitingFor at 235 has the same
    /// one-task shape at a different position.
    /// </summary>
    public static Text TaskFailed(object task) => new(_keys, 143, 1, task, null, null);
    /// <summary>
    /// Unpin (144) comes before Pin (145) in the list, and the literals follow that order. Swapping
    /// them here without swapping the list would swap which name each accessor uses.
    /// </summary>
    public static Text Unpin => new(_keys, 144, 0, null, null, null);
    public static Text Pin => new(_keys, 145, 0, null, null, null);
    public static Text NoDetailsAvailable => new(_keys, 146, 0, null, null, null);
    /// <summary>
    /// WidgetNotAvailable(w) at 147 takes one widget value. WidgetNeedsObject at 633 and
    /// WidgetCannotDrawField at 634 are separate entries further down.
    /// </summary>
    public static Text WidgetNotAvailable(object widget) => new(_keys, 147, 1, widget, null, null);
    public static Text Modified => new(_keys, 148, 0, null, null, null);
    public static Text Revert => new(_keys, 149, 0, null, null, null);
    public static Text Columns => new(_keys, 150, 0, null, null, null);
    /// <summary>
    /// ColumnsFrom(levels) at 151 takes the levels as a single object, so a collection of several
    /// levels still fills only the first slot. ColumnsFromLabel at 153 is a separate fixed key.
    /// </summary>
    public static Text ColumnsFrom(object levels) => new(_keys, 151, 1, levels, null, null);
    public static Text ChooseColumns => new(_keys, 152, 0, null, null, null);
    /// <summary>"Columns from:" — the label above the referenced fields the user pulls one level
    /// through.</summary>
    public static Text ColumnsFromLabel => new(_keys, 153, 0, null, null, null);
    /// <summary>
    /// PickEntity (154), CreateNamed (155) and NoMatch (156) all put entity first, and the latter
    /// two add name second. CreateNamed(e, "Draft") yields count 2 and slots e, "Draft", null.
    /// </summary>
    public static Text PickEntity(object entity) => new(_keys, 154, 1, entity, null, null);
    public static Text CreateNamed(object entity, object name) => new(_keys, 155, 2, entity, name, null);
    public static Text NoMatch(object entity, object name) => new(_keys, 156, 2, entity, name, null);
    public static Text BrowseAll => new(_keys, 157, 0, null, null, null);
    public static Text AddEllipsis => new(_keys, 158, 0, null, null, null);
    /// <summary>
    /// AnyOf (159), AllOf (160), IsEmpty (161) and MatchesCondition (162) are fixed keys. They
    /// continue the condition vocabulary that Is to IsNotChecked began at 131.
    /// </summary>
    public static Text AnyOf => new(_keys, 159, 0, null, null, null);
    public static Text AllOf => new(_keys, 160, 0, null, null, null);
    public static Text IsEmpty => new(_keys, 161, 0, null, null, null);
    public static Text MatchesCondition => new(_keys, 162, 0, null, null, null);
    public static Text RemoveColumn => new(_keys, 163, 0, null, null, null);
    public static Text AddColumn => new(_keys, 164, 0, null, null, null);
    /// <summary>
    /// MoreCount(n) at 165 passes n as object through the plain constructor. MoreCount(4) yields
    /// count 1 and slots 4, null, null.
    /// </summary>
    public static Text MoreCount(object count) => new(_keys, 165, 1, count, null, null);
    /// <summary>
    /// GroupedBy(levels) at 166 takes the levels in one slot, while GroupBy at 168 takes none.
    /// AddGroupLevel at 167 sits between the two.
    /// </summary>
    public static Text GroupedBy(object levels) => new(_keys, 166, 1, levels, null, null);
    public static Text AddGroupLevel => new(_keys, 167, 0, null, null, null);
    /// <summary>"Group:" — the label above the grouping levels.</summary>
    public static Text GroupBy => new(_keys, 168, 0, null, null, null);
    public static Text RemoveGrouping => new(_keys, 169, 0, null, null, null);
    public static Text GroupToGetColumns => new(_keys, 170, 0, null, null, null);
    /// <summary>
    /// NestedBy (171) and NestBy (173) both take the tree as their one argument, while Nest at 172,
    /// between them, takes none. NestBy(t) becomes count 1 and slots t, null, null at position 173.
    /// </summary>
    public static Text NestedBy(object tree) => new(_keys, 171, 1, tree, null, null);
    public static Text Nest => new(_keys, 172, 0, null, null, null);
    public static Text NestBy(object tree) => new(_keys, 173, 1, tree, null, null);
    public static Text RemoveNesting => new(_keys, 174, 0, null, null, null);
    public static Text Other => new(_keys, 175, 0, null, null, null);
    /// <summary>
    /// Filters (176) is a different position from FiltersHeading at 8, so either list entry can
    /// change without affecting the other.
    /// </summary>
    public static Text Filters => new(_keys, 176, 0, null, null, null);
    /// <summary>Says a view differs from the one it last saved as the default.</summary>
    public static Text ChangedSinceDefault => new(_keys, 177, 0, null, null, null);
    /// <summary>Button that saves the current view as the default every user loads.</summary>
    public static Text SaveAsDefault => new(_keys, 178, 0, null, null, null);
    /// <summary>"Save view" — the heading above the name a new saved view is given.</summary>
    public static Text SaveView => new(_keys, 179, 0, null, null, null);
    /// <summary>
    /// Save (180) is distinct from SaveView at 179 and SaveModelChanges at 552. ViewName at 181
    /// follows with no argument, so the entered name is not carried by it.
    /// </summary>
    public static Text Save => new(_keys, 180, 0, null, null, null);
    public static Text ViewName => new(_keys, 181, 0, null, null, null);
    /// <summary>An entity's name, plural — "Types", "Issues", "Epics".</summary>
    public static Text EntityPlural(object entity) => new(_keys, 182, 1, entity, null, null);
    /// <summary>Title over an empty state that says why a list has nothing in it.</summary>
    public static Text Offline => new(_keys, 183, 0, null, null, null);
    /// <summary>
    /// AccountOffline (184) is a separate fixed entry from Offline at 183. Neither takes an account
    /// or a duration; OfflineFor at 199 is the one that carries a duration.
    /// </summary>
    public static Text AccountOffline => new(_keys, 184, 0, null, null, null);
    /// <summary>"Connection" — the section in settings about the connection to the servers.</summary>
    public static Text Connection => new(_keys, 185, 0, null, null, null);
    /// <summary>
    /// AccountAndProjectsList through AccountChangesWait (186 to 189) are four consecutive fixed
    /// keys. None of them carries an account or a project value.
    /// </summary>
    public static Text AccountAndProjectsList => new(_keys, 186, 0, null, null, null);
    public static Text ProjectsListStaysAsLoaded => new(_keys, 187, 0, null, null, null);
    public static Text ProjectKeepsWorking => new(_keys, 188, 0, null, null, null);
    public static Text AccountChangesWait => new(_keys, 189, 0, null, null, null);
    /// <summary>The button that gives a disconnected connection another try, right away.</summary>
    public static Text RetryNow => new(_keys, 190, 0, null, null, null);
    /// <summary>
    /// UnsavedSuffix(n) at 191 takes a count as object. UnsavedSuffix(2) yields count 1 and slots
    /// 2, null, null, and this class makes no singular-or-plural choice for it.
    /// </summary>
    public static Text UnsavedSuffix(object count) => new(_keys, 191, 1, count, null, null);
    public static Text ChangesStayOnDevice => new(_keys, 192, 0, null, null, null);
    /// <summary>
    /// OneObjectUnsaved (193) and ObjectsUnsaved (194) split the singular and plural into two keys,
    /// and nothing here picks between them. DiscardOneObjectWarning (351) and DiscardObjectsWarning
    /// (352) follow the same split.
    /// </summary>
    public static Text OneObjectUnsaved => new(_keys, 193, 0, null, null, null);
    public static Text ObjectsUnsaved(object count) => new(_keys, 194, 1, count, null, null);
    /// <summary>
    /// Reconnecting, Connected, Failed and Connecting sit at 195 to 198, in the list's own order.
    /// The literals follow the list, so reordering these four accessor lines alone changes nothing,
    /// while reordering the four names in the list would.
    /// </summary>
    public static Text Reconnecting => new(_keys, 195, 0, null, null, null);
    public static Text Connected => new(_keys, 196, 0, null, null, null);
    public static Text Failed => new(_keys, 197, 0, null, null, null);
    public static Text Connecting => new(_keys, 198, 0, null, null, null);
    /// <summary>How long a connection has been offline.</summary>
    public static Text OfflineFor(object duration) => new(_keys, 199, 1, duration, null, null);
    public static Text LoadingProject => new(_keys, 200, 0, null, null, null);
    public static Text ConnectingDots => new(_keys, 201, 0, null, null, null);
    public static Text ProjectDoesNotOpen => new(_keys, 202, 0, null, null, null);
    public static Text UpdatePluginsFromDisk => new(_keys, 203, 0, null, null, null);
    public static Text ShowAllProjects => new(_keys, 204, 0, null, null, null);
    public static Text Retry => new(_keys, 205, 0, null, null, null);
    /// <summary>
    /// The sign-in keys from SignIn (206) to SendNewCode (223) are all fixed. The first one after
    /// them that takes an argument is CodeSentIfAccountExists at 224.
    /// </summary>
    public static Text SignIn => new(_keys, 206, 0, null, null, null);
    public static Text SetYourPassword => new(_keys, 207, 0, null, null, null);
    public static Text SessionEnded => new(_keys, 208, 0, null, null, null);
    public static Text Email => new(_keys, 209, 0, null, null, null);
    public static Text SignedInOnThisDevice => new(_keys, 210, 0, null, null, null);
    public static Text Password => new(_keys, 211, 0, null, null, null);
    public static Text SigningIn => new(_keys, 212, 0, null, null, null);
    public static Text ForgotPassword => new(_keys, 213, 0, null, null, null);
    public static Text IHaveACode => new(_keys, 214, 0, null, null, null);
    public static Text WellEmailYouACode => new(_keys, 215, 0, null, null, null);
    public static Text SendCode => new(_keys, 216, 0, null, null, null);
    public static Text BackToSignIn => new(_keys, 217, 0, null, null, null);
    public static Text Code => new(_keys, 218, 0, null, null, null);
    public static Text NewPassword => new(_keys, 219, 0, null, null, null);
    public static Text RepeatPassword => new(_keys, 220, 0, null, null, null);
    public static Text PasswordsDontMatch => new(_keys, 221, 0, null, null, null);
    public static Text SetPasswordAndSignIn => new(_keys, 222, 0, null, null, null);
    public static Text SendNewCode => new(_keys, 223, 0, null, null, null);
    /// <summary>
    /// CodeSentIfAccountExists(e) at 224 places the email in the first slot exactly as given. No
    /// validation or trimming happens here.
    /// </summary>
    public static Text CodeSentIfAccountExists(object email) => new(_keys, 224, 1, email, null, null);
    public static Text EnterNameToContinue => new(_keys, 225, 0, null, null, null);
    public static Text Shorthand => new(_keys, 226, 0, null, null, null);
    public static Text Color => new(_keys, 227, 0, null, null, null);
    public static Text CreateProject => new(_keys, 228, 0, null, null, null);
    /// <summary>
    /// CreateProjectNamed(p) at 229 takes the project name, while CreateProject just before it at
    /// 228 takes none. Which accessor the caller uses decides whether the name is included.
    /// </summary>
    public static Text CreateProjectNamed(object project) => new(_keys, 229, 1, project, null, null);
    /// <summary>
    /// What a project looks like before its server has accepted creating it, or after it has
    /// refused.
    /// </summary>
    public static Text ProjectNotCreated => new(_keys, 230, 0, null, null, null);
    /// <summary>
    /// Members (231), You (232) and MembersOptionalHint (233) are fixed. MemberCount at 255 is the
    /// key that carries how many members there are, and it takes an int.
    /// </summary>
    public static Text Members => new(_keys, 231, 0, null, null, null);
    public static Text You => new(_keys, 232, 0, null, null, null);
    public static Text MembersOptionalHint => new(_keys, 233, 0, null, null, null);
    /// <summary>
    /// StopWaiting (234), StoppedWaiting (236) and ServerMayStillComplete (237) are fixed.
    /// StoppedWaitingFor(t) at 235 carries the task in its first slot, like TaskFailed at 143.
    /// </summary>
    public static Text StopWaiting => new(_keys, 234, 0, null, null, null);
    public static Text StoppedWaitingFor(object task) => new(_keys, 235, 1, task, null, null);
    public static Text StoppedWaiting => new(_keys, 236, 0, null, null, null);
    public static Text ServerMayStillComplete => new(_keys, 237, 0, null, null, null);
    public static Text SearchPluginsPlaceholder => new(_keys, 238, 0, null, null, null);
    public static Text Required => new(_keys, 239, 0, null, null, null);
    /// <summary>
    /// ByAuthor(a) at 240 takes the author as its only value: count 1, slots a, null, null.
    /// </summary>
    public static Text ByAuthor(object author) => new(_keys, 240, 1, author, null, null);
    public static Text Entities => new(_keys, 241, 0, null, null, null);
    public static Text FieldTypes => new(_keys, 242, 0, null, null, null);
    public static Text Needs => new(_keys, 243, 0, null, null, null);
    public static Text AddedWithIt => new(_keys, 244, 0, null, null, null);
    public static Text Installed => new(_keys, 245, 0, null, null, null);
    /// <summary>
    /// VersionAvailable(v) at 246 forwards the version object in the first slot. Like ModelVersion
    /// and ServerRunsVersion, it applies no formatting here.
    /// </summary>
    public static Text VersionAvailable(object version) => new(_keys, 246, 1, version, null, null);
    public static Text BaseModelName => new(_keys, 247, 0, null, null, null);
    public static Text BuiltIn => new(_keys, 248, 0, null, null, null);
    public static Text BaseModelDescription => new(_keys, 249, 0, null, null, null);
    /// <summary>
    /// BackTo(p) at 250 carries the project in the first slot. Projects at 251, right after it, is
    /// fixed.
    /// </summary>
    public static Text BackTo(object project) => new(_keys, 250, 1, project, null, null);
    public static Text Projects => new(_keys, 251, 0, null, null, null);
    public static Text UploadProjectButton => new(_keys, 252, 0, null, null, null);
    public static Text NewProjectButton => new(_keys, 253, 0, null, null, null);
    public static Text NewProject => new(_keys, 254, 0, null, null, null);
    /// <summary>
    /// Counting pattern: the int goes to Text.OfCount with position 255 and a trailing null, with
    /// no separate argument-count literal. MemberCount(3) becomes Text.OfCount(_keys, 255, 3,
    /// null). Because the parameter is int, callers cannot pass null or a preformatted string,
    /// which the object-typed counts such as ErrorCount accept.
    /// </summary>
    public static Text MemberCount(int count) => Text.OfCount(_keys, 255, count, null);
    public static Text NeverOpened => new(_keys, 256, 0, null, null, null);
    /// <summary>
    /// TodayAt(t) at 257 and DaysAgo(d) at 259 take one argument each, while NeverOpened at 256 and
    /// Yesterday at 258 take none. DaysAgo(4) yields count 1 and slots 4, null, null, with no check
    /// that days is positive.
    /// </summary>
    public static Text TodayAt(object time) => new(_keys, 257, 1, time, null, null);
    public static Text Yesterday => new(_keys, 258, 0, null, null, null);
    public static Text DaysAgo(object days) => new(_keys, 259, 1, days, null, null);
    public static Text OpenNow => new(_keys, 260, 0, null, null, null);
    public static Text DownloadProject => new(_keys, 261, 0, null, null, null);
    /// <summary>
    /// DownloadingProject(p) at 262 and ProjectWasSaved(p) at 264 carry the project.
    /// ProjectDownloaded at 263, between them, carries nothing.
    /// </summary>
    public static Text DownloadingProject(object project) => new(_keys, 262, 1, project, null, null);
    public static Text ProjectDownloaded => new(_keys, 263, 0, null, null, null);
    public static Text ProjectWasSaved(object project) => new(_keys, 264, 1, project, null, null);
    public static Text UploadProject => new(_keys, 265, 0, null, null, null);
    public static Text ProjectUploaded => new(_keys, 266, 0, null, null, null);
    /// <summary>
    /// UploadedAsNewProject(f) at 267 takes the file, not a project, in its first slot.
    /// UploadFailed at 268 takes no error.
    /// </summary>
    public static Text UploadedAsNewProject(object file) => new(_keys, 267, 1, file, null, null);
    public static Text UploadFailed => new(_keys, 268, 0, null, null, null);
    public static Text CouldNotLoadProjects => new(_keys, 269, 0, null, null, null);
    public static Text LoadingProjects => new(_keys, 270, 0, null, null, null);
    public static Text CreateAProject => new(_keys, 271, 0, null, null, null);
    public static Text StartEmptyProject => new(_keys, 272, 0, null, null, null);
    public static Text JoinAProject => new(_keys, 273, 0, null, null, null);
    /// <summary>
    /// AskOwnerToInvite(e) at 274 forwards the email in the first slot. CopyEmail at 275 is fixed
    /// and does not carry the address.
    /// </summary>
    public static Text AskOwnerToInvite(object email) => new(_keys, 274, 1, email, null, null);
    public static Text CopyEmail => new(_keys, 275, 0, null, null, null);
    public static Text SignedIn => new(_keys, 276, 0, null, null, null);
    public static Text UpdatingTorridor => new(_keys, 277, 0, null, null, null);
    public static Text ServerRunsVersion(object version) => new(_keys, 278, 1, version, null, null);
    /// <summary>
    /// DownloadingUpdate(p) at 279 forwards the percent unchecked, so DownloadingUpdate(150) or a
    /// negative value passes through as given. ServerRunsVersion at 278 takes a version the same
    /// way.
    /// </summary>
    public static Text DownloadingUpdate(object percent) => new(_keys, 279, 1, percent, null, null);
    public static Text TryAgain => new(_keys, 280, 0, null, null, null);
    /// <summary>
    /// AddEntityEllipsis (281) and AddEntity (282) both take the entity in the first slot. They are
    /// separate positions, so each refers to its own list entry.
    /// </summary>
    public static Text AddEntityEllipsis(object entity) => new(_keys, 281, 1, entity, null, null);
    public static Text AddEntity(object entity) => new(_keys, 282, 1, entity, null, null);
    /// <summary>
    /// The tab and panel command names from DuplicateTab to FocusPanelDown run 283 to 294 without
    /// arguments. SplitVertically and SplitHorizontally (289, 290) are different keys from
    /// SplitRight, SplitDown, SplitLeft and SplitUp at 325 to 328.
    /// </summary>
    public static Text DuplicateTab => new(_keys, 283, 0, null, null, null);
    public static Text ReopenLastTab => new(_keys, 284, 0, null, null, null);
    public static Text NextTab => new(_keys, 285, 0, null, null, null);
    public static Text PreviousTab => new(_keys, 286, 0, null, null, null);
    public static Text Forward => new(_keys, 287, 0, null, null, null);
    public static Text OpenNewTab => new(_keys, 288, 0, null, null, null);
    public static Text SplitVertically => new(_keys, 289, 0, null, null, null);
    public static Text SplitHorizontally => new(_keys, 290, 0, null, null, null);
    public static Text FocusPanelLeft => new(_keys, 291, 0, null, null, null);
    public static Text FocusPanelRight => new(_keys, 292, 0, null, null, null);
    public static Text FocusPanelUp => new(_keys, 293, 0, null, null, null);
    public static Text FocusPanelDown => new(_keys, 294, 0, null, null, null);
    /// <summary>
    /// SearchObjects (295) and Search (296) are distinct entries. SearchByType (333), SearchActions
    /// (397) and FocusSearch (677) are further separate keys, each with its own position.
    /// </summary>
    public static Text SearchObjects => new(_keys, 295, 0, null, null, null);
    public static Text Search => new(_keys, 296, 0, null, null, null);
    public static Text OpenCommandPalette => new(_keys, 297, 0, null, null, null);
    /// <summary>
    /// ImportJsonDump (298) and ImportDump (498) are separate entries. Likewise, the long
    /// project-plugin commands at 299 to 301 differ from ExportToDisk, ApplyFromDisk and
    /// RefreshTooling at 663, 667 and 668.
    /// </summary>
    public static Text ImportJsonDump => new(_keys, 298, 0, null, null, null);
    public static Text ExportProjectPluginToDisk => new(_keys, 299, 0, null, null, null);
    public static Text RefreshProjectPluginTooling => new(_keys, 300, 0, null, null, null);
    public static Text ApplyProjectPluginFromDisk => new(_keys, 301, 0, null, null, null);
    public static Text NetworkMessages => new(_keys, 302, 0, null, null, null);
    public static Text IconGallery => new(_keys, 303, 0, null, null, null);
    public static Text ModelGraph => new(_keys, 304, 0, null, null, null);
    public static Text ProjectSettings => new(_keys, 305, 0, null, null, null);
    public static Text ChangeEmail => new(_keys, 306, 0, null, null, null);
    public static Text EmailNotChanged => new(_keys, 307, 0, null, null, null);
    /// <summary>
    /// CommandOnObjects(c, n) at 308 puts the command first and the count second. The count is
    /// object here, so CommandOnObjects(cmd, 5) yields count 2 and slots cmd, 5, null without going
    /// through Text.OfCount.
    /// </summary>
    public static Text CommandOnObjects(object command, object count) => new(_keys, 308, 2, command, count, null);
    public static Text Copy => new(_keys, 309, 0, null, null, null);
    public static Text NotImplemented => new(_keys, 310, 0, null, null, null);
    public static Text CopyId => new(_keys, 311, 0, null, null, null);
    /// <summary>
    /// NewEntityEllipsis(e) at 312 takes the same single entity argument as NewEntity at 36, and
    /// both fill only the first slot.
    /// </summary>
    public static Text NewEntityEllipsis(object entity) => new(_keys, 312, 1, entity, null, null);
    public static Text CreateObject => new(_keys, 313, 0, null, null, null);
    public static Text Delete => new(_keys, 314, 0, null, null, null);
    /// <summary>
    /// The model-export and test-data keys from ExportModel to GeneratingTestDataFailed (315 to
    /// 321) are fixed. The error behind a failed generation is therefore not part of these Text
    /// values.
    /// </summary>
    public static Text ExportModel => new(_keys, 315, 0, null, null, null);
    public static Text ModelExported => new(_keys, 316, 0, null, null, null);
    public static Text GenerateTestData => new(_keys, 317, 0, null, null, null);
    public static Text NoTestDataGenerators => new(_keys, 318, 0, null, null, null);
    public static Text NoPluginProvidesGenerator => new(_keys, 319, 0, null, null, null);
    public static Text TestDataGenerated => new(_keys, 320, 0, null, null, null);
    public static Text GeneratingTestDataFailed => new(_keys, 321, 0, null, null, null);
    public static Text Open => new(_keys, 322, 0, null, null, null);
    public static Text OpenIn => new(_keys, 323, 0, null, null, null);
    public static Text NewTabInBackground => new(_keys, 324, 0, null, null, null);
    public static Text SplitRight => new(_keys, 325, 0, null, null, null);
    public static Text SplitDown => new(_keys, 326, 0, null, null, null);
    public static Text SplitLeft => new(_keys, 327, 0, null, null, null);
    public static Text SplitUp => new(_keys, 328, 0, null, null, null);
    public static Text Paste => new(_keys, 329, 0, null, null, null);
    /// <summary>
    /// Rename (330), RenameUser (331) and NotRenamed (332) take no name argument, so neither the
    /// old nor the new name is part of these values.
    /// </summary>
    public static Text Rename => new(_keys, 330, 0, null, null, null);
    public static Text RenameUser => new(_keys, 331, 0, null, null, null);
    public static Text NotRenamed => new(_keys, 332, 0, null, null, null);
    public static Text SearchByType => new(_keys, 333, 0, null, null, null);
    /// <summary>
    /// NoCodeSent (334) and CodeSent (335) are fixed, while UserGotCodeEmail(e) at 336 carries the
    /// email. UserGetsCodeEmail at 534 and WeEmailedCode at 537 are separate positions despite the
    /// similar names.
    /// </summary>
    public static Text NoCodeSent => new(_keys, 334, 0, null, null, null);
    public static Text CodeSent => new(_keys, 335, 0, null, null, null);
    public static Text UserGotCodeEmail(object email) => new(_keys, 336, 1, email, null, null);
    public static Text UploadFile => new(_keys, 337, 0, null, null, null);
    public static Text ReplaceFile => new(_keys, 338, 0, null, null, null);
    public static Text CopyImage => new(_keys, 339, 0, null, null, null);
    public static Text UploadAnImage => new(_keys, 340, 0, null, null, null);
    public static Text Close => new(_keys, 341, 0, null, null, null);
    public static Text CommandPalette => new(_keys, 342, 0, null, null, null);
    public static Text InvalidUri => new(_keys, 343, 0, null, null, null);
    public static Text SearchEverythingPlaceholder => new(_keys, 344, 0, null, null, null);
    /// <summary>
    /// ChangesNotSaved (345), ServerRejectedChanges (346) and ClickErrorToGoToIt (347) carry no
    /// error count or detail. ErrorCount at 122 is the key that takes a count.
    /// </summary>
    public static Text ChangesNotSaved => new(_keys, 345, 0, null, null, null);
    public static Text ServerRejectedChanges => new(_keys, 346, 0, null, null, null);
    public static Text ClickErrorToGoToIt => new(_keys, 347, 0, null, null, null);
    public static Text DiscardChanges => new(_keys, 348, 0, null, null, null);
    public static Text UnnamedObject => new(_keys, 349, 0, null, null, null);
    public static Text DiscardUnsavedChangesQuestion => new(_keys, 350, 0, null, null, null);
    public static Text DiscardOneObjectWarning => new(_keys, 351, 0, null, null, null);
    /// <summary>
    /// DiscardObjectsWarning(n) at 352 takes the object count as object through the plain
    /// constructor. DiscardOneObjectWarning at 351 covers the single case with no argument.
    /// </summary>
    public static Text DiscardObjectsWarning(object count) => new(_keys, 352, 1, count, null, null);
    public static Text AddAccount => new(_keys, 353, 0, null, null, null);
    public static Text Settings => new(_keys, 354, 0, null, null, null);
    /// <summary>
    /// PanelCouldNotBeOpened (355), TabCouldNotBeOpened (376) and PanelFailed (499) are three
    /// distinct entries, none with an argument.
    /// </summary>
    public static Text PanelCouldNotBeOpened => new(_keys, 355, 0, null, null, null);
    public static Text CloseTab => new(_keys, 356, 0, null, null, null);
    public static Text CloseOtherTabs => new(_keys, 357, 0, null, null, null);
    public static Text CloseTabsToTheRight => new(_keys, 358, 0, null, null, null);
    public static Text NoTabsToClose => new(_keys, 359, 0, null, null, null);
    public static Text CopyLink => new(_keys, 360, 0, null, null, null);
    public static Text LinkNotOpened => new(_keys, 361, 0, null, null, null);
    /// <summary>
    /// LinkNotForThisServer(l, s) at 362 takes the link first and the server second.
    /// LinkNotForThisServer(a, b) yields count 2 and slots a, b, null, so passing them the other
    /// way round swaps the slots with no error.
    /// </summary>
    public static Text LinkNotForThisServer(object link, object server) => new(_keys, 362, 2, link, server, null);
    /// <summary>
    /// The desktop-app and browser keys from OpenInDesktopApp to OpenLinksInDesktopAppHint (363 to
    /// 375) are all fixed. OpenLinksInDesktopApp at 374 and OpenLinksInDesktopAppQuestion at 369
    /// are separate entries.
    /// </summary>
    public static Text OpenInDesktopApp => new(_keys, 363, 0, null, null, null);
    public static Text OpenInBrowser => new(_keys, 364, 0, null, null, null);
    public static Text DesktopApp => new(_keys, 365, 0, null, null, null);
    public static Text Browser => new(_keys, 366, 0, null, null, null);
    public static Text OpeningInDesktopApp => new(_keys, 367, 0, null, null, null);
    public static Text DesktopAppNotInstalledHint => new(_keys, 368, 0, null, null, null);
    public static Text OpenLinksInDesktopAppQuestion => new(_keys, 369, 0, null, null, null);
    public static Text StayInBrowser => new(_keys, 370, 0, null, null, null);
    public static Text OpenedInDesktopApp => new(_keys, 371, 0, null, null, null);
    public static Text OpenedInDesktopAppHint => new(_keys, 372, 0, null, null, null);
    public static Text ContinueInBrowser => new(_keys, 373, 0, null, null, null);
    public static Text OpenLinksInDesktopApp => new(_keys, 374, 0, null, null, null);
    public static Text OpenLinksInDesktopAppHint => new(_keys, 375, 0, null, null, null);
    public static Text TabCouldNotBeOpened => new(_keys, 376, 0, null, null, null);
    /// <summary>
    /// FailedToRestore(f) at 377 and FailedToWriteFile(f) at 378 each take one file value in the
    /// first slot, forwarded without conversion.
    /// </summary>
    public static Text FailedToRestore(object file) => new(_keys, 377, 1, file, null, null);
    public static Text FailedToWriteFile(object file) => new(_keys, 378, 1, file, null, null);
    public static Text AddByEmailPlaceholder => new(_keys, 379, 0, null, null, null);
    public static Text Add => new(_keys, 380, 0, null, null, null);
    /// <summary>
    /// ChangePassword through PasswordChanged (381 to 384) are fixed. None carries a password
    /// value, and the sign-in password keys near 211 are separate entries.
    /// </summary>
    public static Text ChangePassword => new(_keys, 381, 0, null, null, null);
    public static Text CurrentPassword => new(_keys, 382, 0, null, null, null);
    public static Text RepeatNewPassword => new(_keys, 383, 0, null, null, null);
    public static Text PasswordChanged => new(_keys, 384, 0, null, null, null);
    public static Text AccountsOnThisDevice => new(_keys, 385, 0, null, null, null);
    /// <summary>
    /// KeyCtrl to KeyDown occupy 386 to 394. Each is its own entry and none takes an argument, so
    /// none of them describes a whole shortcut.
    /// </summary>
    public static Text KeyCtrl => new(_keys, 386, 0, null, null, null);
    public static Text KeyAlt => new(_keys, 387, 0, null, null, null);
    public static Text KeyShift => new(_keys, 388, 0, null, null, null);
    public static Text KeyEsc => new(_keys, 389, 0, null, null, null);
    public static Text KeyBackspace => new(_keys, 390, 0, null, null, null);
    public static Text KeyLeft => new(_keys, 391, 0, null, null, null);
    public static Text KeyRight => new(_keys, 392, 0, null, null, null);
    public static Text KeyUp => new(_keys, 393, 0, null, null, null);
    public static Text KeyDown => new(_keys, 394, 0, null, null, null);
    public static Text OnlyChangedShortcuts => new(_keys, 395, 0, null, null, null);
    public static Text OnlyConflictingShortcuts => new(_keys, 396, 0, null, null, null);
    public static Text SearchActions => new(_keys, 397, 0, null, null, null);
    public static Text PressShortcut => new(_keys, 398, 0, null, null, null);
    public static Text NoShortcutsMatch => new(_keys, 399, 0, null, null, null);
    public static Text PressNewKeysHint => new(_keys, 400, 0, null, null, null);
    /// <summary>
    /// AlsoAction(a) at 401 and WasShortcut(s) at 402 each carry one value in the first slot. The
    /// action or shortcut object is forwarded without conversion.
    /// </summary>
    public static Text AlsoAction(object action) => new(_keys, 401, 1, action, null, null);
    public static Text WasShortcut(object shortcut) => new(_keys, 402, 1, shortcut, null, null);
    public static Text ClickToChange => new(_keys, 403, 0, null, null, null);
    /// <summary>
    /// NotAssigned (404) and NotAssignedLower (406) are distinct positions, with Reset at 405
    /// between them. Changing one entry does not affect the other.
    /// </summary>
    public static Text NotAssigned => new(_keys, 404, 0, null, null, null);
    public static Text Reset => new(_keys, 405, 0, null, null, null);
    public static Text NotAssignedLower => new(_keys, 406, 0, null, null, null);
    /// <summary>
    /// The settings section names from General to Debug run 407 to 413 as fixed keys, in the list's
    /// order.
    /// </summary>
    public static Text General => new(_keys, 407, 0, null, null, null);
    public static Text Account => new(_keys, 408, 0, null, null, null);
    public static Text Appearance => new(_keys, 409, 0, null, null, null);
    public static Text Shortcuts => new(_keys, 410, 0, null, null, null);
    public static Text NetworkConditions => new(_keys, 411, 0, null, null, null);
    public static Text About => new(_keys, 412, 0, null, null, null);
    public static Text Debug => new(_keys, 413, 0, null, null, null);
    public static Text TorridorPreAlpha => new(_keys, 414, 0, null, null, null);
    public static Text FollowSystem => new(_keys, 415, 0, null, null, null);
    public static Text Language => new(_keys, 416, 0, null, null, null);
    public static Text LanguageHint => new(_keys, 417, 0, null, null, null);
    public static Text OpenLastProjectOnStart => new(_keys, 418, 0, null, null, null);
    public static Text OpenLastProjectOnStartHint => new(_keys, 419, 0, null, null, null);
    public static Text Theme => new(_keys, 420, 0, null, null, null);
    public static Text KeptOnThisDevice => new(_keys, 421, 0, null, null, null);
    public static Text ThemeHint => new(_keys, 422, 0, null, null, null);
    public static Text UiScale => new(_keys, 423, 0, null, null, null);
    public static Text Animations => new(_keys, 424, 0, null, null, null);
    /// <summary>
    /// AnimationsOff, AnimationsFast, AnimationsNormal and AnimationsSlow (425 to 428) are four
    /// fixed keys. Their literals come from the list order alone, not from any speed value.
    /// </summary>
    public static Text AnimationsOff => new(_keys, 425, 0, null, null, null);
    public static Text AnimationsFast => new(_keys, 426, 0, null, null, null);
    public static Text AnimationsNormal => new(_keys, 427, 0, null, null, null);
    public static Text AnimationsSlow => new(_keys, 428, 0, null, null, null);
    public static Text NetworkConditionsHint => new(_keys, 429, 0, null, null, null);
    public static Text NoAddedLatency => new(_keys, 430, 0, null, null, null);
    /// <summary>
    /// RoundTrip(l) at 431 forwards the latency in the first slot, while NoAddedLatency at 430 and
    /// NoBandwidthLimit at 432 take none. RoundTrip(200) yields count 1 and slots 200, null, null.
    /// </summary>
    public static Text RoundTrip(object latency) => new(_keys, 431, 1, latency, null, null);
    public static Text NoBandwidthLimit => new(_keys, 432, 0, null, null, null);
    public static Text GoOnline => new(_keys, 433, 0, null, null, null);
    public static Text GoOffline => new(_keys, 434, 0, null, null, null);
    /// <summary>Heading above the access rules for an object.</summary>
    public static Text ObjectRuleOn(object entity) => new(_keys, 435, 1, entity, null, null);
    /// <summary>
    /// CreateRuleOn, FieldRuleOn and ActionRuleOn (436 to 438) follow ObjectRuleOn at 435, each
    /// with one entity in the first slot and count 1.
    /// </summary>
    public static Text CreateRuleOn(object entity) => new(_keys, 436, 1, entity, null, null);
    public static Text FieldRuleOn(object entity) => new(_keys, 437, 1, entity, null, null);
    public static Text ActionRuleOn(object entity) => new(_keys, 438, 1, entity, null, null);
    /// <summary>
    /// CommandNotGranted(c) at 439 has the same one-command shape as CommandNotRun at 4, but the
    /// two are separate entries.
    /// </summary>
    public static Text CommandNotGranted(object command) => new(_keys, 439, 1, command, null, null);
    public static Text CommandsWithoutObject => new(_keys, 440, 0, null, null, null);
    public static Text DeleteRule => new(_keys, 441, 0, null, null, null);
    public static Text Access => new(_keys, 442, 0, null, null, null);
    /// <summary>
    /// RolesAndRules(r, u) at 443 takes two values, roles then rules, both as object.
    /// RolesAndRules(2, 7) yields count 2 and slots 2, 7, null.
    /// </summary>
    public static Text RolesAndRules(object roles, object rules) => new(_keys, 443, 2, roles, rules, null);
    public static Text NewRule => new(_keys, 444, 0, null, null, null);
    public static Text TypesAndRules => new(_keys, 445, 0, null, null, null);
    public static Text AddRoleButton => new(_keys, 446, 0, null, null, null);
    /// <summary>
    /// AddRuleTo(e) at 447 and FromSource(s) at 448 each fill only the first slot. EveryType at 449
    /// follows with no argument.
    /// </summary>
    public static Text AddRuleTo(object entity) => new(_keys, 447, 1, entity, null, null);
    public static Text FromSource(object source) => new(_keys, 448, 1, source, null, null);
    public static Text EveryType => new(_keys, 449, 0, null, null, null);
    public static Text Read => new(_keys, 450, 0, null, null, null);
    public static Text Full => new(_keys, 451, 0, null, null, null);
    public static Text AddRole => new(_keys, 452, 0, null, null, null);
    public static Text NewRole => new(_keys, 453, 0, null, null, null);
    public static Text CreateRule => new(_keys, 454, 0, null, null, null);
    /// <summary>
    /// EditingLayoutForEveryone (455) is fixed, whereas EditingFormForEveryNew at 490 and
    /// EditingLayoutForEvery at 643 take an entity. All three are separate list entries.
    /// </summary>
    public static Text EditingLayoutForEveryone => new(_keys, 455, 0, null, null, null);
    public static Text Done => new(_keys, 456, 0, null, null, null);
    public static Text EditLayout => new(_keys, 457, 0, null, null, null);
    public static Text NoAccessToDashboard => new(_keys, 458, 0, null, null, null);
    public static Text DashboardDeleted => new(_keys, 459, 0, null, null, null);
    /// <summary>
    /// NewIssue, NewEpic, CreateIssue and CreateEpic (460 to 463) carry their type in the key
    /// itself and take no argument. NewEntity and AddEntity, by contrast, take the entity.
    /// </summary>
    public static Text NewIssue => new(_keys, 460, 0, null, null, null);
    public static Text NewEpic => new(_keys, 461, 0, null, null, null);
    public static Text CreateIssue => new(_keys, 462, 0, null, null, null);
    public static Text CreateEpic => new(_keys, 463, 0, null, null, null);
    public static Text ThisProduct => new(_keys, 464, 0, null, null, null);
    public static Text ItsSupplier => new(_keys, 465, 0, null, null, null);
    /// <summary>
    /// The controls-demo keys from Table to LongerText run 466 to 478 as fixed entries. TestNumber
    /// at 480 is the only one in that stretch that takes an argument.
    /// </summary>
    public static Text Table => new(_keys, 466, 0, null, null, null);
    public static Text SegmentedControl => new(_keys, 467, 0, null, null, null);
    public static Text Width => new(_keys, 468, 0, null, null, null);
    public static Text Stepper => new(_keys, 469, 0, null, null, null);
    public static Text Height => new(_keys, 470, 0, null, null, null);
    public static Text ShowsFieldsOf => new(_keys, 471, 0, null, null, null);
    public static Text Buttons => new(_keys, 472, 0, null, null, null);
    public static Text NewItem => new(_keys, 473, 0, null, null, null);
    public static Text ControlsDemo => new(_keys, 474, 0, null, null, null);
    public static Text FailThisPanel => new(_keys, 475, 0, null, null, null);
    public static Text OpenIconViewer => new(_keys, 476, 0, null, null, null);
    public static Text Button => new(_keys, 477, 0, null, null, null);
    public static Text LongerText => new(_keys, 478, 0, null, null, null);
    public static Text CreateNotification => new(_keys, 479, 0, null, null, null);
    /// <summary>
    /// TestNumber(n) at 480 forwards n in the first slot, so TestNumber(7) yields count 1 and slots
    /// 7, null, null.
    /// </summary>
    public static Text TestNumber(object number) => new(_keys, 480, 1, number, null, null);
    public static Text SomeDescription => new(_keys, 481, 0, null, null, null);
    public static Text ClearNotifications => new(_keys, 482, 0, null, null, null);
    public static Text ShowSimpleAlert => new(_keys, 483, 0, null, null, null);
    public static Text SomeInformation => new(_keys, 484, 0, null, null, null);
    public static Text SomeImportantInformation => new(_keys, 485, 0, null, null, null);
    public static Text ShowAlert => new(_keys, 486, 0, null, null, null);
    public static Text Title => new(_keys, 487, 0, null, null, null);
    public static Text BodyText => new(_keys, 488, 0, null, null, null);
    public static Text Form => new(_keys, 489, 0, null, null, null);
    /// <summary>
    /// EditingFormForEveryNew(e) at 490 puts the entity first. It differs from
    /// EditingLayoutForEvery at 643, which takes the same argument at another position.
    /// </summary>
    public static Text EditingFormForEveryNew(object entity) => new(_keys, 490, 1, entity, null, null);
    /// <summary>"1 object" / "5 objects" — the number of objects behind the panel's title.</summary>
    public static Text ObjectCount(int count) => Text.OfCount(_keys, 491, count, null);
    /// <summary>
    /// OpenEntity(e) at 492 follows ObjectCount at 491 and uses the plain one-argument constructor,
    /// not Text.OfCount.
    /// </summary>
    public static Text OpenEntity(object entity) => new(_keys, 492, 1, entity, null, null);
    public static Text ObjectNoLongerExists => new(_keys, 493, 0, null, null, null);
    public static Text NoAccessToThisObject => new(_keys, 494, 0, null, null, null);
    public static Text LoadMoreObjects => new(_keys, 495, 0, null, null, null);
    public static Text Icons => new(_keys, 496, 0, null, null, null);
    public static Text Preview => new(_keys, 497, 0, null, null, null);
    public static Text ImportDump => new(_keys, 498, 0, null, null, null);
    public static Text PanelFailed => new(_keys, 499, 0, null, null, null);
    public static Text Details => new(_keys, 500, 0, null, null, null);
    public static Text Reload => new(_keys, 501, 0, null, null, null);
    public static Text Pause => new(_keys, 502, 0, null, null, null);
    public static Text Record => new(_keys, 503, 0, null, null, null);
    /// <summary>
    /// MessageCount(n) at 504 takes the count as object and uses the constructor with count 1.
    /// ObjectCount at 491, by contrast, takes an int through Text.OfCount, so the two count keys
    /// accept different argument types.
    /// </summary>
    public static Text MessageCount(object count) => new(_keys, 504, 1, count, null, null);
    public static Text Direction => new(_keys, 505, 0, null, null, null);
    public static Text Message => new(_keys, 506, 0, null, null, null);
    public static Text Size => new(_keys, 507, 0, null, null, null);
    public static Text Duration => new(_keys, 508, 0, null, null, null);
    public static Text Outgoing => new(_keys, 509, 0, null, null, null);
    public static Text Incoming => new(_keys, 510, 0, null, null, null);
    public static Text Pending => new(_keys, 511, 0, null, null, null);
    /// <summary>
    /// The detail keys from ConnectionDetail to DurationDetail (512 to 518) each take one value in
    /// the first slot. RequestDetail and ResponseDetail take a size, so RequestDetail(1024) yields
    /// count 1 and slots 1024, null, null.
    /// </summary>
    public static Text ConnectionDetail(object connection) => new(_keys, 512, 1, connection, null, null);
    public static Text KindDetail(object kind) => new(_keys, 513, 1, kind, null, null);
    public static Text TimeDetail(object time) => new(_keys, 514, 1, time, null, null);
    public static Text RequestIdDetail(object id) => new(_keys, 515, 1, id, null, null);
    public static Text RequestDetail(object size) => new(_keys, 516, 1, size, null, null);
    public static Text ResponseDetail(object size) => new(_keys, 517, 1, size, null, null);
    public static Text DurationDetail(object duration) => new(_keys, 518, 1, duration, null, null);
    /// <summary>
    /// ErrorLine(e) at 519 and ErrorDetail at 79 both take one error value but are separate
    /// entries.
    /// </summary>
    public static Text ErrorLine(object error) => new(_keys, 519, 1, error, null, null);
    public static Text NotificationMethod(object method) => new(_keys, 520, 1, method, null, null);
    /// <summary>
    /// NewTabsAreEmpty through NewTabTitle (521 to 524) are fixed. NewTabTitle is a different entry
    /// from NewTab at 650.
    /// </summary>
    public static Text NewTabsAreEmpty => new(_keys, 521, 0, null, null, null);
    public static Text NewTabPageHint => new(_keys, 522, 0, null, null, null);
    public static Text ChooseNewTabPage => new(_keys, 523, 0, null, null, null);
    public static Text NewTabTitle => new(_keys, 524, 0, null, null, null);
    /// <summary>
    /// ObjNotFound (525), ObjectNotFoundId (526) and ObjectNotFound (528) are three distinct
    /// entries. Only ObjectNotFoundId takes a value: the id, in the first slot.
    /// </summary>
    public static Text ObjNotFound => new(_keys, 525, 0, null, null, null);
    public static Text ObjectNotFoundId(object id) => new(_keys, 526, 1, id, null, null);
    public static Text NoAccessToObjectHelp => new(_keys, 527, 0, null, null, null);
    public static Text ObjectNotFound => new(_keys, 528, 0, null, null, null);
    /// <summary>"1 result" / "5 results" — the number of things a search found, after its scope.</summary>
    public static Text ResultCount(int count) => Text.OfCount(_keys, 529, count, null);
    /// <summary>Opens what a search result points at, in the editor rather than the panel it came from.</summary>
    public static Text ShowInBig => new(_keys, 530, 0, null, null, null);
    public static Text All => new(_keys, 531, 0, null, null, null);
    public static Text SearchAllFieldsPlaceholder => new(_keys, 532, 0, null, null, null);
    public static Text User => new(_keys, 533, 0, null, null, null);
    public static Text UserGetsCodeEmail => new(_keys, 534, 0, null, null, null);
    /// <summary>
    /// UserWasCreated(u) at 535 and CodeEmailNotSent(e) at 536 each fill one slot.
    /// UserGetsCodeEmail at 534, just before them, takes nothing.
    /// </summary>
    public static Text UserWasCreated(object user) => new(_keys, 535, 1, user, null, null);
    public static Text CodeEmailNotSent(object error) => new(_keys, 536, 1, error, null, null);
    public static Text WeEmailedCode(object email) => new(_keys, 537, 1, email, null, null);
    /// <summary>Asks what a model-graph node represents before it points anywhere.</summary>
    public static Text Kind => new(_keys, 538, 0, null, null, null);
    /// <summary>
    /// The model-graph editing keys from NewEntityNode to ReferenceStartsFromSelected (539 to 543)
    /// are fixed. Reference at 541 is a separate entry from ReferenceLower at 559.
    /// </summary>
    public static Text NewEntityNode => new(_keys, 539, 0, null, null, null);
    public static Text PickTarget => new(_keys, 540, 0, null, null, null);
    public static Text Reference => new(_keys, 541, 0, null, null, null);
    public static Text SelectEntityFirst => new(_keys, 542, 0, null, null, null);
    public static Text ReferenceStartsFromSelected => new(_keys, 543, 0, null, null, null);
    public static Text FitToView => new(_keys, 544, 0, null, null, null);
    public static Text AutoLayout => new(_keys, 545, 0, null, null, null);
    public static Text Inherited => new(_keys, 546, 0, null, null, null);
    public static Text References => new(_keys, 547, 0, null, null, null);
    public static Text Inheritance => new(_keys, 548, 0, null, null, null);
    public static Text RootEntity => new(_keys, 549, 0, null, null, null);
    /// <summary>Undoes the last model-graph edit, from the buffer in front of Save model changes.</summary>
    public static Text Undo => new(_keys, 550, 0, null, null, null);
    /// <summary>
    /// DiscardModelChanges (551) and SaveModelChanges (552) follow Undo at 550 and take no
    /// argument.
    /// </summary>
    public static Text DiscardModelChanges => new(_keys, 551, 0, null, null, null);
    public static Text SaveModelChanges => new(_keys, 552, 0, null, null, null);
    public static Text ZoomOut => new(_keys, 553, 0, null, null, null);
    public static Text ZoomIn => new(_keys, 554, 0, null, null, null);
    public static Text Abstract => new(_keys, 555, 0, null, null, null);
    public static Text FieldsHeading => new(_keys, 556, 0, null, null, null);
    public static Text ReferencesHeading => new(_keys, 557, 0, null, null, null);
    /// <summary>Says how big the model whose graph this is, in the graph's corner.</summary>
    public static Text ModelGraphSummary(object entities, object fields, object references) => new(_keys, 558, 3, entities, fields, references);
    /// <summary>
    /// ReferenceLower (559) and MandatoryLower (561) are separate entries from Reference at 541 and
    /// Mandatory at 595, so each casing has its own position.
    /// </summary>
    public static Text ReferenceLower => new(_keys, 559, 0, null, null, null);
    public static Text Inherits => new(_keys, 560, 0, null, null, null);
    public static Text MandatoryLower => new(_keys, 561, 0, null, null, null);
    public static Text SelectEntityFieldOrReference => new(_keys, 562, 0, null, null, null);
    /// <summary>
    /// EntityHeader(e) at 563 takes one value, while FieldHeader and ReferenceHeader at 564 and 565
    /// take the entity first and the field or reference second. FieldHeader(e, f) yields count 2
    /// and slots e, f, null.
    /// </summary>
    public static Text EntityHeader(object entity) => new(_keys, 563, 1, entity, null, null);
    public static Text FieldHeader(object entity, object field) => new(_keys, 564, 2, entity, field, null);
    public static Text ReferenceHeader(object entity, object reference) => new(_keys, 565, 2, entity, reference, null);
    public static Text Key => new(_keys, 566, 0, null, null, null);
    public static Text Parent => new(_keys, 567, 0, null, null, null);
    public static Text IsAbstract => new(_keys, 568, 0, null, null, null);
    public static Text IsInput => new(_keys, 569, 0, null, null, null);
    public static Text ServerOwned => new(_keys, 570, 0, null, null, null);
    /// <summary>
    /// SubtypesAndDepth(s, d) at 571 takes subtypes first and depth second, both as object.
    /// SubtypesAndDepth(3, 2) yields count 2 and slots 3, 2, null.
    /// </summary>
    public static Text SubtypesAndDepth(object subtypes, object depth) => new(_keys, 571, 2, subtypes, depth, null);
    public static Text NamingAndIdentity => new(_keys, 572, 0, null, null, null);
    public static Text DisplayNameField => new(_keys, 573, 0, null, null, null);
    public static Text IdentityField => new(_keys, 574, 0, null, null, null);
    public static Text Icon => new(_keys, 575, 0, null, null, null);
    public static Text StatusField => new(_keys, 576, 0, null, null, null);
    /// <summary>
    /// EntityFieldSummary at 577 and ModelGraphSummary at 558 are the only accessors here that fill
    /// all three slots and pass count 3. EntityFieldSummary(5, 2, 3) yields slots 5, 2, 3: fields
    /// first, inherited second, references third.
    /// </summary>
    public static Text EntityFieldSummary(object fields, object inherited, object references) => new(_keys, 577, 3, fields, inherited, references);
    public static Text AddField => new(_keys, 578, 0, null, null, null);
    /// <summary>
    /// EditCardFor (579), CardFor (580) and CardUsedBy (581) each take one type value, while
    /// CardNotEditable at 582 takes none.
    /// </summary>
    public static Text EditCardFor(object type) => new(_keys, 579, 1, type, null, null);
    public static Text CardFor(object type) => new(_keys, 580, 1, type, null, null);
    public static Text CardUsedBy(object type) => new(_keys, 581, 1, type, null, null);
    public static Text CardNotEditable => new(_keys, 582, 0, null, null, null);
    public static Text Cover => new(_keys, 583, 0, null, null, null);
    public static Text CoverFile => new(_keys, 584, 0, null, null, null);
    public static Text CardFields => new(_keys, 585, 0, null, null, null);
    public static Text Badges => new(_keys, 586, 0, null, null, null);
    public static Text AddBadge => new(_keys, 587, 0, null, null, null);
    public static Text DisplayName => new(_keys, 588, 0, null, null, null);
    public static Text ResetToGenerated => new(_keys, 589, 0, null, null, null);
    /// <summary>
    /// EntityFromPluginReadOnly(m) at 590 and FromPlugin(m) at 600 take the model alone, whereas
    /// EntityFromPlugin at 92 takes the entity and the model. All three are separate entries.
    /// </summary>
    public static Text EntityFromPluginReadOnly(object model) => new(_keys, 590, 1, model, null, null);
    public static Text DeleteEntity => new(_keys, 591, 0, null, null, null);
    public static Text CannotDeleteEntity => new(_keys, 592, 0, null, null, null);
    /// <summary>
    /// NamesIn(l) at 593 and NameInLanguage(l) at 687 both take a language value in the first slot,
    /// at different positions.
    /// </summary>
    public static Text NamesIn(object language) => new(_keys, 593, 1, language, null, null);
    /// <summary>The label over the checkboxes of a field's model constraints.</summary>
    public static Text Constraints => new(_keys, 594, 0, null, null, null);
    public static Text Mandatory => new(_keys, 595, 0, null, null, null);
    public static Text Indexed => new(_keys, 596, 0, null, null, null);
    public static Text ReadOnly => new(_keys, 597, 0, null, null, null);
    public static Text Control => new(_keys, 598, 0, null, null, null);
    /// <summary>
    /// DeclaredOn(e) at 599 takes the declaring entity as its one value, forwarded unchanged.
    /// </summary>
    public static Text DeclaredOn(object entity) => new(_keys, 599, 1, entity, null, null);
    public static Text FromPlugin(object model) => new(_keys, 600, 1, model, null, null);
    public static Text DeleteField => new(_keys, 601, 0, null, null, null);
    /// <summary>
    /// ExactlyOne, OneOrNone and Many (602 to 604) are fixed keys. EntityEnd at 613 instead takes a
    /// cardinality value as its second argument.
    /// </summary>
    public static Text ExactlyOne => new(_keys, 602, 0, null, null, null);
    public static Text OneOrNone => new(_keys, 603, 0, null, null, null);
    public static Text Many => new(_keys, 604, 0, null, null, null);
    public static Text Cardinality => new(_keys, 605, 0, null, null, null);
    public static Text OtherSide => new(_keys, 606, 0, null, null, null);
    public static Text Lazy => new(_keys, 607, 0, null, null, null);
    public static Text PartOfObject => new(_keys, 608, 0, null, null, null);
    public static Text PartOfObjectHint => new(_keys, 609, 0, null, null, null);
    public static Text LastPartOfObjectEnd => new(_keys, 610, 0, null, null, null);
    /// <summary>
    /// ReferencePartOfBoth(s, t) at 611 puts source first and target second, while
    /// ReferencePartOfOnly(n) at 612 takes one name. ReferencePartOfBoth(a, b) yields count 2 and
    /// slots a, b, null.
    /// </summary>
    public static Text ReferencePartOfBoth(object source, object target) => new(_keys, 611, 2, source, target, null);
    public static Text ReferencePartOfOnly(object name) => new(_keys, 612, 1, name, null, null);
    /// <summary>
    /// EntityEnd(n, c) at 613 takes the name, then the cardinality. Both parameters are object, so
    /// passing a Text such as the one Many builds as the second argument needs no conversion.
    /// </summary>
    public static Text EntityEnd(object name, object cardinality) => new(_keys, 613, 2, name, cardinality, null);
    public static Text InputNeverPartOfObject => new(_keys, 614, 0, null, null, null);
    public static Text SeparatelyControlled => new(_keys, 615, 0, null, null, null);
    public static Text SeparatelyControlledHint => new(_keys, 616, 0, null, null, null);
    public static Text FieldHidden => new(_keys, 617, 0, null, null, null);
    public static Text FieldHiddenHint => new(_keys, 618, 0, null, null, null);
    public static Text FieldReadOnlyForYou => new(_keys, 619, 0, null, null, null);
    public static Text FieldsOnReference => new(_keys, 620, 0, null, null, null);
    public static Text FieldsOnReferenceHint => new(_keys, 621, 0, null, null, null);
    public static Text DeleteReference => new(_keys, 622, 0, null, null, null);
    /// <summary>
    /// EntityField(e) at 623 puts the entity in the first slot. AddWidget at 624 follows with no
    /// argument.
    /// </summary>
    public static Text EntityField(object entity) => new(_keys, 623, 1, entity, null, null);
    public static Text AddWidget => new(_keys, 624, 0, null, null, null);
    public static Text ChooseWidget => new(_keys, 625, 0, null, null, null);
    public static Text UnknownWidget => new(_keys, 626, 0, null, null, null);
    public static Text ReferencesTo => new(_keys, 627, 0, null, null, null);
    public static Text ReferenceTo => new(_keys, 628, 0, null, null, null);
    /// <summary>"Widget:" — the picker of the kind of panel a stretch of the layout holds.</summary>
    public static Text Widget => new(_keys, 629, 0, null, null, null);
    public static Text RemoveFromLayout => new(_keys, 630, 0, null, null, null);
    public static Text GrowWithContent => new(_keys, 631, 0, null, null, null);
    /// <summary>
    /// ControlNotFound(c) at 632, WidgetNeedsObject(w) at 633 and FieldNotFound(f) at 635 take one
    /// value each. WidgetCannotDrawField(w, f) at 634 takes two: widget first, field second.
    /// </summary>
    public static Text ControlNotFound(object control) => new(_keys, 632, 1, control, null, null);
    public static Text WidgetNeedsObject(object widget) => new(_keys, 633, 1, widget, null, null);
    public static Text WidgetCannotDrawField(object widget, object field) => new(_keys, 634, 2, widget, field, null);
    public static Text FieldNotFound(object field) => new(_keys, 635, 1, field, null, null);
    public static Text Edited => new(_keys, 636, 0, null, null, null);
    public static Text Saved => new(_keys, 637, 0, null, null, null);
    public static Text AutoGenerated => new(_keys, 638, 0, null, null, null);
    public static Text UseAutoGenerated => new(_keys, 639, 0, null, null, null);
    public static Text EmptyRow => new(_keys, 640, 0, null, null, null);
    public static Text RemoveRow => new(_keys, 641, 0, null, null, null);
    public static Text InsertRow => new(_keys, 642, 0, null, null, null);
    public static Text EditingLayoutForEvery(object entity) => new(_keys, 643, 1, entity, null, null);
    /// <summary>The menu item that copies a field's id, scope included.</summary>
    public static Text CopyField(object field) => new(_keys, 644, 1, field, null, null);
    /// <summary>
    /// UpdatedBy(d, u) at 645 takes the date first and the user second, both as object. A date
    /// value is boxed and passed as is, with no formatting in this class.
    /// </summary>
    public static Text UpdatedBy(object date, object user) => new(_keys, 645, 2, date, user, null);
    public static Text AddTabsInBlockOptions => new(_keys, 646, 0, null, null, null);
    public static Text NoTabs => new(_keys, 647, 0, null, null, null);
    /// <summary>"−" — removing one of a layout block's tabs, where its name has no room for a word.</summary>
    public static Text RemoveTab => new(_keys, 648, 0, null, null, null);
    /// <summary>"+" — adding one more tab to a layout block.</summary>
    public static Text AddTab => new(_keys, 649, 0, null, null, null);
    /// <summary>"New" — what a layout block's tabs are called before they are named.</summary>
    public static Text NewTab => new(_keys, 650, 0, null, null, null);
    /// <summary>The menu item that turns the layout in front into a file a developer can carry to code.</summary>
    public static Text SaveAsJson => new(_keys, 651, 0, null, null, null);
    /// <summary>The menu item that hands the layout to a developer as a file, instead of saving it.</summary>
    public static Text DownloadLayout => new(_keys, 652, 0, null, null, null);
    /// <summary>
    /// The plugin-installation keys from PluginsReachEveryoneOnRebuild to MembersPageHint (653 to
    /// 658) are all fixed and carry no plugin or member value.
    /// </summary>
    public static Text PluginsReachEveryoneOnRebuild => new(_keys, 653, 0, null, null, null);
    public static Text Install => new(_keys, 654, 0, null, null, null);
    public static Text InstallPlugins => new(_keys, 655, 0, null, null, null);
    public static Text PluginsNotInstalled => new(_keys, 656, 0, null, null, null);
    public static Text RemoveFromProject => new(_keys, 657, 0, null, null, null);
    public static Text MembersPageHint => new(_keys, 658, 0, null, null, null);
    /// <summary>
    /// The project-plugin keys from ProjectPlugin to ApplyFromDiskHint (659 to 669) are fixed.
    /// Folder at 665 does not carry a path, unlike FolderHoldsPluginCode at 107.
    /// </summary>
    public static Text ProjectPlugin => new(_keys, 659, 0, null, null, null);
    public static Text Project => new(_keys, 660, 0, null, null, null);
    public static Text ProjectPluginDescription => new(_keys, 661, 0, null, null, null);
    public static Text ProjectPluginNeedsDesktop => new(_keys, 662, 0, null, null, null);
    public static Text ExportToDisk => new(_keys, 663, 0, null, null, null);
    public static Text ExportToDiskHint => new(_keys, 664, 0, null, null, null);
    public static Text Folder => new(_keys, 665, 0, null, null, null);
    public static Text ProjectPluginFolder => new(_keys, 666, 0, null, null, null);
    public static Text ApplyFromDisk => new(_keys, 667, 0, null, null, null);
    public static Text RefreshTooling => new(_keys, 668, 0, null, null, null);
    public static Text ApplyFromDiskHint => new(_keys, 669, 0, null, null, null);
    public static Text InstalledPlugins => new(_keys, 670, 0, null, null, null);
    public static Text UpdatePlugins => new(_keys, 671, 0, null, null, null);
    public static Text PluginsNotUpdated => new(_keys, 672, 0, null, null, null);
    public static Text AddPlugins => new(_keys, 673, 0, null, null, null);
    public static Text Plugins => new(_keys, 674, 0, null, null, null);
    /// <summary>
    /// LayoutEditing to RemoveSelectedBlock (675 to 682) are fixed command names. ResetZoom at 676
    /// is separate from ZoomOut and ZoomIn at 553 and 554.
    /// </summary>
    public static Text LayoutEditing => new(_keys, 675, 0, null, null, null);
    public static Text ResetZoom => new(_keys, 676, 0, null, null, null);
    public static Text FocusSearch => new(_keys, 677, 0, null, null, null);
    public static Text NextResult => new(_keys, 678, 0, null, null, null);
    public static Text PreviousResult => new(_keys, 679, 0, null, null, null);
    public static Text OpenResultInNewTab => new(_keys, 680, 0, null, null, null);
    public static Text TogglePreview => new(_keys, 681, 0, null, null, null);
    public static Text RemoveSelectedBlock => new(_keys, 682, 0, null, null, null);
    /// <summary>The entity name above an entity's gallery or board layout, as the editor's header shows it.</summary>
    public static Text EntityGallery(object entity) => new(_keys, 683, 1, entity, null, null);
    /// <summary>
    /// EntityBoard(e) at 684 takes the entity like EntityGallery at 683, but at its own position.
    /// </summary>
    public static Text EntityBoard(object entity) => new(_keys, 684, 1, entity, null, null);
    public static Text ThisField => new(_keys, 685, 0, null, null, null);
    public static Text AllScopes => new(_keys, 686, 0, null, null, null);
    public static Text NameInLanguage(object language) => new(_keys, 687, 1, language, null, null);
    /// <summary>
    /// The navigation and favorites keys from Navigation to Current (688 to 696) are fixed.
    /// RemoveFromFavorites at 713 is a later, separate entry.
    /// </summary>
    public static Text Navigation => new(_keys, 688, 0, null, null, null);
    public static Text Favorites => new(_keys, 689, 0, null, null, null);
    public static Text AddToFavorites => new(_keys, 690, 0, null, null, null);
    public static Text NotAllowedToAddFavorites => new(_keys, 691, 0, null, null, null);
    public static Text FavoritesEmpty => new(_keys, 692, 0, null, null, null);
    public static Text ObjectEllipsis => new(_keys, 693, 0, null, null, null);
    public static Text NewFolder => new(_keys, 694, 0, null, null, null);
    public static Text PickAnObject => new(_keys, 695, 0, null, null, null);
    public static Text Current => new(_keys, 696, 0, null, null, null);
    /// <summary>
    /// EditReference(f) at 697 takes the field in the first slot, with count 1.
    /// </summary>
    public static Text EditReference(object field) => new(_keys, 697, 1, field, null, null);
    /// <summary>
    /// PickChanges(a, r) at 698 takes added first and removed second. PickChanges(2, 1) yields
    /// count 2 and slots 2, 1, null, with no check that either is non-negative.
    /// </summary>
    public static Text PickChanges(object added, object removed) => new(_keys, 698, 2, added, removed, null);
    public static Text SearchEmptyHint => new(_keys, 699, 0, null, null, null);
    /// <summary>Placeholder on an attachment card while its bytes are still downloading.</summary>
    public static Text LoadingPreview => new(_keys, 700, 0, null, null, null);
    public static Text CouldNotLoadFile => new(_keys, 701, 0, null, null, null);
    public static Text TooLargeToPreview => new(_keys, 702, 0, null, null, null);
    /// <summary>The size an attachment has to be under to be shown inline rather than as a download.</summary>
    public static Text PreviewsUpTo(object size) => new(_keys, 703, 1, size, null, null);
    /// <summary>
    /// ShowingFirstOf(shown, total) at 704 puts shown first. ShowingFirstOf(100, 250) yields count
    /// 2 and slots 100, 250, null; nothing here checks that shown is at most total.
    /// </summary>
    public static Text ShowingFirstOf(object shown, object total) => new(_keys, 704, 2, shown, total, null);
    public static Text DownloadForTheRest => new(_keys, 705, 0, null, null, null);
    /// <summary>
    /// NoPreviewFor(t) at 706 forwards the type value in the first slot. NoPreview at 709 is the
    /// fixed variant, with no type.
    /// </summary>
    public static Text NoPreviewFor(object type) => new(_keys, 706, 1, type, null, null);
    /// <summary>
    /// Download (707) is a separate entry from DownloadForTheRest at 705, DownloadProject at 261
    /// and DownloadLayout at 652.
    /// </summary>
    public static Text Download => new(_keys, 707, 0, null, null, null);
    /// <summary>A file with no name to speak of, for a download button and a missing-file placeholder.</summary>
    public static Text FileFallbackLabel => new(_keys, 708, 0, null, null, null);
    public static Text NoPreview => new(_keys, 709, 0, null, null, null);
    public static Text ShowAll => new(_keys, 710, 0, null, null, null);
    public static Text OpenInNewTab => new(_keys, 711, 0, null, null, null);
    public static Text AddObjectEllipsis => new(_keys, 712, 0, null, null, null);
    public static Text RemoveFromFavorites => new(_keys, 713, 0, null, null, null);
    public static Text EditSharedNavigation => new(_keys, 714, 0, null, null, null);
    public static Text EditingForEveryone => new(_keys, 715, 0, null, null, null);
    public static Text SharedNavigationEmpty => new(_keys, 716, 0, null, null, null);
    public static Text NewSection => new(_keys, 717, 0, null, null, null);
    public static Text AddSection => new(_keys, 718, 0, null, null, null);
    /// <summary>
    /// Last entry at 719, matching the final name in the list. The next appended name would take
    /// 720.
    /// </summary>
    public static Text SharedNavigationAddSection => new(_keys, 719, 0, null, null, null);
}
