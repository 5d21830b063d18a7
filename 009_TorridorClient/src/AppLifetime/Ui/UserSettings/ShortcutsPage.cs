using System;
using System.Linq;
using RalnoNia;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Commands;
using Torridor.Data.Localization;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.Client.AppLifetime.Ui.UserSettings;

/// <summary>
/// User settings > "Shortcuts": the available commands, their current shortcuts, rebinding, reset to defaults.
/// 
/// Cross-project commands always appear; project-scoped ones only while a project is loaded. A chosen
/// shortcut that is already used elsewhere shows a warning, but isn't reserved - two commands may share one.
/// </summary>
internal sealed class ShortcutsPage( AppScope appScope ) {
	/// <summary>The current command actions, A to Z; refreshed when the project / plugin set changes or the language switches.</summary>
	private ShortcutAction[] _sortedFrom = [];
	private int              _sortedVersion = -1;
	private ShortcutAction[] _sorted        = [];

	/// <summary>
	/// The scope filter's entries: a leading "All" entry, then every scope.
	/// </summary>
	private static readonly ShortcutScope   AllScopes        = new( "All", UiText.AllScopes );
	private static readonly ShortcutScope[] ScopeOptions     = [AllScopes, ..ShortcutScope.All];

	/// <summary>Per <see cref="ScopeOptions"/>: the commands passing the search.</summary>
	private readonly int[]   _scopeCounts   = new int[ScopeOptions.Length];
	private readonly int[]   _shownScopeCounts = ScopeOptions.Select( _ => -1 ).ToArray();
	private          int     _scopeItemsLocVersion = -1;
	private readonly DropDownItem[] _scopeItems = ScopeOptions.Select( ( x, i ) => new DropDownItem( x.Name, null, i != 0 ? 1 : 0, null ) ).ToArray();

	private ShortcutScope? _scope  = null;
	private string         _query  = "";

	/// <summary>A key combination to find - recorded in the bar like in an editor, or <see cref="Shortcut.None"/>.</summary>
	private Shortcut _queryShortcut = Shortcut.None;

	private bool _onlyChanged;
	private bool _onlyConflicts;

	/// <summary>The action whose shortcut is awaiting a key press, or null.</summary>
	private string? _recordingId;

	public bool IsRecording => _recordingId is not null;

	private ShortcutBindings Bindings => appScope.Shortcuts;

	/// <summary>
	/// The comparison is by order as well as content, so the same shortcuts in a different order
	/// still count as changed.
	/// </summary>
	private bool IsChanged( ShortcutAction action ) => !Bindings.Get( action ).AsSpan().SequenceEqual( action.Defaults.AsSpan() );

	/// <summary>The command whose shortcut collides with this one's (a shared shortcut - allowed, but worth flagging), or null.</summary>
	private ShortcutAction? FindConflict( ShortcutAction action ) {
		var shortcuts = Bindings.Get( action );
		// An action is never compared against itself here only if ShortcutActions.Conflict rules
		// that pair out. This check runs once per action, so each frame costs roughly n²
		// comparisons.
		return _sorted.FirstOrDefault( o => ShortcutActions.Conflict( action, shortcuts, o, Bindings.Get( o ) ) );
	}

	private bool MatchesSearch( ShortcutAction action )
		=> action.Name.ToString().Contains( _query, StringComparison.OrdinalIgnoreCase )
		&& ( _queryShortcut.IsNone() || Bindings.Get( action ).Contains( _queryShortcut ) );

	private void Set( ShortcutAction action, Shortcut[] shortcuts ) => Bindings.Set( action, shortcuts );

	/// <summary>
	/// Draws the page: the toolbar above the list of commands.
	/// </summary>
	public void Draw( Gui gui ) {
		// The commands of the current project scope (with the built-in app ones), if a project is open
		// and has fully loaded; otherwise only the cross-project ones.
		var actions = appScope.Project is { IsLoaded: true } project
			? project.PluginScope.CommandRegistry.ShortcutActions
			: ShortcutActions.All;

		// The sorted copy is rebuilt only when the registry hands back a different array or the
		// language changes, because the order follows the localized names. A registry that edits
		// its array in place would not be noticed.
		if ( !ReferenceEquals( actions, _sortedFrom ) || _sortedVersion != Loc.Version ) {
			_sortedFrom    = actions;
			_sortedVersion = Loc.Version;
			_sorted        = actions.OrderBy( x => (string) x.Name, StringComparer.CurrentCultureIgnoreCase ).ToArray();
		}

		using ( gui.Node().Width( Size.Expand() ).MaxWidth( 620 ).Height( Size.Expand() ).Gap( 10 ).Enter() )
		{
			DrawToolbar( gui );
			DrawList( gui );
		}
	}

