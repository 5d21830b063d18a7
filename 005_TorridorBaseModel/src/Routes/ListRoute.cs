using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

/// <summary>List mode — renders a query as a list.</summary>
public sealed record ListRoute([RouteQuery] string Query) : IRoute
{
    /// <summary>Canonical path segment used by both producers and consumers.</summary>
    public static string Path => "list";
}
