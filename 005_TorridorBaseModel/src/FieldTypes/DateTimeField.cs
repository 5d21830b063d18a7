/*
 * Stores a UTC timestamp as the raw bytes of a DateTime, where an empty byte span means unset.
 * Read turns empty into DateTime.MinValue and resets the Kind of stored bytes to Utc. Incoming
 * JSON and filter bounds are normalised to UTC before they are stored or compared. Display text
 * drops the seconds. JSON uses the round-trip "O" format, and index keys and equality use ticks.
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

internal class DateTimeField()
        : IFieldType,
            IRangeIndexedFieldType<DateTime>,
            IRangeSearchableFieldType<DateTime>
{
    public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) =>
        FieldType.GenerateSimpleProperty(
            builder,
            readOnly,
            "DateTime",
            propertyName,
            $"DbSession.GetDateTimeFldValue(ObjId, Fields.{propertyName})",
            $"DbSession.SetDateTimeFldValue(ObjId, Fields.{propertyName}, value)"
        );

    /// <summary>
    /// MinValue prints as an empty string, so unset and a stored MinValue look the same. Otherwise
    /// the day has no leading zero, the month is abbreviated and the time is 24-hour to the minute.
    /// </summary>
    public string ConvertToString(ReadOnlySpan<byte> value)
    {
        DateTime datetime = Read(value);
        return datetime == DateTime.MinValue
            ? ""
            : datetime.ToString("d MMM yyyy HH:mm 'UTC'", CultureInfo.InvariantCulture);
    }

    public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
    {
        if (value.Length == 0)
        {
            writer.WriteNullValue();
            return;
        }
        // Read marks the value Utc, so the "O" output ends in Z and can be parsed back without
        // changing the instant.
        writer.WriteStringValue(Read(value).ToString("O", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// A string with no offset is taken as UTC, and one with an offset is shifted to UTC:
    /// 12:00+02:00 is stored as 10:00 UTC. A non-string or unparsable text gives the empty unset
    /// value.
    /// </summary>
    public byte[] ReadJson(JsonElement value, ModelCollection model) =>
        value.ValueKind != JsonValueKind.String
            || !DateTime.TryParse(
                value.GetString(),
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out DateTime datetime
            )
            ? []
            : FieldJson.Bytes(datetime);

    public JsonObject ValueSchema(ModelCollection model) =>
        new() { ["type"] = "string", ["format"] = "date-time" };

    // from/to are taken as UTC: a Local one is converted, any other is marked Utc as it
    // stands. The range scan compares the stored ticks raw.
    public ISearchFilter ReadFilter(ReadOnlySpan<byte> json)
    {
        RangeSearchFilter<DateTime> filter = JsonSerializer.Deserialize<RangeSearchFilter<DateTime>>(
            json,
            QueryJson.Options
        )!;
        filter.From = Utc(filter.From);
        filter.To = Utc(filter.To);
        return filter;
    }

    /// <summary>
    /// An Unspecified value is relabelled without moving its clock time, while a Local value is
    /// shifted by the machine's offset.
    /// </summary>
    private static DateTime Utc(DateTime value) =>
        value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);

    public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => Read(a).CompareTo(Read(b));

    /// <summary>
    /// Only ticks are compared, so two stored values that differ only in Kind bits count as equal.
    /// </summary>
    public bool Equal(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => Read(a).Ticks == Read(b).Ticks;

    public int IndexKeyLength => 8;

    /// <summary>
    /// The key comes from Ticks alone, matching the way Equal ignores Kind.
    /// </summary>
    public void WriteIndexKey(DateTime value, Span<byte> destination) =>
        SortableKey.Write(value.Ticks, destination);

    /// <summary>
    /// SpecifyKind overrides whatever Kind the raw bytes carry, so every value read here behaves as
    /// UTC.
    /// </summary>
    private DateTime Read(ReadOnlySpan<byte> value) =>
        value.Length == 0 ? DateTime.MinValue : DateTime.SpecifyKind(MemoryMarshal.Read<DateTime>(value), DateTimeKind.Utc);
}
