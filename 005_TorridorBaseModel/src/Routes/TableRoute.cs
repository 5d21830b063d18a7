using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

/// <summary>Table mode — renders a query as a table.</summary>
public sealed record TableRoute([RouteQuery] string Query) : IRoute
{
    /// <summary>Canonical path segment used by both producers and consumers.</summary>
    public static string Path => "table";
}