	/// <summary>The search bar, scope menu and the "only changed / only conflicting" toggles.</summary>
	private void DrawToolbar( Gui gui ) {
		using ( gui.Node().Width( Size.Expand() ).FlowX().Gap( 6 ).ContentAlignY( 0.5f ).Enter() )
		{
			DrawScopeMenu( gui );
			DrawSearch( gui );

			// These totals cover the whole sorted set, not just the rows shown, so a toggle's
			// badge does not change as the search or scope narrows.
			var changed   = 0;
			var conflicts = 0;
			foreach ( var action in _sorted )
			{
				if ( IsChanged( action ) ) changed++;
				if ( FindConflict( action ) is not null ) conflicts++;
			}

			if ( GuiControls.IconButton( gui, Icons.Edit, new Tooltip( UiText.OnlyChangedShortcuts, default ), 22, false, _onlyChanged, changed ) )
				_onlyChanged = !_onlyChanged;
			if ( GuiControls.IconButton( gui, Icons.Warning, new Tooltip( UiText.OnlyConflictingShortcuts, default ), 22, false, _onlyConflicts, conflicts ) )
				_onlyConflicts = !_onlyConflicts;
		}
	}

	/// <summary>
	/// The scope filter: a dropdown with a count per entry - the count of the commands that pass the
	/// search (plus the shortcut to find) and are in this scope.
	/// </summary>
	private void DrawScopeMenu( Gui gui ) {
		// The counts ignore the chosen scope and both toggles, so each entry shows how many
		// commands the search alone leaves in that scope.
		Array.Clear( _scopeCounts );
		if ( _scopeItemsLocVersion != Loc.Version )
		{
			_scopeItemsLocVersion = Loc.Version;
			for ( var i = 0; i < _scopeItems.Length; i++ )
			{
				// DropDownItem is copied out, edited and written back, so it behaves as a value
				// type; changing "row" alone would not reach the array.
				var copy = _scopeItems;
				var row  = _scopeItems[i];
				row = row with { Label = ScopeOptions[i].Name };
				copy[i]   = row;
			}
		}

		foreach ( var action in _sorted )
		{
			if ( !MatchesSearch( action ) ) continue;

			_scopeCounts[0]++;
			// Every action's scope must be one of ShortcutScope.All; otherwise IndexOf returns -1
			// and the increment throws. Entry 0 counts every match, so it equals the sum of the
			// others.
			_scopeCounts[Array.IndexOf( ScopeOptions, action.Scope )]++;
		}

		for ( var i = 0; i < _scopeCounts.Length; i++ )
		{
			// A row's Detail string is rebuilt only when its count differs from the last one
			// shown. The -1 start values make the first draw fill every entry.
			if ( _shownScopeCounts[i] == _scopeCounts[i] ) continue;

			_shownScopeCounts[i] = _scopeCounts[i];
			var copy = _scopeItems;
			var row  = _scopeItems[i];
			row = row with { Detail = _scopeCounts[i].ToString() };
			copy[i]    = row;
		}

		var control = GuiControls.DropDown( gui,
			_scopeItems,
			_scope is null ? 0 : Array.IndexOf( ScopeOptions, _scope ),
			new DropDownOptions { MinWidth = 140, Filter = DropDownFilterMode.OnDemand } );

		// Entry 0 is the "All" option, which is stored as null so no scope filter is applied.
		if ( control.Changed ) _scope = control.Value == 0 ? null : ScopeOptions[control.Value];
	}

	private void DrawSearch( Gui gui ) {
		_query = GuiControls.TextInput( gui, _query, new TextInputOptions
			{ Icon = Icons.Search, Placeholder = UiText.SearchActions, Width = Size.Expand(), MinWidth = 120 } );

		var shortcut = ShortcutControls.ShortcutInput( gui, _queryShortcut, UiText.PressShortcut );

		if ( shortcut.Changed )
		{
			_queryShortcut = shortcut.Value;
			// Consuming the recorded combination keeps it from also running its bound command
			// while the user types it in the search bar.
			if ( !shortcut.Value.IsNone() ) Bindings.Consume( shortcut.Value );
		}
	}

	private void DrawList( Gui gui ) {
		var list     = gui.Node().Width( Size.Expand() ).MaxHeight( Size.Expand() ).MarginTop( 4 );
		using var scope = gui.EnterScrollView( list );

		var any = false;
		foreach ( var action in _sorted )
		{
			if ( _scope is not null && action.Scope != _scope ) continue;
			if ( !MatchesSearch( action ) ) continue;
			if ( _onlyChanged && !IsChanged( action ) ) continue;

			var conflict = FindConflict( action );
			if ( _onlyConflicts && conflict is null ) continue;

			DrawRow( gui, action, conflict );
			any = true;
		}

		// This hint also appears when the list is empty because no commands are available at all.
		if ( !any ) gui.SetTextSize( 13 ).SetTextColor( Colors.TextHint ).DrawText( UiText.NoShortcutsMatch );
	}

