/*
 * Defines the rebindable keyboard shortcuts, grouped into scopes, and resolves key presses against
 * them. Each ShortcutAction carries its default chords. ShortcutBindings replaces those defaults
 * with any chords stored under the "Shortcuts" setting, keyed by action Id. Callers run BeginPass
 * once per pass, which reloads overrides when the setting instance changes and clears the consumed
 * chords, and then ask IsInvoked for each action. The first action asked about a chord takes it,
 * and later actions sharing that chord stay silent until the next pass. Set writes overrides back,
 * and Conflict lets callers detect chords shared across overlapping scopes.
 */
using RalnoNia;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.DirectoryModel;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.Shared.Commands;

/// <summary>A named group of keyboard shortcuts.</summary>
/// <param name="Id">Unqualified key within the "Shortcuts" setting path.</param>
internal sealed record ShortcutScope(string Id, Text Name) {
    public static readonly ShortcutScope General = new("General", UiText.General);
    public static readonly ShortcutScope Search = new("Search", UiText.Search);
    public static readonly ShortcutScope Table = new("Table", UiText.Table);
    public static readonly ShortcutScope Layout = new("Layout", UiText.LayoutEditing);
    /// <summary>
    /// Holds the four scopes in declaration order; Conflict treats General as overlapping every
    /// other scope.
    /// </summary>
    public static readonly ShortcutScope[] All = [General, Search, Table, Layout];
}

/// <summary>One rebindable keyboard shortcut.</summary>
/// <param name="Id">Key within the "Shortcuts" setting path.</param>
/// <param name="Scope">The scope the shortcut belongs to.</param>
/// <param name="Repeat">Whether the shortcut fires while held rather than once per press.</param>
/// <param name="IsCommand">Whether the command palette may invoke it directly.</param>
internal sealed record ShortcutAction(string Id, Text Name, ShortcutScope Scope,
    Shortcut[] Defaults, bool Repeat = false, bool IsCommand = false);

internal static class ShortcutActions {
    private static Shortcut Keys(Modifiers modifiers, Key key) => Shortcut.Create(modifiers, key);

    /// <summary>
    /// Actions built here get their Id from QualifiedName.Of with "BaseModel" and the member name,
    /// the General scope, and IsCommand true; the actions declared with new below set a literal Id
    /// and all have IsCommand false.
    /// </summary>
    private static ShortcutAction General(string id, Text name, Shortcut[] defaults, bool repeat = false)
        => new(QualifiedName.Of("BaseModel", id), name, ShortcutScope.General, defaults, repeat, IsCommand: true);

    public static readonly ShortcutAction OpenCommandPalette =
        General(nameof(OpenCommandPalette), UiText.OpenCommandPalette, [Keys(Modifiers.Control, Key.P)]);
    public static readonly ShortcutAction CreateObject =
        General(nameof(CreateObject), UiText.CreateObject, [Keys(Modifiers.Control | Modifiers.Shift, Key.C)]);
    public static readonly ShortcutAction SearchObjects =
        General(nameof(SearchObjects), UiText.SearchObjects, [Keys(Modifiers.Control, Key.O)]);

    public static readonly ShortcutAction CloseActiveTab =
        General(nameof(CloseActiveTab), UiText.CloseTab, [Keys(Modifiers.Control, Key.W)]);
    public static readonly ShortcutAction ReopenLastTab =
        General(nameof(ReopenLastTab), UiText.ReopenLastTab, [Keys(Modifiers.Control | Modifiers.Shift, Key.T)]);
    public static readonly ShortcutAction OpenNewTab =
        General(nameof(OpenNewTab), UiText.OpenNewTab, [Keys(Modifiers.Control, Key.T)]);
    /// <summary>
    /// Forward and Back share the Pipe key and differ only by Shift; IsPressed needs the held
    /// modifiers to match exactly, so holding Ctrl+Shift fires only NavigateForward, and the same
    /// split holds for NextTab and PreviousTab.
    /// </summary>
    public static readonly ShortcutAction NavigateForward =
        General(nameof(NavigateForward), UiText.Forward, [Keys(Modifiers.Control | Modifiers.Shift, Key.Pipe)]);
    public static readonly ShortcutAction NavigateBackwards =
        General(nameof(NavigateBackwards), UiText.Back, [Keys(Modifiers.Control, Key.Pipe)]);
    /// <summary>
    /// Tab cycling and panel focus moves pass repeat, so holding the chord keeps firing through
    /// OnKeyDownWithRepeat instead of once per press.
    /// </summary>
    public static readonly ShortcutAction NextTab =
        General(nameof(NextTab), UiText.NextTab, [Keys(Modifiers.Control, Key.Tab)], repeat: true);
    public static readonly ShortcutAction PreviousTab =
        General(nameof(PreviousTab), UiText.PreviousTab, [Keys(Modifiers.Control | Modifiers.Shift, Key.Tab)], repeat: true);

