using Torridor.Client.AppLifetime.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.Localization;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Client.Shared;
using Torridor.Client.Shared.Commands;
using Torridor.DirectoryModel;
using Torridor.DirectoryModel.Entities;
using Torridor.Ui;
using Torridor.Ui.Host;
using User = Torridor.DirectoryModel.Entities.User;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// Everything the app keeps beyond any one project: the account with its server
/// and blob cache, the metadata project (projects and the plugin listing),
/// and the one project currently open (at most one) with its plugins and settings.
/// Created when the app opens; everything created under it hangs off this.
/// </summary>
internal sealed class AppScope : ISettingStores
{
	public DirectoryClient Directory { get; }

	/// <summary>
	/// This device's own store - its window, its fonts, other equipment - kept
	/// apart from every account, so it survives signing out and in again.
	/// </summary>
	public IDeviceStore DeviceStore { get; }

	/// <summary>
	/// Where an account's blob cache comes from: given an account's Id, this is its
	/// folder - kept apart from every other account's, so one never reads what it
	/// cached from another's.
	/// </summary>
	public Func<Guid, IBlobCache?>? OpenBlobCache { get; init; }

	private readonly Dictionary<Guid, IBlobCache?> _blobCaches = new();

	/// <summary>
	/// This account's blob cache: on this device, what it's read before - or null
	/// when the app has none, under a signed-out account, or can't open one.
	/// </summary>
	public IBlobCache? BlobCache =>
		OpenBlobCache is null || Directory.Account is not { } account ? null
		: _blobCaches.TryGetValue(account.AccountId, out var cache) ? cache
		: _blobCaches[account.AccountId] = OpenBlobCache(account.AccountId);

	/// <summary>
	/// The folder the app keeps on this device, or null.
	/// </summary>
	public string? LocalFolder { get; init; }
	public NetworkConditions Network { get; }
	public RpcMessageLog MessageLog { get; }
	public IProjectServer Server => Network;
	public SynchronizationContext MainThread { get; }

	public ProjectScope? Project { get; private set; }
	public Guid? StartProject;
	public string? StartLink;
	/// <summary>The account that left <see cref="StartProject"/> open, if one did.</summary>
	private Guid? _startAccount;

	/// <summary>
	/// The app's back and forward stacks, across projects.
	/// </summary>
	public NavigationHistory History { get; init; }

	private bool _switching;

	public static readonly SettingKey<OnStart> OnStartSetting = new("General.OnStart", SettingScope.Device, "", false);
	public static readonly SettingKey<UiScale> UiScaleSetting = new("General.UiScale", SettingScope.Device, "", false);
	public static readonly SettingKey<ThemeChoice> ThemeSetting = new("General.Theme", SettingScope.Device, "", false);
	public static readonly SettingKey<AnimationSpeed> AnimationSpeedSetting = new("General.AnimationSpeed", SettingScope.Device, "", false);
	public static readonly SettingKey<LanguageChoice> LanguageSetting = new("General.Language", SettingScope.Device, "", false);
	public static readonly SettingKey<OpenLinks> OpenLinksSetting = new("General.OpenLinks", SettingScope.Device, "", false);

	/// <summary>Whether the app opens the last project on start - yes until chosen otherwise.</summary>
	public static bool OpensLastProject => ClientData.GetSetting(OnStartSetting)?.OpenLastProject ?? true;

	/// <summary>
	/// The text this app carries, out of the box - none of it plugin-owned.
	/// </summary>
	private static readonly TextSourceFile[] BuiltInTexts = [
		.. Loc.ResourcesOf(typeof(BaseModelPlugin).Assembly),
		.. Loc.ResourcesOf(typeof(UiText).Assembly),
		.. Loc.ResourcesOf(typeof(DirectoryModelPlugin).Assembly),
	];

	/// <summary>
	/// The link waiting while this device is asked where its links open - null when
	/// no asking waits.
	/// </summary>
	public string? AskedLink { get; private set; }

	/// <summary>
	/// Whether a link was handed off over <see cref="OtherClient"/>.
	/// </summary>
	public bool LinkHandedOff;

