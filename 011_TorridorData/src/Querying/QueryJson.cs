using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torridor.Data.Querying;

/// <summary>
///     The serializer options for queries: fields as well as properties, in camelCase; null
///     members are omitted; enums are written as their names; members that are not known are
///     rejected.
/// </summary>
internal static class QueryJson
{
    /// <summary>
    /// Unknown members are rejected and out-of-order metadata is allowed, so a misspelt member
    /// fails to read instead of being dropped. The enum converter does not accept numbers, so enums
    /// must be written as their names.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        IncludeFields = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(null, false) },
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        AllowOutOfOrderMetadataProperties = true,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow
    };
}
