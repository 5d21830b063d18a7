using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

/// <summary>Kanban mode — renders a query as a board.</summary>
public sealed record KanbanRoute([RouteQuery] string Query) : IRoute
{
    /// <summary>Canonical path segment used by both producers and consumers.</summary>
    public static string Path => "kanban";
}
