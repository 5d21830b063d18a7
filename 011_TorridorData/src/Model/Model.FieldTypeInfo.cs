/*
 * Records that pair a model reference with an optional JSON payload held as raw text, which
 * RawJsonConverter writes as nested JSON rather than a quoted string.
 */
#nullable enable

using System.Text.Json.Serialization;

namespace Torridor.Data.Model;

public sealed record FieldTypeInfo
{
    public required ModelItemRef<FieldType> Ref { get; init; } 
    [JsonConverter(typeof(RawJsonConverter))]
    public string? Data { get; init; }
}

public sealed record ControlInfo
{
    public required WidgetRef Ref { get; init; }
    [JsonConverter(typeof(RawJsonConverter))]
    public string? Data { get; init; }
}
