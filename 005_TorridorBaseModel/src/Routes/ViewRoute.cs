using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

/// <summary>Saved view, identified by its view id.</summary>
public sealed record ViewRoute([RouteObject] Guid ViewId) : IRoute
{
    /// <summary>Canonical path segment used by both producers and consumers.</summary>
    public static string Path => "view";
}
