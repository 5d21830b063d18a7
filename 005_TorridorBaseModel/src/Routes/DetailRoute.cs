using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

/// <summary>Detail pane for an individual object.</summary>
public sealed record DetailRoute([RouteObject] Guid ObjId) : IRoute
{
    /// <summary>Canonical path segment used by both producers and consumers.</summary>
    public static string Path => "detail";
}