    /// <summary>Moves focus between split panels.</summary>
    public static readonly ShortcutAction FocusPanelLeft =
        General(nameof(FocusPanelLeft), UiText.FocusPanelLeft, [Keys(Modifiers.Alt, Key.LeftArrow)],
            repeat: true);
    public static readonly ShortcutAction FocusPanelRight =
        General(nameof(FocusPanelRight), UiText.FocusPanelRight, [Keys(Modifiers.Alt, Key.RightArrow)],
            repeat: true);
    public static readonly ShortcutAction FocusPanelUp =
        General(nameof(FocusPanelUp), UiText.FocusPanelUp, [Keys(Modifiers.Alt, Key.UpArrow)], repeat: true);
    public static readonly ShortcutAction FocusPanelDown =
        General(nameof(FocusPanelDown), UiText.FocusPanelDown, [Keys(Modifiers.Alt, Key.DownArrow)],
            repeat: true);

    /// <summary>Returns the UI scale factor to 100%.</summary>
    public static readonly ShortcutAction ResetZoom = new("General.ResetZoom", UiText.ResetZoom, ShortcutScope.General,
        [Keys(Modifiers.Control, Key.R)], IsCommand: false);

    public static readonly ShortcutAction FocusSearch =
        new("Search.FocusSearch", UiText.FocusSearch, ShortcutScope.Search, [Keys(Modifiers.Control, Key.F)], IsCommand: false);

    /// <summary>
    /// F3 with no modifier still fires while a text field is active, because IsPressed exempts
    /// function keys from the text-input rule.
    /// </summary>
    public static readonly ShortcutAction NextResult =
        new("Search.NextResult", UiText.NextResult, ShortcutScope.Search, [Keys(Modifiers.None, Key.F3)], Repeat: true);
    public static readonly ShortcutAction PreviousResult =
        new("Search.PreviousResult", UiText.PreviousResult, ShortcutScope.Search, [Keys(Modifiers.Shift, Key.F3)], Repeat: true);
    public static readonly ShortcutAction OpenResultInNewTab =
        new("Search.OpenResultInNewTab", UiText.OpenResultInNewTab, ShortcutScope.Search, [Keys(Modifiers.Control, Key.Enter)]);

    /// <summary>
    /// Spacebar and Delete carry no Control or Alt and are not function keys, so IsPressed ignores
    /// them while text input is active; typing a space or deleting text therefore does not toggle
    /// the preview or remove a block.
    /// </summary>
    public static readonly ShortcutAction TogglePreview =
        new("Table.TogglePreview", UiText.TogglePreview, ShortcutScope.Table, [Keys(Modifiers.None, Key.Spacebar)],
            IsCommand: false);

    public static readonly ShortcutAction RemoveSelection =
        new("Layout.RemoveSelection", UiText.RemoveSelectedBlock, ShortcutScope.Layout, [Keys(Modifiers.None, Key.Delete)],
            IsCommand: false);

    /// <summary>
    /// Lists each action declared above, 21 in all, for callers that enumerate them.
    /// </summary>
    public static readonly ShortcutAction[] All =
    [
        OpenCommandPalette, CreateObject, SearchObjects, CloseActiveTab, ReopenLastTab, OpenNewTab,
        NavigateForward, NavigateBackwards, NextTab, PreviousTab,
        FocusPanelLeft, FocusPanelRight, FocusPanelUp, FocusPanelDown, ResetZoom,
        FocusSearch, NextResult, PreviousResult, OpenResultInNewTab,
        TogglePreview, RemoveSelection,
    ];

    /// <summary>Whether two actions share a chord in overlapping scopes: the same scope, or either is general.</summary>
    public static bool Conflict(ShortcutAction a, Shortcut[] aShortcuts, ShortcutAction b, Shortcut[] bShortcuts) {
        // An action never conflicts with itself.
        if (a == b) return false;
        // Example: a Search action and a Table action never conflict, but ResetZoom's Ctrl+R,
        // being General, would conflict with a Table action bound to Ctrl+R.
        if (a.Scope != b.Scope && a.Scope != ShortcutScope.General && b.Scope != ShortcutScope.General) return false;
        // One shared chord is enough, and the order within the arrays does not matter.
        foreach (var shortcut in aShortcuts)
            if (bShortcuts.Contains(shortcut)) return true;
        return false;
    }
}

