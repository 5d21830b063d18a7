/*
 * Holds a field id and a filter that round-trips as bytes. OnBeforeSerialize writes the live
 * Filter into FilterData using QueryJson.Options. FilterJson exposes those bytes to
 * System.Text.Json. GetFilter rebuilds the filter lazily through the field's own reader and caches
 * it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using MessagePack;
using Torridor.Data.Model;
using Torridor.Data.Querying;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
public sealed class FieldCriterion : ISearchCriterion, IMessagePackSerializationCallbackReceiver
{
    [Key(0)]
    public Guid FieldId;

    [IgnoreMember]
    [JsonIgnore]
    public ISearchFilter? Filter;

    [Key(1)]
    [JsonIgnore]
    public byte[] FilterData = [];

    [IgnoreMember]
    [JsonPropertyName("filter")]
    public JsonElement? FilterJson
    {
        get
        {
            // Flushes any in-memory Filter first, so the JSON reflects it rather than stale bytes.
            OnBeforeSerialize();
            // Empty FilterData reads back as a null JSON value.
            return FilterData.Length > 0
                ? JsonDocument.Parse(FilterData).RootElement.Clone()
                : null;
        }
        set
        {
            FilterData = value is { } v
                ? JsonSerializer.SerializeToUtf8Bytes(v)
                : [];
            // Drops the cached filter so the next GetFilter reads the new bytes.
            Filter = null;
        }
    }

    public void OnBeforeSerialize()
    {
        if (Filter is not null)
            FilterData = JsonSerializer.SerializeToUtf8Bytes(
                Filter, Filter.GetType(), QueryJson.Options);
    }

    public void OnAfterDeserialize()
    {
        // Lazy: deserialize filter only when GetFilter is called with the FieldDefinition
    }

    /// <summary>
    /// Loads the filter from FilterData using the field's Search.ReadFilter.
    /// </summary>
    public ISearchFilter GetFilter(FieldDefinition field)
    {
        // Once cached, later calls return this same filter whatever field is passed.
        return Filter ??= field.Search.ReadFilter(FilterData);
    }
}
