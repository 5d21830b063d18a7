/*
 * Stores a whole number as the raw bytes of a long, where an empty byte span means unset. Read
 * turns empty into 0, so in comparisons an unset value counts as zero. JSON carries the value as a
 * number and null for unset. Range indexing uses the long itself as the sort key.
 */
using System.Buffers;
using System.Buffers.Text;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;

namespace Torridor.BaseModel.FieldTypes;

internal class IntegerField()
        : IFieldType,
            IRangeIndexedFieldType<long>,
            IRangeSearchableFieldType<long>
{
    public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) =>
        FieldType.GenerateSimpleProperty(
            builder,
            readOnly,
            "long",
            propertyName,
            $"DbSession.GetIntegerFldValue(ObjId, Fields.{propertyName})",
            null
        );

    public string ConvertToString(ReadOnlySpan<byte> value) => Read(value).ToString();

    public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
    {
        if (value.Length == 0)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteNumberValue(Read(value));
    }

    /// <summary>
    /// TryGetInt64 fails for fractional or out-of-range numbers such as 1.5 or 1e20, and those,
    /// like any non-number, become the empty unset value.
    /// </summary>
    public byte[] ReadJson(JsonElement value, ModelCollection model) =>
        value.ValueKind != JsonValueKind.Number || !value.TryGetInt64(out long number) ? [] : FieldJson.Bytes(number);

    public JsonObject ValueSchema(ModelCollection model) => new() { ["type"] = "integer" };

    /// <summary>
    /// An unset value reads as 0, so it sorts between the negative and positive values.
    /// </summary>
    public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => Read(a).CompareTo(Read(b));

    public int IndexKeyLength => 8;

    public void WriteIndexKey(long value, Span<byte> destination) =>
        SortableKey.Write(value, destination);

    private long Read(ReadOnlySpan<byte> value) =>
        value.Length == 0 ? 0 : MemoryMarshal.Read<long>(value);
}