	/// <summary>The language texts come out in: by tag like 'en-US', or the device's own
	/// if never chosen.</summary>
	public string Language => ClientData.GetSetting(LanguageSetting)?.Tag
		?? System.Globalization.CultureInfo.CurrentUICulture.Name;

	/// <summary>
	/// The app's own built-in text, then, when given, the plugins' text.
	/// </summary>
	public IEnumerable<TextSourceFile> TextFiles(CompiledPluginSet? plugins) =>
		plugins is not { } set ? BuiltInTexts
		: BuiltInTexts.Concat(set.Plugins.SelectMany(plugin =>
			(plugin.TextFiles ?? []).Select(file =>
				new TextSourceFile(TextFile.LanguageOf(file.Name) ?? "", file.Content))));

	/// <summary>
	/// Readies <see cref="TextFiles"/> in the current language.
	/// </summary>
	public void UseText(CompiledPluginSet? plugins)
	{
		var language = Language;
		Loc.Use(language, TextFiles(plugins));
		// Records whether plugins' text was included, so ApplyLanguage can tell that loading or
		// closing a project needs text readied again.
		_appliedText = (language, plugins is not null);
	}

	/// <summary>
	/// Readies the text again when the language, or whether a project is loaded, changed
	/// since it was last readied - by reloading the loaded project, when there is one.
	/// </summary>
	public void ApplyLanguage()
	{
		var language = Language;
		var open = Project is { IsLoaded: true } p ? p : null;
		var wanted = (language, open is not null);
		// Compares against the pair last readied, so a language change or a project loading or
		// closing each re-readies text once; with no text readied yet the null never equals the
		// wanted pair.
		if (_appliedText != wanted)
		{
			// A loaded project's reload readies its plugins' text in the new language; without
			// one, only the built-in text is readied.
			if (open is not null) ProjectLoader.Reload(open);
			else UseText(null);
		}
	}

	/// <summary>
	/// The language and whether plugins' text was readied last (null until any was).
	/// </summary>
	private (string Language, bool Plugins)? _appliedText;

	private readonly DeviceSettings _deviceSettings;

	/// <summary>What keys run this app's own commands.</summary>
	public readonly ShortcutBindings Shortcuts = new();

	/// <summary>Device pixels per ui unit - 1 (no scaling) until set.</summary>
	public float PixelsPerUnit = 1;

	/// <summary>The theme setting's value that follows the system's dark or light theme.</summary>
	public const string FollowSystem = "System";

	/// <summary>What the system's dark/light theme is, on a client that tells.</summary>
	public ThemeKind SystemTheme;

	/// <summary>what theme this app has applied, and its files' revision: any change of
	/// either re-applies it</summary>
	private (string Theme, int Revision)? _appliedTheme;

	/// <summary>
	/// OS window controls, if this device has any.
	/// </summary>
	public Ui.IWindowChrome? WindowChrome;

	/// <summary>The app's updater, if there is one.</summary>
	public IClientUpdater? Updater;

	/// <summary>The desktop app around this one, if there is one - where links can be
	/// handed off to.</summary>
	public IOtherClient? OtherClient;

	/// <summary>Whether the projects overview shows instead of the open project.</summary>
	public bool ShowProjectsOverview;

	/// <summary>the app's own alerts and snackbars - drawn over everything</summary>
	public readonly NotificationList Notifications = new();

	public AppScope(DirectoryClient directory, IProjectServer server, SynchronizationContext mainThread, IDeviceStore deviceStore, Guid? startProject = null)
	{
		Directory = directory;
		DeviceStore = deviceStore;
		Network = new NetworkConditions(server);
		MessageLog = new RpcMessageLog();
		MainThread = mainThread;
		StartProject = startProject;
		History = new NavigationHistory(new HistoryList());
		_deviceSettings = new DeviceSettings(deviceStore);
	}

	/// <summary>
	/// the settings store a scope means: the account's and the open project's while
	/// open, the device's own at the device scope
	/// </summary>
	public ISettingStore? For(SettingScope scope) => scope switch
	{
		SettingScope.Account => Meta?.Settings is { IsOpen: true } settings ? settings : null,
		SettingScope.Device => _deviceSettings,
		_ => Project?.SettingsManager is { IsOpen: true } manager ? manager : null,
	};

