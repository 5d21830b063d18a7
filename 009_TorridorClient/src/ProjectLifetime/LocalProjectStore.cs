/*
 * Keeps one project's local key/value data as JSON elements in memory, loaded once from the device
 * store when constructed. Each change rewrites the whole dictionary under a single per-project
 * key, and a failed read or write is shown as an error notification rather than thrown.
 */
using System.Text.Json;
using Torridor.Client.AppLifetime;
using Torridor.Client.Shared;
using Torridor.Ui;
using Host = Torridor.Ui.Host;

namespace Torridor.Client.ProjectLifetime;

internal sealed class LocalProjectStore
{
    private readonly IDeviceStore _store;
    private readonly string _key;
    private readonly Dictionary<string, JsonElement> _values;

    public LocalProjectStore(ProjectScope projectScope, IDeviceStore store)
    {
        _store = store;
        // One stored entry per project id, shared by every key this store holds.
        _key = $"local.{projectScope.ProjectId}.json";
        _values = Read(projectScope, store, _key);
    }

    /// <summary>
    /// A missing key yields the default for T without touching the store.
    /// </summary>
    public T? Get<T>(string key, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> type) =>
        _values.TryGetValue(key, out var value) ? JsonSerializer.Deserialize<T>(value, type) : default;

    public void Set<T>(string key, T value, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> type)
    {
        _values[key] = JsonSerializer.SerializeToElement(value, type);
        Write();
    }

    public void Remove(string key)
    {
        // Removing an absent key writes nothing.
        if (_values.Remove(key))
        {
            Write();
        }
    }

    private void Write()
    {
        string? problem = _store.Write(_key, JsonSerializer.Serialize(_values, ClientJsonContext.Default.DictionaryStringJsonElement));
        if (problem is not null)
        {
            Host.ClientData.Notifications.Show(MessageSeverity.Error, UiText.FailedToWriteFile(_key), problem);
        }
    }

    private static Dictionary<string, JsonElement> Read(ProjectScope projectScope, IDeviceStore store, string key)
    {
        string? text = store.Read(key);
        if (text is null)
        {
            return new Dictionary<string, JsonElement>();
        }
        var (values, problem) = Torridor.Data.SafeJson.Deserialize(text, ClientJsonContext.Default.DictionaryStringJsonElement);
        // Unreadable text is reported and replaced by an empty dictionary, so the next Set
        // overwrites what was stored.
        if (values is null)
        {
            projectScope.Notifications.Show(MessageSeverity.Error, UiText.FailedToRead(key), problem!);
        }
        return values ?? new Dictionary<string, JsonElement>();
    }
}
