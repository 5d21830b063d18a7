/*
 * Compares a field against a value using CompareOp. The value is kept as raw UTF-8 JSON bytes for
 * MessagePack and surfaced as a JsonElement for System.Text.Json.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using MessagePack;
using Torridor.Data.Predicates;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
internal sealed class ValueCriterion : ISearchCriterion
{
    [Key(0)]
    public Guid FieldId;

    [Key(1)]
    public CompareOp Op;

    [Key(2)]
    [JsonIgnore]
    public byte[] ValueData = [];

    [IgnoreMember]
    [JsonPropertyName("value")]
    public JsonElement? Value
    {
        // Clone makes the element independent of the parsed JsonDocument; empty bytes read back as
        // null.
        get =>
            ValueData.Length > 0
                ? JsonDocument.Parse(ValueData).RootElement.Clone()
                : null;
        // A null value stores an empty array, which the getter turns back into null.
        set => ValueData = value is { } v ? JsonSerializer.SerializeToUtf8Bytes(v) : [];
    }
}