	/// <summary>The user the server says is signed in, if one is.</summary>
	public User? CurrentUser => Meta?.Sync is { } sync && sync.UserId != Guid.Empty
		? sync.Session.GetObjFromGuid<User>(sync.UserId)
		: null;

	/// <summary>The account's metadata project - projects and the plugin listing,
	/// open while signed in.</summary>
	public MetaProject? Meta { get; private set; }

	/// <summary>This device's chosen scale, as a multiplier of the default - 1x until
	/// one is chosen.</summary>
	public float UiScaleMultiplier => (ClientData.GetSetting(UiScaleSetting)?.Percent ?? 100) / 100f;

	/// <summary>This device's chosen animation speed, as a multiplier over full speed -
	/// 1 until one is chosen.</summary>
	public float AnimationSpeedMultiplier => ClientData.GetSetting(AnimationSpeedSetting)?.Multiplier ?? 1;

	/// <summary>The theme chosen on this device - <c>FollowSystem</c> unless one was.</summary>
	public string Theme => ClientData.GetSetting(ThemeSetting)?.Name ?? FollowSystem;

	/// <summary>Each theme this app can use - <c>FollowSystem</c> first, then the theme files'
	/// names, or the built-in ones when there are no theme files.</summary>
	public string[] ThemeNames()
	{
		// Theme files' names when there are theme files, else the built-in kinds' names;
		// FollowSystem always comes first, e.g. three names give four entries.
		var names = ThemeFiles?.Names() ?? Enum.GetNames<ThemeKind>();
		var all = new string[1 + names.Length];
		int n = 0;
		all[n++] = FollowSystem;
		names.AsSpan().CopyTo(all.AsSpan(n, names.Length));
		n += names.Length;
		return all;
	}

	/// <summary>This client's theme files - created once there's a local folder for them.</summary>
	public ThemeFiles? ThemeFiles { get; private set; }

	/// <summary>The window's title - the open project's name when one shows, else the
	/// bare app's own.</summary>
	public string WindowTitle() => ShowProjectsOverview || Project is not { } project
	   || FindProject(project.ProjectId) is not { } current
		? "Torridor"
		: "Torridor - " + current.Name;

	/// <summary>Where this account remembers one project's last open, on this device.</summary>
	public (IDeviceStore Store, string Key)? LastOpenKey(Guid projectId) => Directory.AccountKeys is { } prefix
		? (DeviceStore, prefix + "projects/" + projectId)
		: null;

	/// <summary>Whether a theme has been applied yet.</summary>
	public bool HasTheme => _appliedTheme is not null;

	/// <summary>Whether the theme wanted now isn't the one applied - creating this client's
	/// theme files first, when there's a local folder.</summary>
	public bool ThemeIsDue()
	{
		// Created lazily and only once, the first time the theme is checked with a local folder
		// present.
		if (LocalFolder is not null) ThemeFiles ??= new ThemeFiles(MainThread, Path.Combine(LocalFolder, "Themes"));
		return _appliedTheme != WantedTheme();
	}

	/// <summary>Applies the theme wanted now - from its file, else the built-in one - and
	/// shows a warning when it can't.</summary>
	public void ApplyTheme()
	{
		var wanted = WantedTheme();
		// Recorded before trying, so a theme that fails is not retried every frame; the warning
		// shows once until the wanted theme or its files' revision changes.
		_appliedTheme = wanted;
		var theme = wanted.Theme;
		var (file, error) = ThemeFiles?.Read(theme) ?? (null, null);
		// A file's own error is replaced by the result of applying it; when there is no file, the
		// read error is kept and the built-in theme is applied only when there is none, falling
		// back to the enum's zero value for a name that isn't built in.
		if (file is not null) error = Colors.Apply(file.Kind, file.Colors);
		else error ??= Colors.Apply(Enum.TryParse<ThemeKind>(theme, out var kind) ? kind : 0);
		if (error is not null) Notifications.Show(MessageSeverity.Warning, UiText.ThemeNotApplied(theme), error);
	}

	/// <summary>The theme wanted now and its files' revision.</summary>
	private (string Theme, int Revision) WantedTheme() =>
		(Theme == FollowSystem ? SystemTheme.ToString() : Theme, ThemeFiles?.Revision ?? 0);

