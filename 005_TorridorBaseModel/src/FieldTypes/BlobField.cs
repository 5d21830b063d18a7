/*
 * Describes a file field whose stored value is a packed BlobHandle, read back through BlobHandle's
 * accessors for id, size, dimensions and media type. The optional parameter is JSON naming the
 * accepted media types. The constructor parses it once into AcceptedTypes and OnlyImages, and
 * Validate checks each stored handle's media type against that list through Accepts. WriteJson and
 * ReadJson convert between the packed bytes and an object with id, size, mediaType and, for
 * images, width and height; ValueSchema describes that same object. An empty value means no file:
 * null in JSON, "" as a string, no referenced file ids, and validation passes.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Localization;
using Torridor.BaseModel.Values;

namespace Torridor.BaseModel.FieldTypes;

/// <summary>
/// A file field: the client uploads the file to the blob storage and writes its handle. The field holds the
/// file's id, size, media type and, for an image, its dimensions.
/// </summary>
public class BlobField : IFieldType, IValidatedFieldType
{
    /// <summary>
    /// IncludeFields is needed because Parameter holds AcceptedTypes as a public field, which the
    /// serializer skips by default.
    /// </summary>
    static readonly JsonSerializerOptions ParameterJsonOptions = new(){ IncludeFields = true };
    public readonly string[] AcceptedTypes;
    public readonly bool OnlyImages;

    public BlobField() => AcceptedTypes = [];

    public BlobField(string param)
    {
        // A JSON null parameter, or a null list inside it, leaves an empty array, and an empty
        // array accepts every media type.
        AcceptedTypes = JsonSerializer.Deserialize<Parameter>(param, ParameterJsonOptions)?.AcceptedTypes ?? [];
        OnlyImages = AcceptedTypes.Length > 0 && AcceptedTypes.All(x => x.StartsWith("image/", StringComparison.Ordinal));
    }

    /// <summary>The field type's parameter: {"AcceptedTypes": ["image/*", ...]}.</summary>
    public static string SerializeParameter(string[] acceptedTypes) =>
        JsonSerializer.Serialize(new Parameter{ AcceptedTypes = acceptedTypes }, ParameterJsonOptions);

    /// <summary>Whether a media type is accepted; an empty list accepts all. An entry ending in "/*" accepts all of a major type.</summary>
    public bool Accepts(ReadOnlySpan<char> mediaType)
    {
        if (AcceptedTypes.Length == 0)
            return true;
        foreach (string accepted in AcceptedTypes)
        {
            if (accepted.EndsWith("/*", StringComparison.Ordinal)
                ? mediaType.StartsWith(accepted.AsSpan(0, accepted.Length - 1))
                : mediaType.SequenceEqual(accepted.AsSpan()))
            {
                return true;
            }
        }
        return false;
    }

    sealed class Parameter
    {
        public string[] AcceptedTypes = [];
    }

    /// <summary>The media type must be accepted.</summary>
    public Text? Validate(ReadOnlySpan<byte> value, DbSession session) =>
        value.Length == 0 || Accepts(BlobHandle.MediaTypeOf(value)) ? null :
            BaseModelText.FileTypeNotAccepted(string.Join(", ", AcceptedTypes), new string(BlobHandle.MediaTypeOf(value)));

    public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) =>
        FieldType.GenerateSimpleProperty(builder, readOnly, "Torridor.BaseModel.Values.BlobHandle", propertyName,
            "DbSession.GetBlobHandleValue(ObjId, Fields." + propertyName + ")",
            "DbSession.SetBlobHandleValue(ObjId, Fields." + propertyName + ", value)");

    /// <summary>
    /// The string form is the file's id only; size, dimensions and media type are dropped.
    /// </summary>
    public string ConvertToString(ReadOnlySpan<byte> value) => value.Length == 0 ? "" : BlobHandle.GuidOf(value).ToString();

    public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
    {
        if (value.Length == 0) { writer.WriteNullValue(); return; }
        writer.WriteStartObject();
        writer.WriteString("id", BlobHandle.GuidOf(value));
        writer.WriteNumber("size", BlobHandle.SizeOf(value));
        // A width of 0 means no dimensions were recorded, so width and height are both left out.
        // ReadJson turns their absence back into 0.
        if (BlobHandle.WidthOf(value) > 0)
        {
            writer.WriteNumber("width", BlobHandle.WidthOf(value));
            writer.WriteNumber("height", BlobHandle.HeightOf(value));
        }
        writer.WriteString("mediaType", BlobHandle.MediaTypeOf(value));
        writer.WriteEndObject();
    }

    public byte[] ReadJson(JsonElement value, ModelCollection model)
    {
        // A missing or wrongly typed id or size, or a mediaType that reads as null, yields the
        // empty value (no file) rather than an error.
        if (value.ValueKind != JsonValueKind.Object ||
            !value.TryGetProperty("id", out JsonElement id) || !id.TryGetGuid(out Guid guid) ||
            !value.TryGetProperty("size", out JsonElement size) || !size.TryGetInt64(out long byteSize) ||
            !value.TryGetProperty("mediaType", out JsonElement mediaType) || mediaType.GetString() is not { } type)
            return [];
        // Width and height are optional; an absent or non-integer value becomes 0.
        int width = value.TryGetProperty("width", out JsonElement w) && w.TryGetInt32(out int jsonWidth) ? jsonWidth : 0;
        int height = value.TryGetProperty("height", out JsonElement h) && h.TryGetInt32(out int jsonHeight) ? jsonHeight : 0;
        return new BlobHandle
        {
            Guid = guid,
            Size = byteSize,
            Width = width,
            Height = height,
            MediaType = type
        }.ToBytes();
    }

    public JsonObject ValueSchema(ModelCollection model) =>
        new()
        {
            ["type"] = "object",
            ["properties"] = new JsonObject
            {
                ["id"] = new JsonObject{ ["type"] = "string", ["format"] = "uuid" },
                ["size"] = new JsonObject{ ["type"] = "integer" },
                ["mediaType"] = new JsonObject{ ["type"] = "string" },
                ["width"] = new JsonObject{ ["type"] = "integer" },
                ["height"] = new JsonObject{ ["type"] = "integer" }
            },
            ["required"] = new JsonArray("id", "size", "mediaType")
        };

    /// <summary>
    /// Every pair compares equal, matching the registration's note that files are not ordered.
    /// </summary>
    public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => 0;

    /// <summary>
    /// Returns the one blob id the value refers to, or none for an empty value.
    /// </summary>
    public Guid[] Files(ReadOnlySpan<byte> value) => value.Length == 0 ? [] : [BlobHandle.GuidOf(value)];
}
