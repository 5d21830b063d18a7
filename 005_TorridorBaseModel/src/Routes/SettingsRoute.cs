using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

/// <summary>Settings route, optionally naming a settings page.</summary>
public sealed record SettingsRoute(string? Page = null) : IRoute
{
    /// <summary>Canonical path segment used by both producers and consumers.</summary>
    public static string Path => "settings";
}