	private void DrawRow( Gui gui, ShortcutAction action, ShortcutAction? conflict ) {
		// The data scope keeps the row's ids apart from the other rows'.
		using ( gui.EnterDataScope( action.Id ) )
		using ( gui.Node().Width( Size.Expand() ).MinHeight( 32 ).Padding( 8, 8, 5, 5 ).FlowX().Gap( 12 ).ContentAlignY( 0.5f ).Enter() )
		{
			// Drag is left out so a press on the row counts as a click, which starts recording.
			var row       = gui.CurrentNode.GetInteractable().MakeFocusable( Interactions.All & ~Interactions.Drag );
			var recording = _recordingId == action.Id;
			var hover     = row.OnHover();
			var changed   = IsChanged( action );

			if ( recording ) gui.DrawSdBackgroundRect( 4 ).SolidColor( Colors.AccentFaint );
			else if ( hover ) gui.DrawSdBackgroundRect( 4 ).SolidColor( Colors.SurfaceSubtle );

			if ( recording )
				Record( gui, action, row );
			else if ( row.OnClick( MouseButtons.Left ) ) _recordingId = action.Id;

			using ( gui.Node().Width( Size.Expand() ).FlowX().Gap( 8 ).ContentAlignY( 0.5f ).Enter() )
			{
				gui.SetTextSize( 13 ).SetTextColor( Colors.TextTitle ).DrawText( action.Name );
				gui.SetTextSize( 12 ).SetTextColor( Colors.TextPlaceholder ).DrawText( action.Scope.Name );
			}

			using ( gui.Node().FlowX().Gap( 4 ).ContentAlignY( 0.5f ).Enter() )
			{
				gui.SetTextSize( 12 );

				if ( recording )
				{
					gui.SetTextColor( Colors.TextHint ).DrawText( UiText.PressNewKeysHint );
				}
				else if ( conflict is not null )
				{
					gui.DrawIcon( Icons.Warning, 12, color: null );
					gui.SetTextColor( Colors.WarningText ).DrawText( UiText.AlsoAction( conflict.Name ) );

					if ( changed )
					{
						gui.SetTextColor( Colors.TextHint ).DrawText( " · " );
						DrawResetLink( gui, action );
					}
				}
				else if ( changed )
				{
					gui.SetTextColor( Colors.TextHint ).DrawText( $"{UiText.WasShortcut( DescribeDefaults( action ) )} · " );
					DrawResetLink( gui, action );
				}
				else if ( hover )
				{
					gui.SetTextColor( Colors.TextHint ).DrawText( UiText.ClickToChange );
				}
			}

			using ( gui.Node().FlowX().Gap( 4 ).ContentAlignY( 0.5f ).Enter() )
			{
				if ( recording ) ShortcutControls.DrawHeldKeys( gui );
				else if ( Bindings.Get( action ) is { Length: > 0 } shortcuts )
				{
					var (fill, stroke) = conflict is not null ? (Colors.WarningSubtle, Colors.WarningText)
						: changed ? (Colors.AccentSubtle, Colors.AccentText)
						          : (Colors.SurfaceSubtle, Colors.TextSecondary);
					foreach ( var shortcut in shortcuts )
						ShortcutControls.DrawKeys( gui, shortcut, fill, stroke );
				}
				else gui.SetTextSize( 12 ).SetTextColor( Colors.TextPlaceholder ).DrawText( UiText.NotAssigned );
			}
		}
	}

	/// <summary>The "Reset" action at the end of a changed row's hint.</summary>
	private void DrawResetLink( Gui gui, ShortcutAction action ) {
		using ( gui.Node().Enter() )
		{
			var link = gui.CurrentNode.GetInteractable();
			if ( link.OnHover() ) gui.SetCursor( PgCursor.Hand );

			gui.SetTextColor( Colors.AccentText ).DrawText( UiText.Reset );
			if ( link.OnClick( MouseButtons.Left ) ) Set( action, action.Defaults );
		}
	}

	/// <summary>Reads one key combination for the action being rebound; Esc cancels, Backspace clears.</summary>
	private void Record( Gui gui, ShortcutAction action, Interactable row ) {
		if ( gui.Input.OnKeyDown( Key.Escape ) ) { _recordingId = null; return; }

		if ( gui.Input.OnKeyDown( Key.Backspace ) )
		{
			Set( action, [] );
			_recordingId = null;
			return;
		}

		if ( ShortcutControls.TryCapture( gui, out var shortcut ) )
		{
			// Consumed for the same reason: the pressed combination should not also fire the
			// command it was previously bound to.
			Bindings.Consume( shortcut );
			// The new binding replaces every shortcut the action had, keeping only the one just
			// pressed.
			Set( action, [shortcut] );
			_recordingId = null;
			return;
		}

		// A click outside the row stops recording. A click on the row itself keeps recording
		// going, since the row's own click is what starts it.
		if ( gui.Input.OnMouseDown( MouseButtons.Left ) && !row.OnHover() ) _recordingId = null;
	}

	private static string DescribeDefaults( ShortcutAction action )
		=> action.Defaults.Length == 0 ? UiText.NotAssignedLower : string.Join( ", ", action.Defaults.Select( ShortcutControls.Describe ) );
}
