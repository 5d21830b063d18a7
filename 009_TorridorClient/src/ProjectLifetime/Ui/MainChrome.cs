/*
 * Draws the main project window each frame and builds its first layout from saved UI state.
 * Initialize must run before Draw, because Draw and its helpers read Workspace and Sidebar from
 * the ProjectScope that Initialize sets. On the first pass of a frame, Draw polls the workspace
 * and sidebar for changes and writes the UI state file when anything changed. The top bar holds
 * the history buttons, a project switcher, a search box that opens the command palette, a chip
 * that lists unsaved-change errors, and an account menu. Small objects fetched through
 * ScopedGui.Current.GetObj (ProjectTitle, Avatar) keep values from one frame to the next.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Client.AppLifetime;
using Torridor.Client.AppLifetime.Ui;
using Torridor.Client.AppLifetime.Ui.UserSettings;
using Torridor.Client.PluginLifetime.Ui;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.Shared.Commands;
using Torridor.Client.Shared.Ui;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.DirectoryModel.Entities;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.ProjectLifetime.Ui;

internal static class MainChrome
{
	/// <summary>
	///     Reads the saved UI state and rebuilds the workspace from its serialized root split, or opens a single search
	///     tab when none was saved, then restores the sidebar.
	/// </summary>
	public static void Initialize( ProjectScope projectScope )
	{
		SerializedUiState? uiState = UiStateFile.Read( projectScope );
		SplitItem root = uiState?.Root is {} rootState
			? UiStateFile.RestoreSplitItem( rootState, projectScope )
			: SplitItem.ForTabPanel( new TabPanel( projectScope, [SearchPanel.Uri] ) );
		projectScope.Workspace = new Workspace( projectScope, root );
		projectScope.Sidebar = new Sidebar( projectScope );
		// The sidebar is always created, but its saved state is applied only when the file held a
		// sidebar entry; otherwise it keeps its constructor defaults.
		if ( uiState?.Sidebar is {} sidebarState )
			UiStateFile.RestoreSidebar( projectScope.Sidebar, sidebarState );
	}

	/// <summary>
	/// Order matters: the drag lock comes first so it covers everything drawn below. Tab-drag
	/// updates and saving run once per frame. The overlay is drawn last so it lies above both
	/// panes.
	/// </summary>
	public static void Draw( Gui gui, ProjectScope projectScope )
	{
		Workspace workspace = projectScope.Workspace;
		Sidebar sidebar = projectScope.Sidebar;

		// While the project is loading or any plugin popup is open, neither the sidebar nor the
		// workspace is given focus for this frame.
		bool workspaceActive = projectScope.IsLoaded && !projectScope.PluginScope.Popups.HasOpen;

		using var
			_ = gui.Node( Size.Expand() )
				.Enter();

		gui.DrawBackgroundRect( Colors.SurfaceSubtle );

		// While a page is being dragged, freeze the entire UI underneath so nothing else hovers or clicks mid-drag.
		if ( gui.DragAndDrop.HasActivePayload() )
			gui.SetGuiDisabled();

		// The layout can run more than one pass per frame, so the tab drag is advanced only on the
		// first pass.
		if ( gui.State.IsFirstPassThisFrame() )
			workspace.UpdateTabDrag( gui );

		// This runs on every pass, before change polling and before the workspace draws its
		// panels.
		workspace.RemoveEmptyTabPanels();

		if ( gui.State.IsFirstPassThisFrame() )
		{
			string? workspaceUri = workspace.Focused.CurrentLocation()?.Uri;

			// Save whenever the workspace structure changed (split arrangement / which panel tabs are open) or the
			// *settled* focused URI changed.
			bool dirty = workspace.PollChanges()
				| sidebar.PollChanges()
				| workspace.PollFocusedUriSettled( gui, workspaceUri );

			if ( dirty )
			{
				UiStateFile.Save( projectScope );
				// Passes the URI that was read before saving, so the workspace learns which
				// focused location is now on disk.
				workspace.FocusedUriSaved( workspaceUri );
			}
		}

		DrawTopBar( gui, projectScope );

		// Focus goes to exactly one pane when workspaceActive is true. For example, HasFocus true
		// with no active sidebar panel gives sidebarFocused false, so the workspace keeps focus.
		bool sidebarFocused = workspaceActive && sidebar.HasFocus && sidebar.Active is not null;
		bool workspaceFocused = workspaceActive && !sidebarFocused;

		using var rowScope = gui.Node( Size.Expand() )
			.FlowX()
			.Enter();

		// The rect of the sidebar bar is passed on to DrawActivePanel below.
		PgRect managerRect = sidebar.DrawBar( gui );

		using ( gui.Node( Size.Expand() )
			.FlowX()
			.Enter() )
		{
			
			// The primary pane is the sidebar, shown only while a sidebar panel is active. Its
			// width lives in sidebar.SplitState, and each side has a minimum of 100. The 10-wide
			// handle stays transparent until it is hovered.
			ResizableSplitResult split = ResizableSplit.Horizontal( gui, ref sidebar.SplitState, sidebar.Active is not null, new ResizableSplitOptions
			{
				HandleWidth = 10f,
				MinPrimaryWidth = 100f,
				MinSecondaryWidth = 100f,
				ControlledSide = ResizableSplitSide.Primary,
				HandleColor = PgColor.TransparentWhite,
				HandleHoverColor = Colors.Divider,
			} );
			
			if ( split.ShouldDrawPrimary )
				using ( split.Primary.Enter() )
				{
					// A pointer press, or keyboard focus landing on a child inside this pane,
					// marks the sidebar as focused. The workspace pane below clears the flag the
					// same way, so the pane touched last wins.
					Interactable primary = gui.CurrentNode.GetInteractable()
						.PassThroughPropagation();
                    
                    if ( primary.OnPointerDown() || primary.OnChildAny( Interactions.GotKeyboard ) )
                        sidebar.HasFocus = true;

					sidebar.DrawActivePanel( gui, managerRect, sidebarFocused );
				}
			
			if ( split.ShouldDrawHandle )
				split.DrawHandle( gui, ref sidebar.SplitState );
			
			using ( split.Secondary.Enter() )
			{
				using ( gui.EnterDataAndStateScope( "main" ) )
					using ( gui.Node()
						.Name( "workspace" )
						.PaddingRight( 10f )
						.PaddingBottom( 10f )
						.Expand()
						.Enter() )
					{
						Interactable interactable = gui.CurrentNode.GetInteractable()
							.PassThroughPropagation();
						
						if ( interactable.OnPointerDown() || interactable.OnChildAny( Interactions.GotKeyboard ) )
							sidebar.HasFocus = false;
						
						workspace.Draw( gui, workspaceFocused );	
					}
			}
		}

		// Called after the whole row is finished so the tab-drag overlay draws over both panes.
		workspace.DrawTabDragOverlay( gui );
	}

	/// <summary>
	/// Draws three sibling regions inside the title bar: navigation and project info, a search box
	/// capped at 400 wide, and right-aligned actions.
	/// </summary>
	public static void DrawTopBar( Gui gui, ProjectScope projectScope )
	{
		bool ready = projectScope.IsLoaded;

		using var
			_ = TitleBar.Enter( gui, projectScope.AppScope );

		using ( gui.Node()
			.FlowX()
			.ContentAlignY( 0.5f )
			.Gap( 5f )
			.Width( Size.Expand() )
			.Height( Size.Expand() )
			.Enter() )
		{
			DrawHistoryButtons( gui, projectScope.AppScope );
			DrawProjectWidget( gui, projectScope );
			ConnectionIndicator.Draw( gui, projectScope.AppScope, projectScope );
		}

		using ( gui.Node()
			.Name( "search-box" )
			.FlowX()
			.Padding( 9f, 6f )
			.Width( Size.Expand() )
			.MaxWidth( 400f )
			.Gap( 10f )
			.Enter() )
		{
			Interactable interactable = gui.CurrentNode.GetInteractable()
				.MakeFocusable();

			if ( interactable.OnHover() )
				gui.SetCursor( PgCursor.Pointer );

			// The search box is not a text field. Interacting with it opens the command palette,
			// but only once the project is loaded, even though hover and focus still react
			// earlier.
			if ( interactable.OnInteract() && ready )
				projectScope.PluginScope.CommandPalette.Open();

			EffectBuilder search = gui.DrawSdBackgroundRect( 4f )
				.SolidColor( Colors.Surface );

			// A focused box gets a 2-wide focus stroke; otherwise it shows a 1-wide border.
			if ( interactable.HasFocus() )
				search.Stroke( Colors.Focus, 2f, 0f );
			else
				search.Stroke( Colors.Border, 1f );

			gui.DrawIcon( Icons.Search, 16f );

			using ( gui.Node()
				.Width( Size.Expand() )
				.Enter() )
			{
				gui.SetTextColor( Colors.TextHint );
				gui.DrawText( UiText.SearchEverythingPlaceholder );
			}

			gui.DrawShortcut( projectScope.AppScope.Shortcuts.Primary( ShortcutActions.OpenCommandPalette ) );
		}

		using ( gui.Node()
			.FlowX()
			.Width( Size.Expand() )
			.ContentAlignX( 1f )
			.ContentAlignY( 0.5f )
			.Gap( 10f )
			.Enter() )
		{
			// The save-error chip is only considered after loading; before that the Autosaver is
			// not consulted.
			if ( ready )
				DrawSaveErrors( gui, projectScope );

			IOtherClient? otherClient = projectScope.AppScope.OtherClient;

			// Shown only when the other client reports it is a desktop app. The link is built from
			// the directory server, the project id and the shared focused link.
			if ( otherClient is {IsDesktopApp: true} && gui.Button( otherClient.OpenTitle, icon: Icons.Open ) )
				otherClient.Open( WebLink.Full( projectScope.AppScope.Directory.Server, projectScope.ProjectId, projectScope.SharedFocusedLink() ) );

			// Runs the create command by its registry name and stays disabled until the project is
			// loaded.
			if ( gui.Button( UiText.Create, primary: true, disabled: !ready, icon: Icons.Plus ) )
				projectScope.PluginScope.CommandRegistry.Run( "BaseModel::CreateObject" );

			DrawUserAvatar( gui, projectScope.AppScope );
		}
	}

	private static void DrawSaveErrors( Gui gui, ProjectScope projectScope )
	{
		Popup popup = gui.GetPopup();
		var session = projectScope.Session;

		// When nothing has failed, the popup is closed on every frame. This keeps a popup left
		// open from an earlier failure from reappearing when a new failure shows the chip again.
		if ( !projectScope.Autosaver.HasFailed() )
		{
			popup.Close();
			return;
		}

		LayoutNode chipNode;

		using ( StatusChip.Enter( gui, MessageSeverity.Error, Icons.Error, UiText.NotSaved, popup.IsOpen() ) )
		{
			// The chip node is saved here so the popup, entered after this scope ends, can still
			// anchor to it.
			chipNode = gui.CurrentNode;

			if ( gui.CurrentNode.GetInteractable()
				.OnClick() )
				popup.Toggle();
		}

		if ( !popup.IsOpen() )
			return;

		// Puts the popup's top-right corner (popupX 1, popupY 0) at the chip's bottom-right corner
		// (anchor 1, 1), then moves it 4 down.
		using var
			_ =
			popup.Enter(
				PopupPlacement.Anchored( chipNode, anchorX: 1f, anchorY: 1f, popupX: 1f, popupY: 0f )
					.Offset( 0f, 4f ),
				PopupBehavior.OutsideCanCloseAndHideOthers );

		using ( gui.Node()
			.Name( "save-errors-popup" )
			.Width( 380f )
			.Enter() )
		{
			gui.DrawPopupBackgroundBorderAndShadow( gui.CurrentNode );

			using ( gui.Node()
				.Width( Size.Expand() )
				.PaddingX( 14f )
				.PaddingTop( 14f )
				.PaddingBottom( 10f )
				.Gap( 4f )
				.Enter() )
			{
				gui.SetTextFont( Fonts.FontSemiBold );
				gui.DrawText( UiText.ChangesNotSaved );

				using ( gui.Node()
					.Width( Size.Expand() )
					.Enter() )
				{
					gui.SetTextFont( Fonts.FontRegular );
					gui.SetTextSize( 12f );
					gui.SetTextColor( Colors.TextMuted );
					gui.SetWordWrap( WordWrap.WhiteSpace );
					gui.DrawText( UiText.ServerRejectedChanges );
				}
			}

			using ( gui.EnterScrollView( gui.Node()
				.Width( Size.Expand() )
				.MaxHeight( 340f )
				.PaddingX( 6f )
				.PaddingBottom( 8f )
				.Gap( 6f ) ) )
			{
				// Each object's rows get their own data scope, keyed by the hash of its id, so
				// widget state is not shared between objects.
				foreach ( (Guid objId, ObjectErrors objectErrors) in session.ErrorsByObject )
				{
					gui.SetDataScope( ( TagId )objId.GetHashCode() );

					DrawObjectErrors( gui, projectScope, objId, objectErrors );
				}
			}

			using ( gui.Node()
				.Width( Size.Expand() )
				.PaddingX( 14f )
				.PaddingY( 10f )
				.Gap( 8f )
				.ContentAlignY( 0.5f )
				.FlowX()
				.Enter() )
			{
				// The footer gets a filled background with two of its four corner radii set to 10,
				// plus a 1-tall divider line along its top edge.
				gui.DrawSdRect( gui.CurrentNode.Rect, 0f, 0f, 10f, 10f )
					.SolidColor( Colors.SurfaceSubtle );

				gui.DrawRect( gui.CurrentNode.Rect.TopCenter, gui.CurrentNode.Rect.Width, 1f, Colors.Divider );

				using ( gui.Node()
					.Width( Size.Expand() )
					.Enter() )
				{
					gui.SetTextSize( 12f );
					gui.SetTextColor( Colors.TextMuted );
					gui.DrawText( UiText.ClickErrorToGoToIt );
				}

				if ( gui.Button( UiText.DiscardChanges ) )
					ClientData.Run( UiText.DiscardChanges, () => DiscardChanges( projectScope ) );
			}
		}
	}

	/// <summary>
	/// The header shows the live entity's display name, or UnnamedObject when that name is empty.
	/// For a missing entity it uses the recorded DeletedName, and failing that a text based on the
	/// lookup's presence. Error rows are hover-highlighted and clickable only when the entity is
	/// present.
	/// </summary>
	private static void DrawObjectErrors( Gui gui, ProjectScope projectScope, Guid objId, ObjectErrors objectErrors )
	{
		ValidationError[] errors = objectErrors.Errors;

		ObjLookup<RootEntity> lookup = projectScope.Session.LookupObj < RootEntity > ( objId );
		RootEntity? entity = lookup.IfPresent();

		using ( gui.Node()
			.Width( Size.Expand() )
			.Enter() )
		{
			using ( gui.Node()
				.FlowX()
				.Gap( 4f )
				.PaddingX( 10f )
				.PaddingTop( 6f )
				.PaddingBottom( 2f )
				.Width( Size.Expand() )
				.Enter() )
			{
				gui.SetTextSize( 12f );
				gui.SetTextFont( Fonts.FontSemiBold );
				gui.SetTextColor( Colors.TextSecondary );

				if ( entity is {} namedEntity )
					gui.DrawText( namedEntity.DisplayName is {Length: > 0} displayName ? displayName : UiText.UnnamedObject );
				else if ( !string.IsNullOrEmpty( objectErrors.DeletedName ) )
					gui.DrawText( objectErrors.DeletedName );
				else
					gui.DrawText( ObjPresenceText.AbsentText( lookup.Presence ) );

				// Only a live entity gets the "·" separator and its entity definition label;
				// deleted or absent objects show the name text alone.
				if ( entity is {} labeledEntity )
				{
					gui.SetTextFont( Fonts.FontRegular );
					gui.SetTextColor( Colors.TextMuted );
					gui.DrawText( "·" );
					gui.DrawText( labeledEntity.GetEntityDefinition()
						.Label );
				}
			}

			for ( int index = 0; index < errors.Length; index++ )
			{
				// Rows are scoped by their index within this object's error array, so per-row
				// state stays apart inside the object's scope.
				gui.SetDataScope( ( TagId )index );

				ValidationMessage validationMessage = errors[ index ]
					.ValidationMessage;

				using ( gui.Node()
					.FlowX()
					.Gap( 10f )
					.PaddingX( 10f )
					.PaddingY( 8f )
					.Width( Size.Expand() )
					.Enter() )
				{
					Interactable interactable = gui.CurrentNode.GetInteractable();

					if ( entity is not null && interactable.OnHover() )
					{
						gui.SetCursor( PgCursor.Hand );
						gui.DrawSdBackgroundRect( 6f )
							.SolidColor( Colors.SurfaceSubtle );
					}

					// A click opens the entity in the workspace and asks it to focus the field
					// named by the error, which may be null.
					if ( entity is {} clickEntity && interactable.OnClick() )
						projectScope.Workspace.Open( clickEntity, new OpenOptions {FocusField = validationMessage.FieldGuid} );

					gui.DrawIcon( Icons.Error, 14f, Colors.Error );

					using ( gui.Node()
						.Width( Size.Expand() )
						.Gap( 2f )
						.Enter() )
					{
						// The small field label appears only when the message names a field and
						// that id resolves to a FieldDefinition in the model collection.
						if ( validationMessage.FieldGuid is {} fieldId
							&& projectScope.Session.ModelCollection.TryGetById<FieldDefinition>( fieldId, out FieldDefinition? field ) )
						{
							using ( gui.Node()
								.Enter() )
							{
								gui.SetTextSize( 12f );
								gui.SetTextColor( Colors.TextMuted );
								gui.DrawText( field.Label );
							}
						}

						using ( gui.Node()
							.Width( Size.Expand() )
							.Enter() )
						{
							gui.SetWordWrap( WordWrap.WhiteSpace );
							gui.DrawText( validationMessage.Text( projectScope.Session.ModelCollection ) );
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts the changed objects by enumerating them, then asks for confirmation. One change picks
	/// the singular warning; three give DiscardObjectsWarning(3). Cancel is both focused and the
	/// Escape target, so only an explicit choice of button 1 discards.
	/// </summary>
	private static async Task DiscardChanges( ProjectScope projectScope )
	{
		var session = projectScope.Session;

		int numberOfChangedEntries = 0;

		foreach ( ChangedObjId _ in session.EnumerateChangedObjs() )
			numberOfChangedEntries += 1;

		AlertResult2 result = await ScopedGui.Current.Alerts.ShowAlert( new AlertOptions
		{
			Icon = Icons.Warning,
			Title = UiText.DiscardUnsavedChangesQuestion,
			BodyText = numberOfChangedEntries == 1 ? UiText.DiscardOneObjectWarning : UiText.DiscardObjectsWarning( numberOfChangedEntries ),
			FocusedButtonId = 2,
			ButtonIdTriggeredViaEscape = 2,
			Buttons =
			[
				new AlertButton {Id = 1, Text = UiText.Discard},
				new AlertButton {Id = 2, Text = UiText.Cancel, IsPrimary = true},
			],
		} );

		if ( result.ButtonId == 1 )
			session.DiscardChanges();
	}

	/// <summary>
	/// During loading the bar shows just the connection indicator and the avatar.
	/// </summary>
	public static void DrawLoadingTopBar( Gui gui, ProjectScope projectScope )
	{
		using var scope = TitleBar.Enter( gui, projectScope.AppScope );

		ConnectionIndicator.Draw( gui, projectScope.AppScope, projectScope );

		// This node is never entered. It takes the free width as a spacer, pushing the avatar to
		// the far end.
		gui.Node()
			.Width( Size.Expand() );

		DrawUserAvatar( gui, projectScope.AppScope );
	}

	/// <summary>
	///     The current project's name with a chevron; clicking opens its project menu. The name is cached in a
	///     scoped object and re-read when the sync session's generation or version changes.
	/// </summary>
	private static void DrawProjectWidget( Gui gui, ProjectScope projectScope )
	{
		using ( gui.Node()
			.Name( "project-widget" )
			.FlowX()
			.ContentAlignY( 0.5f )
			.Gap( 7f )
			.PaddingX( 5f )
			.Height( 30f )
			.Enter() )
		{
			Interactable interactable = gui.CurrentNode.GetInteractable();

			if ( interactable.OnHover() )
				gui.DrawSdBackgroundRect( 5f )
					.SolidColor( Colors.SurfaceHover );

			// The cached title is refreshed only when a sync exists, its generation or version
			// differs from the cached pair, and the project is found in that session. Otherwise
			// the previous values are drawn, starting from empty strings.
			ProjectTitle title = ScopedGui.Current.GetObj < ProjectTitle > ();
			ProjectSync? sync = projectScope.AppScope.Meta?.Sync;

			if ( sync is not null && ( title.Generation != sync.Generation || title.Version != sync.Session.Version )
				 && sync.Session.GetObjFromGuid < Project > ( projectScope.ProjectId ) is {} project )
			{
				title.Generation = sync.Generation;
				title.Version = sync.Session.Version;
				title.Name = project.Name;
				title.Shorthand = project.Shorthand;
				title.Color = project.Color;
			}

			ProjectIcon.Draw( gui, title.Shorthand, ProjectIcon.HueOf( title.Color ), 20f );

			gui.SetTextFont( Fonts.FontMedium );
			gui.DrawText( title.Name );
			gui.DrawIcon( Icons.ChevronDown, 16f );

			if ( interactable.OnClick() )
				OpenProjectMenu( gui, projectScope );
		}
	}

	/// <summary>Tracks the current project's name, with the session version and generation it was read at.</summary>
	private sealed class ProjectTitle
	{
		public uint   Color;
		/// <summary>
		/// Generation and Version start at -1 to mark a title that has not been filled from a sync
		/// yet.
		/// </summary>
		public int    Generation = -1;
		public string Name       = "";
		public string Shorthand  = "";
		public int    Version    = -1;
	}

	private static void OpenProjectMenu( Gui gui, ProjectScope projectScope )
	{
		// The menu lists project settings, the projects overview, and then, for a signed-in user,
		// each of their projects.
		gui.OpenContextMenu( gui.CurrentNode, false, menu =>
		{
			menu.Add( UiText.ProjectSettings, Icons.Settings, () => projectScope.PluginScope.CommandRegistry.Run( "BaseModel::OpenSettings" ) );
			menu.Separator();
			menu.Add( UiText.Projects, Icons.Home, () => projectScope.AppScope.ShowProjectsOverview = true );
			menu.Separator();

			if ( projectScope.AppScope.CurrentUser is {} me )
			{
				// Projects are sorted by the LastAccessedAt of the user's membership link, newest
				// first.
				foreach ( Project project in me.Projects.OrderByDescending( x => x.MembersLink( me )
						.LastAccessedAt ) )
				{
					// Each iteration copies the values into locals so every menu item's click and
					// icon lambdas use their own project's data.
					Guid projectId = project.ObjId;
					string shorthand = project.Shorthand;
					TagHue hue = ProjectIcon.HueOf( project.Color );

					menu.Add(
						project.Name,
						onClick: () => projectScope.AppScope.OpenProject( projectId ),
						drawIcon: ( c, before, _, _ ) =>
						{
							using ( before.Enter() )
								ProjectIcon.Draw( c, shorthand, hue, 16f );
						} );
				}
			}
		} );
	}

	public static void DrawHistoryButtons( Gui gui, AppScope appScope )
	{
		NavigationHistory history = appScope.History;

		// Each button is disabled when the history cannot move in its direction; its tooltip shows
		// the primary shortcut for that action.
		if ( gui.IconButton(
			Icons.ArrowLeft,
			new Tooltip( UiText.Back, appScope.Shortcuts.Primary( ShortcutActions.NavigateBackwards ) ),
			disabled: !history.CanGoBack ) )
			history.GoBack( appScope );

		if ( gui.IconButton(
			Icons.ArrowRight,
			new Tooltip( UiText.Forward, appScope.Shortcuts.Primary( ShortcutActions.NavigateForward ) ),
			disabled: !history.CanGoForward ) )
			history.GoForward( appScope );
	}

	/// <summary>
	///     Logged-out users get no avatar.
	/// </summary>
	public static void DrawUserAvatar( Gui gui, AppScope appScope )
	{
		if ( appScope.CurrentUser is not {} me )
			return;

		using ( gui.Node()
			.Name( "user-avatar" )
			.Width( 30f )
			.Height( 30f )
			.ContentAlign( 0.5f )
			.Enter() )
		{
			// The name is read as a span each frame. The cached string is rebuilt only when the
			// characters differ, so the tooltip does not allocate a new string every frame.
			ReadOnlySpan<char> nameSpan = me.DbSession.GetStringFldValueForFrame( me.ObjId, Torridor.DirectoryModel.Entities.User.Fields.Name );

			Avatar avatar = ScopedGui.Current.GetObj < Avatar > ();
			if ( !nameSpan.SequenceEqual( avatar.Name.AsSpan() ) )
				avatar.Name = nameSpan.ToString();

			Interactable interactable = gui.CurrentNode.GetInteractable();

			if ( interactable.OnHover() )
				gui.DrawSdCircle( gui.CurrentNode.Rect.Center, 17f )
					.SolidColor( Colors.SurfaceHover );

			gui.DrawUserBadge( me.ObjId, nameSpan, 30f );
			gui.AddTooltip( gui.CurrentNode, new Tooltip( avatar.Name ) );

			if ( interactable.OnClick() )
				OpenAvatarMenu( gui, appScope );
		}
	}

	/// <summary>
	/// Draws a 30 badge next to a name column. An empty detail returns early and leaves only the
	/// name; the using block still closes the column node.
	/// </summary>
	public static void DrawPerson( Gui gui, Guid userId, string name, string detail )
	{
		gui.DrawUserBadge( userId, name, 30f );

		using ( gui.Node()
			.Width( Size.Expand() )
			.Gap( 2f )
			.Enter() )
		{
			gui.SetTextFont( Fonts.FontMedium );
			gui.DrawText( name );

			if ( detail.Length == 0 )
				return;

			gui.SetTextFont( Fonts.FontRegular );
			gui.SetTextSize( 12f );
			gui.SetTextColor( Colors.TextMuted );
			gui.DrawText( detail );
		}
	}

	private static void OpenAvatarMenu( Gui gui, AppScope appScope )
	{
		gui.OpenContextMenu( gui.CurrentNode, false, menu =>
		{
			// The signed-in account shows as a disabled item with a check. Any other saved account
			// switches to that account, and Add account passes null to SwitchAccount.
			Guid? currentAccountId = appScope.Directory.Account?.AccountId;

			foreach ( SavedAccount account in appScope.Directory.SavedAccounts() )
				if ( account.AccountId == currentAccountId )
					menu.AddDisabled( account.Name, Icons.Check, UiText.SignedIn );
				else
					menu.Add( account.Name, Icons.None, () => appScope.SwitchAccount( account ) );

			menu.Add( UiText.AddAccount, Icons.Plus, () => appScope.SwitchAccount( null ) );
			menu.Separator();
			menu.Add( UiText.Settings, Icons.Settings, () => UserSettingsDialog.Open( appScope, UserSettingsPage.General ) );
			menu.Add( UiText.LogOut, Icons.Locked, appScope.Logout );
		} );
	}

	/// <summary>Tracks a user's name, so the avatar tooltip updates when the name changes.</summary>
	private sealed class Avatar
	{
		public string Name = "";
	}
}