	/// <summary>The project with this Id, if this account has it.</summary>
	public Project? FindProject(Guid projectId) => Meta?.Sync.Session.GetObjFromGuid<Project>(projectId);

	/// <summary>
	/// Opens this project, at <paramref name="link"/> when given - asking first about
	/// the open project's unsaved work.
	/// </summary>
	public void OpenProject(Guid projectId, string? link = null)
	{
		if (projectId == Project?.ProjectId)
		{
			// Already the open project: no confirmation is needed, only the overview hidden and
			// the link followed.
			ShowProjectsOverview = false;
			Project.OpenLink(link);
			return;
		}

		// Any other project asks about unsaved work first, and switches only when leaving is
		// confirmed.
		ClientData.Run(UiText.OpenProject, () => SwitchTo(projectId, link));
	}

	private async Task<bool> SwitchTo(Guid projectId, string? link)
	{
		if (!await ConfirmLeavingProject(UiText.OpeningProjectDiscards(FindProject(projectId)?.Name)))
			return false;

		SwitchAfterFrame(projectId, link);
		return true;
	}

	/// <summary>This app's current location, if it has one worth keeping in the app's
	/// history.</summary>
	public NavigationLocation? CurrentLocation()
	{
		// No location while signed out or mid-switch, so neither state lands in history.
		if (Directory.Token is null || _switching) return null;
		// Before any project is chosen to open, the overview is the location.
		if (ShowProjectsOverview || Project is null && !StartProject.HasValue) return NavigationLocation.Overview;
		// A project still loading has no location yet, so null.
		return Project is not { IsLoaded: true } project ? null : project.Workspace.Focused.CurrentLocation();
	}

	/// <summary>Moves to a recorded location - the projects overview when its project is
	/// gone; when switching to its project is declined, history steps back again.</summary>
	public void GoTo(NavigationLocation location)
	{
		// A location with no project, or one this account no longer has, falls back to the
		// overview.
		if (location.ProjectId is not { } projectId || FindProject(projectId) is null)
		{
			ShowProjectsOverview = true;
			return;
		}

		if (Project is { IsLoaded: true } open && open.ProjectId == projectId)
		{
			ShowProjectsOverview = false;
			open.Workspace.GoTo(location);
			return;
		}

		// Set before the confirmation is asked, so CurrentLocation returns null while it is
		// pending and the half-done move records no history entry.
		_switching = true;

		async Task Switch()
		{
			// A declined switch never reaches SwitchAfterFrame, so the flag is cleared here and
			// history steps back to undo the move that led here.
			if (!await SwitchTo(projectId, location.Uri)) { _switching = false; History.Return(this); }
		}

		ClientData.Run(UiText.OpenProject, Switch);
	}

	/// <summary>Opens a link handed over to this app - with a warning when it isn't for
	/// this server; before a project is open, it's where the app starts.</summary>
	public void OpenHandOff(string handOff)
	{
		// Handed over at the start, before the first frame readies any text, so the warning's
		// text is readied here.
		ApplyLanguage();
		// A handoff that isn't a web link is taken as the address itself.
		var address = WebLink.FromHandOff(handOff) ?? handOff;
		// Only absolute links on this directory's own scheme, host and port are opened, and only
		// when their path parses as a project link.
		if (!Uri.TryCreate(address, UriKind.Absolute, out var uri)
			|| uri.GetLeftPart(UriPartial.Authority) != Directory.Server.GetLeftPart(UriPartial.Authority)
			|| WebLink.Parse(uri.PathAndQuery) is not (var projectId, var link))
			Notifications.Show(MessageSeverity.Warning, UiText.LinkNotOpened, UiText.LinkNotForThisServer(address, Directory.Server.GetLeftPart(UriPartial.Authority)));
		else if (Project is null)
		{
			// Before any project is open, the link becomes the start project, opened by
			// OpenStartProject once the meta project is open.
			StartProject = projectId;
			StartLink = link;
			_startAccount = null;
		}
		else OpenProject(projectId, link);
	}

