using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

/// <summary>Root object view.</summary>
public sealed record ObjectRoute([RouteObject] Guid ObjId) : IRoute
{
    /// <summary>Canonical path segment used by both producers and consumers.</summary>
    public static string Path => "obj";
}
