using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Client.AppLifetime;

/// Browser-style history over the app shell (/app/). Each entry is a (project, tab,
/// panel) view, and every in-UI navigation is recorded. The first view after an arrival,
/// and rapid changes that show the very same panel, replace the current entry instead of
/// adding one.
internal sealed class NavigationHistory
{
    private IHistoryEntries _entries;
    private NavigationLocation? _current;
    /// <summary>
    /// Starts true so the first recorded view replaces the entry instead of adding one.
    /// </summary>
    private bool _replaceNext = true;
    /// <summary>
    /// Negative infinity keeps the one-second same-view window closed until a first change.
    /// </summary>
    private float _changedAt = float.NegativeInfinity;

    public NavigationHistory(IHistoryEntries entries) => _entries = entries;

    public bool CanGoBack => _entries.CanGoBack;
    public bool CanGoForward => _entries.CanGoForward;

    public void GoBack(AppScope app) { _entries.Back(); Arrive(app); }
    public void GoForward(AppScope app) { _entries.Forward(); Arrive(app); }
    /// The last move, reversed.
    public void Return(AppScope app) { _entries.Return(); Arrive(app); }

    public void Record(AppScope app, float now)
    {
        // A pending back/forward arrival is applied instead of recorded, so history navigation
        // never pushes itself.
        if (Arrive(app)) return;
        if (app.CurrentLocation() is not { } now2) return;
        // The same location again only clears the replace flag; the entry stays as is.
        if (now2 == _current)
        {
            _replaceNext = false;
            return;
        }
        var replace = _replaceNext
            || (now < _changedAt + 1 && _current is { } previous && ShowsSameView(app, previous, now2));
        if (replace)
            _entries.Replace(now2, AddressOf(app, now2));
        else
            _entries.Push(now2, AddressOf(app, now2));
        _current = now2;
        _replaceNext = false;
        _changedAt = now;
    }

    private bool Arrive(AppScope app)
    {
        if (_entries.TakeArrival() is not { } arrival)
            return false;
        _current = arrival;
        // The view after an arrival replaces the arrived entry rather than adding after it.
        _replaceNext = true;
        app.GoTo(arrival);
        return true;
    }

    private static bool ShowsSameView(AppScope app, NavigationLocation a, NavigationLocation b)
    {
        if (a.ProjectId != b.ProjectId || a.TabId != b.TabId) return false;
        var project = app.Project;
        // Routes can only be resolved for the loaded project both locations belong to; otherwise
        // the views count as different.
        if (project is not { IsLoaded: true } || a.ProjectId != project.ProjectId)
            return false;
        var (aRoute, aArgs, _) = PanelUri.Target(project.PluginScope.PanelRoutes, a.Uri);
        var (bRoute, bArgs, _) = PanelUri.Target(project.PluginScope.PanelRoutes, b.Uri);
        return aRoute == bRoute && aArgs == bArgs;
    }

    /// The address-bar form of a location: an app-shell view or a project page.
    private static string AddressOf(AppScope app, NavigationLocation location)
    {
        if (location.ProjectId is not { } projectId) return "/app/";
        var project = app.Project;
        var shared = project is { IsLoaded: true }
                  && project.ProjectId == projectId
                  && PanelUri.IsShared(project.PluginScope.PanelRoutes, location.Uri);
        // Panels that aren't shared are addressed as the bare project page.
        return WebLink.ServerRelative(projectId, shared ? location.Uri : "");
    }
}

/// Where the app is: the overview (<see cref="ProjectId"/> null), a project but no tab yet
/// (the plugin screen), or a project/tab/panel - `Uri` an absolute panel uri naming it.
internal readonly record struct NavigationLocation(Guid? ProjectId, Guid TabId, string Uri)
{
    public static NavigationLocation Overview => new(null, Guid.Empty, "");
}