	/// <summary>Signs out, asking first about the open project's unsaved work.</summary>
	public void Logout()
		=> ClientData.Run(UiText.LogOut, async () =>
		{
			if (!await ConfirmLeavingProject(UiText.LoggingOutDiscards))
				return;

			// Closing runs after the frame, so the open project is not closed while it is still
			// drawn; signing out follows the close.
			GuiRoot.ManagedGui.RunAfterFrame(() =>
			{
				CloseProject();
				ClientData.Run(Directory.Logout);
			});
		});

	public void Quit()
	{
		CloseProject();
		CloseMeta();
	}

	/// <summary>Signs in with a session, leaving the current account first.</summary>
	internal void SignInWithSession(Guid accountId, string email, string token)
	{
		LeaveAccount();
		Directory.SignInWithSession(accountId, email, token);
	}

	/// <summary>Switches to another account, or to none - asking first about the
	/// project's unsaved work, like signing out does.</summary>
	public void SwitchAccount(SavedAccount? account) =>
		ClientData.Run(UiText.SwitchAccount, async () =>
		{
			if (!await ConfirmLeavingProject(UiText.SwitchingAccountDiscards))
				return;

			// The account is left after the frame, for the same reason as on sign-out.
			GuiRoot.ManagedGui.RunAfterFrame(() =>
			{
				LeaveAccount();
				Directory.SwitchTo(account);
			});
		});

	/// <summary>Leaves the current account: the open project is remembered to be reopened,
	/// then it closes along with the meta project.</summary>
	private void LeaveAccount()
	{
		// Remembered before closing, so the same project reopens after signing in again to this account.
		if (Project is { } project) (StartProject, _startAccount) = (project.ProjectId, Directory.Account?.AccountId);
		CloseProject();
		CloseMeta();
	}

	/// <summary>Closes the open project, if there is one.</summary>
	private void CloseProject()
	{
		if (Project is null) return;

		ProjectLoader.Close(Project);
		Project = null;
		ShowProjectsOverview = false;
	}

	/// <summary>Whether the open project can be left: at once when it has no unsaved work,
	/// else once discarding it is confirmed (Cancel focused, and on escape).</summary>
	private async Task<bool> ConfirmLeavingProject(string action)
	{
		if (Project is not { } project || !project.HasUnsavedWork())
			return true;

		// The button Id that escape and the initial focus both go to; anything but 1 keeps the
		// project open.
		const int Cancel = 2;
		var response = await ScopedGui.Current.Alerts.ShowAlert(new()
		{
			Icon = Icons.Warning,
			Title = UiText.UnsavedChanges,
			BodyText = UiText.ProjectHasUnsavedChanges(FindProject(project.ProjectId)?.Name ?? UiText.ThisProject, action),
			FocusedButtonId = Cancel,
			ButtonIdTriggeredViaEscape = Cancel,
			Buttons = [
				new() { Id = 1, Text = UiText.Discard },
				new() { Id = Cancel, Text = UiText.Cancel, IsPrimary = true },
			],
		});

		return response.ButtonId == 1;
	}

	/// <summary>
	/// Switches to this project after the current frame is done.
	/// </summary>
	private void SwitchAfterFrame(Guid projectId, string? link = null)
		=> GuiRoot.ManagedGui.RunAfterFrame(() =>
		{
			// Cleared here, the only place a switch that went ahead ends, so CurrentLocation
			// starts recording history again once the new project is set.
			_switching = false;
			if (projectId == Project?.ProjectId)
			{
				ShowProjectsOverview = false;
				Project.OpenLink(link);
				return;
			}

			if (Project is not null) ProjectLoader.Close(Project);
			Start(projectId, link);
		});

	private void Start(Guid projectId, string? link = null)
	{
		Project = ProjectLoader.Start(this, projectId);
		Project.OpenLink(link);
		ShowProjectsOverview = false;
	}

	/// <summary>Backs out of the open project to the projects list, asking first about
	/// the project's unsaved work.</summary>
	public void ShowAllProjects()
		=> ClientData.Run(UiText.ShowAllProjects, async () =>
		{
			if (!await ConfirmLeavingProject(UiText.ShowingAllProjectsDiscards))
				return;

			GuiRoot.ManagedGui.RunAfterFrame(() =>
			{
				CloseProject();
				// Cleared so the next start, opening the last project, shows the projects list
				// instead.
				Directory.LastProject = null;
			});
		});

