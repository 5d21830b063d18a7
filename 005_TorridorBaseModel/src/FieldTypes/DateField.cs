/*
 * Stores a calendar date as the raw bytes of a DateOnly, where an empty byte span means unset.
 * Every read goes through Read, which turns empty into default(DateOnly). Text and JSON use the
 * exact yyyy-MM-dd form in the invariant culture. Range indexing keys a value by its day number.
 */
using System.Buffers;
using System.Buffers.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;

namespace Torridor.BaseModel.FieldTypes;

internal class DateField()
        : IFieldType,
            IRangeIndexedFieldType<DateOnly>,
            IRangeSearchableFieldType<DateOnly>
{
    /// <summary>
    /// No setter expression is passed, so the generated property only gets a getter call.
    /// </summary>
    public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) =>
        FieldType.GenerateSimpleProperty(
            builder,
            readOnly,
            "DateOnly",
            propertyName,
            $"DbSession.GetDateFldValue(ObjId, Fields.{propertyName})",
            null
        );

    /// <summary>
    /// An empty value reads as default, so it prints as 0001-01-01 here, while WriteJson writes
    /// null for it.
    /// </summary>
    public string ConvertToString(ReadOnlySpan<byte> value) =>
        Read(value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
    {
        if (value.Length == 0)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStringValue(Read(value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The text must match yyyy-MM-dd exactly: a single-digit month or an added time part fails the
    /// parse. Any failure or non-string returns an empty array, which is the unset value.
    /// </summary>
    public byte[] ReadJson(JsonElement value, ModelCollection model) =>
        value.ValueKind != JsonValueKind.String
            || !DateOnly.TryParseExact(
                value.GetString(),
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out DateOnly date
            )
            ? []
            : FieldJson.Bytes(date);

    public JsonObject ValueSchema(ModelCollection model) =>
        new() { ["type"] = "string", ["format"] = "date" };

    /// <summary>
    /// An unset value reads as day 0001-01-01, so it sorts before every real date.
    /// </summary>
    public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => Read(a).CompareTo(Read(b));

    public int IndexKeyLength => 8;

    /// <summary>
    /// The key comes from DayNumber, the count of days since 0001-01-01, so one day later is one
    /// more.
    /// </summary>
    public void WriteIndexKey(DateOnly value, Span<byte> destination) =>
        SortableKey.Write(value.DayNumber, destination);

    private static DateOnly Read(ReadOnlySpan<byte> value) =>
        value.Length == 0 ? default : MemoryMarshal.Read<DateOnly>(value);
}
