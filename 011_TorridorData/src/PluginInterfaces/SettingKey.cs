using System.Text.Json;
using System.Text.Json.Nodes;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A typed handle on one setting: where it lives (its scope picks the store), and the JSON schema its data shape checks against.
/// </summary>
public sealed class SettingKey<T> where T : class
{
    // T is the shape the setting's data is read and written as - a class, since the settings cross JSON and an absent value has to be expressible.

    public readonly string Key;
    public readonly SettingScope Scope;
    public readonly string Description;

    /// <summary>Shipped with the setting's declaration.</summary>
    public readonly bool Prefix;

    // Caches what this value was when its store's stamp was last at _checkedAt: a reload is nothing more than one string comparison until that
    // changes, and the object handed out stays identical while the settings haven't. _json is the stored text last deserialised or set.
    private long _checkedAt;
    private string? _json;
    private T? _value;

    public SettingKey(string key, SettingScope scope, string description = "", bool prefix = false)
    {
        Key = key;
        Scope = scope;
        Description = description;
        Prefix = prefix;
    }

    /// <summary>The same setting under a scoped key. Unprefixed: a suffix extends the key, nothing more.</summary>
    public SettingKey<T> For(string suffix) => new(Key + suffix, Scope, Description);

    /// <summary>This setting's declaration, with the JSON schema of its data shape.</summary>
    public SettingDeclaration Declaration() => new()
    {
        Key = Key,
        Scope = Scope,
        Description = Description,
        Prefix = Prefix,
        DataSchema = JsonSchemas.For(typeof(T), CompactJson.Options).ToJsonString(),
        Data = new TypedJsonShape(typeof(T), CompactJson.Options),
    };

    /// <summary>
    /// Project settings are read and written as shared; every other scope passes true.
    /// </summary>
    private bool Mine => Scope != SettingScope.Project;

    internal T? Get(ISettingStores stores)
    {
        ISettingStore? store = stores.For(Scope);
        if (store is null)
        {
            // a store this host doesn't have
            return null;
        }

        // Same stamp means the store hasn't changed since the last read, so the cached object is
        // handed back without touching the store.
        if (_checkedAt == store.Stamp)
        {
            return _value;
        }

        _checkedAt = store.Stamp;
        string? json = store.Get(Key, Mine);
        // A changed stamp with unchanged text keeps the old object, so callers see the same
        // instance.
        if (json == _json)
        {
            return _value;
        }

        _json = json;
        // A missing setting reads as null.
        _value = json is null ? null : SafeJson.Deserialize<T>(json, CompactJson.Options).Value;
        return _value;
    }

    internal void Set(ISettingStores stores, T? value)
    {
        ISettingStore? store = stores.For(Scope);
        if (store is null)
        {
            // a store this host doesn't have
            return;
        }

        // Cache is updated before writing; _checkedAt stays, so the next Get rereads once the
        // store's stamp moves.
        _value = value;
        _json = value is null ? null : JsonSerializer.Serialize(value, CompactJson.Options);
        store.Set(Key, Mine, _json);
    }
}
