namespace Torridor.Client.AppLifetime;

/// <summary>
/// One-shot signal to the app lifetime Update that it is its very first tick: the app just
/// started, before anything has rendered. Posted at scene creation; routing branches on it
/// to kick off the startup restore (the last-open project, when the setting says so).
/// </summary>
/// <param name="OpenLastProject">
/// Whether startup should reopen the last-open project -- the snapshot of its preference taken
/// at the app's (pre-warm) launch, so it matches what the Settings window shows and persists
/// regardless of how late the restore actually fires.
/// </param>
internal sealed record OnStart(bool OpenLastProject);

/// <summary>
/// Posted whenever the UI scale preference changes -- the Settings window's slider or the
/// dev-only Ctrl -/+ tour hotkeys. Routing handles it by clearing the <see cref="Window"/>
/// element's size override (OnResizing re-fits on the next layout tick) and persisting
/// the new value.
/// </summary>
/// <param name="Percent">The new scale percentage (<see cref="UiScaling.MinPercent"/>..<see cref="UiScaling.MaxPercent"/>).</param>
internal sealed record UiScale(int Percent);

/// <summary>
/// Posted by the Settings window's appearance dropdown. Routing promotes the named built-in
/// palette to the resolved theme and persists the choice.
/// </summary>
/// <param name="Name">
/// One of <see cref="Palette.DarkName"/> / <see cref="Palette.LightName"/> /
/// <see cref="Palette.ContrastName"/>.
/// </param>
internal sealed record ThemeChoice(string Name);

/// <summary>
/// Posted when the animation speed preference changes -- the Settings window's slider, or the
/// restore path reading it back at startup. Routing stores it in <see cref="AppState"/> (so
/// window animations scale their durations) and persists it.
/// </summary>
/// <param name="Multiplier">
/// The new speed factor, clamped at the setting's boundary.
/// </param>
internal sealed record AnimationSpeed(float Multiplier);

/// <summary>
/// Posted when the Settings window's language dropdown picks a locale -- the sibling of
/// <see cref="ThemeChoice"/>; routing stores it in <see cref="AppState"/> and persists it,
/// and the restore path posts the same (through its fallback clamp) to apply it at startup.
/// </summary>
/// <param name="Tag">
/// A culture tag known to <see cref="Language.Resolution"/> -- picked from the dropdown, or
/// read back by the restore path and re-checked against the set by its clamp before it applies.
/// </param>
internal sealed record LanguageChoice(string Tag);

/// <summary>
/// Posted by the Help menu's GitHub item with the surface in which it was activated:
/// <c>true</c> in the desktop app, <c>false</c> on the website. Routing opens the repository --
/// the desktop app's own instance spawns the default browser (<see cref="DesktopShell"/>);
/// there is nothing for a website to spawn, so it lets the browser follow the link itself.
/// </summary>
/// <param name="InDesktopApp">Whether the command ran in the desktop app (its window host wired).</param>
internal sealed record OpenLinks(bool InDesktopApp);
