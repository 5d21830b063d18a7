/*
 * Stores a decimal number as the raw bytes of a System.Decimal, where an empty byte span means
 * unset. Read turns empty into 0m, so for Compare and Equal an unset value is the same as zero.
 * JSON goes out as a number and null for unset. Incoming JSON must be a number that fits in a
 * decimal.
 */
using System.Buffers;
using System.Buffers.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;

namespace Torridor.BaseModel.FieldTypes;

internal class DecimalField()
        : IFieldType,
            IRangeIndexedFieldType<decimal>,
            IRangeSearchableFieldType<decimal>,
            ISearchableFieldType
{
    public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) =>
        FieldType.GenerateSimpleProperty(
            builder,
            readOnly,
            "decimal",
            propertyName,
            $"DbSession.GetDecimalFldValue(ObjId, Fields.{propertyName})",
            null
        );

    /// <summary>
    /// The invariant culture always gives a '.' separator, and the decimal's scale is kept: 1.50m
    /// prints as "1.50".
    /// </summary>
    public string ConvertToString(ReadOnlySpan<byte> value) =>
        Read(value).ToString(CultureInfo.InvariantCulture);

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
    /// A number outside the decimal range, such as 1e30, fails TryGetDecimal and becomes the empty
    /// unset value, as any non-number does.
    /// </summary>
    public byte[] ReadJson(JsonElement value, ModelCollection model) =>
        value.ValueKind != JsonValueKind.Number || !value.TryGetDecimal(out decimal d) ? [] : FieldJson.Bytes(d);

    public JsonObject ValueSchema(ModelCollection model) => new() { ["type"] = "number" };

    public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => Read(a).CompareTo(Read(b));

    /// <summary>
    /// The comparison is numeric, so 1.0m and 1.00m are equal even though their stored bytes differ
    /// in scale.
    /// </summary>
    public bool Equal(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => Read(a) == Read(b);

    public int IndexKeyLength => 24;

    public void WriteIndexKey(decimal value, Span<byte> destination) =>
        SortableKey.Write(value, destination);

    private decimal Read(ReadOnlySpan<byte> value) =>
        value.Length == 0 ? 0m : MemoryMarshal.Read<decimal>(value);
}
