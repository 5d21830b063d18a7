using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

/// <summary>Dashboard, identified by its dashboard id.</summary>
public sealed record DashboardRoute([RouteObject] Guid DashboardId) : IRoute
{
    /// <summary>Canonical path segment used by both producers and consumers.</summary>
    public static string Path => "dashboard";
}