/// <summary>Resolves <see cref="ShortcutActions"/> against the stored "Shortcuts" settings. A chord that fires is
/// consumed for the rest of the pass.</summary>
internal sealed class ShortcutBindings {
    /// <summary>
    /// Maps each action Id to the parsed chords from the stored setting; an entry here replaces
    /// that action's defaults entirely.
    /// </summary>
    private readonly Dictionary<string, Shortcut[]> _overrides = new();
    private readonly List<Shortcut> _consumed = new();
    /// <summary>
    /// Holds the setting instance the overrides were parsed from, compared by reference to skip
    /// reparsing.
    /// </summary>
    private Dictionary<string, string[]>? _stored;

    public Shortcut[] Get(ShortcutAction action)
        => _overrides.TryGetValue(action.Id, out var shortcuts) ? shortcuts : action.Defaults;

    /// <summary>
    /// Returns default when the action has no chords, for instance when every stored chord failed
    /// to parse.
    /// </summary>
    public Shortcut Primary(ShortcutAction action) => Get(action) is [var first, ..] ? first : default;

    public void BeginPass() {
        _consumed.Clear();
        var stored = ClientData.GetSetting<Dictionary<string, string[]>>(DirectoryModelSettings.Shortcuts);
        if (ReferenceEquals(stored, _stored)) return;
        _stored = stored;
        _overrides.Clear();
        // A stored chord that TryParse rejects is dropped; if all of an action's chords are
        // rejected, the override becomes an empty array and the action is left unbound instead of
        // falling back to its defaults.
        foreach (var (key, chords) in stored ?? []) {
            var parsed = new List<Shortcut>();
            var shortcut = default(Shortcut);
            foreach (var chord in chords)
                if (Shortcut.TryParse(chord, out shortcut)) parsed.Add(shortcut);
            _overrides[key] = parsed.ToArray();
        }
    }

    /// <summary>Marks a chord as used for the rest of the pass, so no other action fires on it.</summary>
    public void Consume(Shortcut shortcut) => _consumed.Add(shortcut);

    public bool IsInvoked(Gui gui, ShortcutAction action) {
        foreach (var shortcut in Get(action)) {
            // A chord already taken this pass, by Consume or by an earlier IsInvoked, cannot fire
            // a second action.
            if (_consumed.Contains(shortcut)) continue;
            if (!IsPressed(gui, shortcut, action.Repeat)) continue;
            _consumed.Add(shortcut);
            return true;
        }
        return false;
    }

    /// <summary>The modifiers currently held.</summary>
    public static Modifiers HeldModifiers(Gui gui) {
        var input = gui.Input;
        var held = Modifiers.None;
        if (input.OnControlHold()) held |= Modifiers.Control;
        if (input.OnShiftHold()) held |= Modifiers.Shift;
        if (input.OnAltHold()) held |= Modifiers.Alt;
        return held;
    }

    private static bool IsPressed(Gui gui, Shortcut shortcut, bool repeat) {
        // Modifiers must match exactly: with Ctrl and Shift held, a Ctrl+T chord does not fire,
        // which keeps OpenNewTab and ReopenLastTab apart.
        if (HeldModifiers(gui) != shortcut.Modifiers) return false;
        // While text input is active, only chords that use Control or Alt, or that sit on a
        // function key, get through, so plain and Shift-only keys are left to the text field.
        if (gui.State.TextInputActive
            && (shortcut.Modifiers & (Modifiers.Control | Modifiers.Alt)) == 0 && !IsFunctionKey(shortcut.Key)) return false;
        return repeat ? gui.Input.OnKeyDownWithRepeat(shortcut.Key) : gui.Input.OnKeyDown(shortcut.Key);
    }

    /// <summary>
    /// Relies on F1 through F24 forming one contiguous range in Key.
    /// </summary>
    public static bool IsFunctionKey(Key key) => key is >= Key.F1 and <= Key.F24;

    /// <summary>Stores a chord for an action; setting it back to its unmodified default clears the stored override.</summary>
    public void Set(ShortcutAction action, Shortcut[] shortcuts) {
        // Copies the current setting, which holds the calls since the last BeginPass, instead of
        // editing it, so the instance cached as _stored stays unchanged and the reference check in
        // BeginPass sees new settings.
        var current = ClientData.GetSetting<Dictionary<string, string[]>>(DirectoryModelSettings.Shortcuts);
        var stored = current is null ? new Dictionary<string, string[]>() : new Dictionary<string, string[]>(current);
        // The comparison is element by element and in order; an empty array differs from any
        // non-empty defaults and is stored, which unbinds the action once BeginPass reparses it.
        if (shortcuts.AsSpan().SequenceEqual(action.Defaults)) stored.Remove(action.Id);
        else stored[action.Id] = shortcuts.Select(x => x.ToString()).ToArray();
        // Chords are stored as their ToString text, which BeginPass reads back through
        // Shortcut.TryParse.
        ClientData.SetSetting(DirectoryModelSettings.Shortcuts, stored);
    }
}
