/*
 * Converts a string-list field between its stored bytes, display text, JSON and JSON schema,
 * leaving the byte layout itself to StringListEncoding in both directions. An empty byte value is
 * written to JSON as null rather than as an empty array.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes;

internal class StringListField : IFieldType {
  public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) {
    Data.Model.FieldType.GenerateSimpleProperty(builder, readOnly, "string[]", propertyName,
                                           $"DbSession.GetStringListFldValue(ObjId, Fields.{propertyName})",
                                           $"DbSession.SetStringListFldValue(ObjId, Fields.{propertyName}, value)");
  }

  public string ConvertToString(ReadOnlySpan<byte> value) {
    return string.Join(", ", StringListEncoding.Read(value));
  }

  public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model) {
    if (value.Length == 0) {
      writer.WriteNullValue();
    }
    else {
      writer.WriteStartArray();
      foreach (string item in StringListEncoding.Read(value)) writer.WriteStringValue(item);

      writer.WriteEndArray();
    }
  }

  public byte[] ReadJson(JsonElement value, ModelCollection model) {
    // Any JSON that is not an array, null included, becomes an empty value, which WriteJson then
    // writes back as null.
    if (value.ValueKind is not JsonValueKind.Array) return [];

    var items = new List<string>();
    foreach (var element in value.EnumerateArray()) {
      // Elements that are not strings are dropped without error, so ["a", 1, "b"] is stored as two
      // items.
      if (element.ValueKind is JsonValueKind.String) items.Add(element.GetString()!);
    }

    return StringListEncoding.Write(items);
  }

  public JsonObject ValueSchema(ModelCollection model) {
    return new JsonObject() { ["type"] = "array", ["items"] = new JsonObject() { ["type"] = "string" } };
  }

  public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) {
    // Compares the joined display text ordinally, so ["a, b"] and ["a", "b"] both become "a, b"
    // and compare as equal.
    return string.CompareOrdinal(ConvertToString(a), ConvertToString(b));
  }
}
