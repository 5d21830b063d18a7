/*
 * Handles a time-of-day field stored as the raw bytes of a TimeOnly. Display text and JSON both
 * use HH:mm:ss in the invariant culture, and the range index keys each value by its tick count. An
 * empty value reads as midnight for display and comparison, but WriteJson writes it as null.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes;

internal class TimeField : IFieldType, IRangeIndexedFieldType<TimeOnly>, IRangeSearchableFieldType<TimeOnly> {
  public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) {
    Data.Model.FieldType.GenerateSimpleProperty(builder, readOnly, "TimeOnly", propertyName,
                                           $"DbSession.GetTimeFldValue(ObjId, Fields.{propertyName})", null);
  }

  public string ConvertToString(ReadOnlySpan<byte> value) {
    return Read(value).ToString("HH:mm:ss", CultureInfo.InvariantCulture);
  }

  public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model) {
    if (value.Length == 0) {
      writer.WriteNullValue();
    }
    else {
      writer.WriteStringValue(Read(value).ToString("HH:mm:ss", CultureInfo.InvariantCulture));
    }
  }

  public byte[] ReadJson(JsonElement value, ModelCollection model) {
    // A non-string or an unparsable string gives empty bytes. "07:30" parses to 07:30:00 and is
    // written back as "07:30:00", and any fractional seconds are lost on output.
    return value.ValueKind is JsonValueKind.String && TimeOnly.TryParse(value.GetString(), CultureInfo.InvariantCulture,
                                                                         DateTimeStyles.None, out var time)
      ? FieldJson.Bytes(time) : [];
  }

  public JsonObject ValueSchema(ModelCollection model) {
    // Seconds are optional here, matching the short forms that ReadJson accepts.
    return new JsonObject() { ["type"] = "string", ["pattern"] = "^[0-9]{2}:[0-9]{2}(:[0-9]{2})?$" };
  }

  public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) {
    return Read(a).CompareTo(Read(b));
  }

  /// <summary>
  /// Eight bytes hold the long tick count, which for a TimeOnly runs from 0 up to just under one
  /// day's 864,000,000,000 ticks.
  /// </summary>
  public int IndexKeyLength => 8;
  public void WriteIndexKey(TimeOnly value, Span<byte> destination) {
    SortableKey.Write(value.Ticks, destination);
  }

  private static TimeOnly Read(ReadOnlySpan<byte> value) {
    // A non-empty value must be at least eight bytes long, or MemoryMarshal.Read throws.
    return value.Length == 0 ? default : MemoryMarshal.Read<TimeOnly>(value);
  }
}
