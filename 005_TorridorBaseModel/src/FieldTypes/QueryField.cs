/*
 * Stores a query as ObjectQuery's own encoding in UTF-16, while callers exchange it as JSON with
 * keys. WriteJson decodes the stored text, serializes it to a JSON object and passes it to
 * QueryNames.QueryToKeys. ReadJson resolves names in an incoming object, or takes a string as
 * given, then re-encodes it through ObjectQuery. Problem does the validation and is also used by
 * LinkField for query parameters.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.BaseModel.PathLayer;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Predicates;
using Torridor.Data.Querying;

namespace Torridor.BaseModel.FieldTypes
{
    /// <summary>
    /// A query, stored as the <see cref="ObjectQuery" />'s own encoding and written out as JSON with keys.
    /// </summary>
    sealed class QueryField : StringField, IFieldType, IValidatedFieldType
    {
        public override void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
        {
            if (Stored(value) is not {} saved)
            {
                base.WriteJson(writer, value, model);
                return;
            }
            QueryNames.QueryToKeys(model, saved);
            saved.WriteTo(writer);
        }

        public override byte[] ReadJson(JsonElement value, ModelCollection model)
        {
            string json;
            // An object has its names resolved to ids, and a string is taken as it is. Every other
            // kind, null included, stores empty bytes.
            if (value.ValueKind == JsonValueKind.Object)
            {
                var parsed = JsonObject.Create(value)!;
                QueryNames.QueryToIds(model, parsed, out _);
                json = parsed.ToJsonString();
            }
            else if (value.ValueKind == JsonValueKind.String)
                json = value.GetString()!;
            else
                return Array.Empty<byte>();

            // If the JSON does not deserialize into an ObjectQuery, the JSON text itself is
            // stored, and Validate reports the problem later.
            return System.Text.Encoding.Unicode.GetBytes(
                SafeJson.Deserialize<ObjectQuery>(json.AsSpan(), QueryJson.Options).Value?.Encode() ?? json);
        }

        public override JsonObject ValueSchema(ModelCollection model) =>
            JsonSchemas.For(typeof(ObjectQuery), QueryJson.Options);

        /// <summary>
        /// Null for empty bytes, a failed decode or a non-object serialization, in which case
        /// WriteJson falls back to base.
        /// </summary>
        private static JsonObject? Stored(ReadOnlySpan<byte> value) =>
            value.Length > 0 && ObjectQuery.TryDecode(System.Text.Encoding.Unicode.GetString(value)) is {} parsed
            && JsonSerializer.SerializeToNode(parsed, QueryJson.Options) is JsonObject converted
                ? converted
                : null;

        public Text? Validate(ReadOnlySpan<byte> value, DbSession session)
        {
            if (value.Length > 0 && Problem(System.Text.Encoding.Unicode.GetString(value), session) is {} problem)
                return BaseModelText.QueryDoesNotRead(problem);
            return null;
        }

        /// <summary>Why a query's JSON does not read, or <c>null</c> if it does.</summary>
        public static string? Problem(string text, DbSession session)
        {
            // The checks run in order and stop at the first failure: JSON object, known names,
            // query shape, then filter compilation. The type found while resolving names is the
            // one the filter compiles against.
            if (SafeJson.Parse(text).Value is not JsonObject saved)
                return "it is not a JSON object";
            if (QueryNames.QueryToIds(session.ModelCollection, saved, out var type) is {} unknown)
                return unknown;
            var query = SafeJson.Deserialize<ObjectQuery>(text.AsSpan(), QueryJson.Options);
            return query.Value is null ? query.Error ?? "it does not have the shape of a query" :
                   CriterionCompiler.Compile(session, query.Value.Filter, type, null).Error;
        }
    }
}
