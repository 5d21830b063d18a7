namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Storage for settings, as raw JSON by key.
/// </summary>
public interface ISettingStore
{
    /// <summary>
    /// Changes whenever a setting changes.
    /// </summary>
    long Stamp { get; }

    /// <summary>
    /// The raw JSON at the key, or null when nothing is set there.
    /// </summary>
    string? Get(string key, bool mine);

    /// <summary>
    /// The JSON is stored raw; when mine is set, the setting belongs to the current user instead of
    /// being shared.
    /// </summary>
    void Set(string key, bool mine, string json);
}

/// <summary>
/// The setting store for each scope.
/// </summary>
public interface ISettingStores
{
    /// <summary>
    /// Each scope has its own store, so one key may hold different values in different scopes.
    /// </summary>
    ISettingStore For(SettingScope scope);
}