	/// <summary>A link arrived: in a desktop app around this one, it's handed off when this
	/// device chose so, or held until it's asked where links open.</summary>
	public void ArrivedByLink(string link)
	{
		// Only a desktop app around this one can take links; otherwise arriving links are ignored
		// here.
		if (OtherClient is not { IsDesktopApp: true }) return;

		// No choice stored yet: the link waits in AskedLink until the device is asked.
		if (ClientData.GetSetting(OpenLinksSetting) is not { InDesktopApp: var inDesktopApp })
			AskedLink = link;
		else if (inDesktopApp)
			HandOff(link);
	}

	/// <summary>The answer to the asking: where this device's links open from now on, and
	/// the waiting link handed off when that's the desktop app.</summary>
	public void ChooseWhereLinksOpen(bool inDesktopApp)
	{
		ClientData.SetSetting(OpenLinksSetting, new(inDesktopApp));
		var asked = AskedLink;
		// Cleared before handing off, so the question doesn't show again whichever way it's
		// answered.
		AskedLink = null;
		if (inDesktopApp && asked is not null) HandOff(asked);
	}

	private void HandOff(string link)
	{
		// Only reached through ArrivedByLink or ChooseWhereLinksOpen; the first checks OtherClient
		// before it, the second does not.
		OtherClient!.Open(link);
		LinkHandedOff = true;
	}

	/// <summary>Opens the project the app started with, once the meta project is open and
	/// no link was handed off - unless a project is open already.</summary>
	public void OpenStartProject()
	{
		// Waits for the meta project, and skips the start once the link went to the desktop app;
		// the start values are cleared either way so they are used at most once.
		if (Meta is { } && !LinkHandedOff && StartProject is { } projectId)
		{
			var link = StartLink;
			StartProject = null;
			StartLink = null;
			if (Project == null) Start(projectId, link);
		}
	}

	/// <summary>Closes the account's metadata project, if open.</summary>
	private void CloseMeta()
	{
		Meta?.Dispose();
		Meta = null;
	}

	/// <summary>Follows the sign-in: signed out, the meta project closes, and the open
	/// project too when it has no unsaved work; signed in, the meta project opens and the
	/// user's name is passed on.</summary>
	public void UpdateMeta()
	{
		if (Directory.Token is null)
		{
			CloseMeta();
			var open = Project;
			// A project with unsaved work stays open after signing out, so that work is not lost
			// without asking.
			if (open is not null && !open.HasUnsavedWork())
				GuiRoot.ManagedGui.RunAfterFrame(() =>
				{
					// Checked again after the frame, since by then the project may have been
					// closed or another one opened; only the same project that was clean when
					// signed out is closed.
					if (Project == open) CloseProject();
				});
			return;
		}

		if (Meta is null)
		{
			var sync = ProjectSync.Open(new ScopeSynchronizationContext(MainThread, null), Server, new SyncSpec
			{
				ProjectId = ProjectIds.Meta,
				Queries = [
					Query.OfType(Torridor.DirectoryModel.Entities.Project.TypId),
					Query.OfType(User.TypId).Where(Criterion.IsCurrentUser()),
					Query.OfType(ProjectMembersLink.TypId),
					Query.OfType(PluginListing.TypId),
					SettingsManager.Mine,
				],
				BuiltIns = [BaseModelPlugin.ModelAssembly, DirectoryModelPlugin.ModelAssembly],
			}, BlobCache, LastOpenKey(ProjectIds.Meta), MessageLog.For("Meta"));
			Meta = new MetaProject(sync, Notifications);
			// Opening the last project applies only when nothing else was asked to start, such as
			// a handed-over link or the project open before leaving this account; another account
			// starts from its own last project.
			if (_startAccount is { } left && left != Directory.Account?.AccountId) StartProject = null;
			_startAccount = null;
			if (OpensLastProject && StartProject is null)
				StartProject = Directory.LastProject;
		}

		// Set only when none is, so a log already given is kept.
		Directory.TicketObserver ??= MessageLog.For("Ticket");
		if (CurrentUser is { } user)
			Directory.UpdateName(user.Name);
	}
}
