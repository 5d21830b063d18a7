using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

/// <summary>Gallery mode — renders a query as a gallery.</summary>
public sealed record GalleryRoute([RouteQuery] string Query) : IRoute
{
    /// <summary>Canonical path segment used by both producers and consumers.</summary>
    public static string Path => "gallery";
}
