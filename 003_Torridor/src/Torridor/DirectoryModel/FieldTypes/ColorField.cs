namespace Torridor.DirectoryModel.FieldTypes;

using System;
using System.Buffers;
using System.Buffers.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

// ---------------------------------------------------------
// ColorField
//   A custom field type of the directory model: an ARGB color, stored as four bytes. The field type
// maps the stored bytes to text and to JSON, parses JSON values back into storage bytes, describes the
// JSON value schema and orders two values against each other. DirectoryFieldTypes registers it with
// the framework under the key "Color".
// ---------------------------------------------------------
internal class ColorField : IFieldType
{
    // ------------------------------------------------------------------ generated code
    // Emits the property for a Color field; its getter reads the value through ColorField.Read.
    public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly)
    {
        // The getter calls the public static Read, so that method must stay public and keep its
        // signature for the emitted code to compile.
        Torridor.Data.Model.FieldType.GenerateSimpleProperty(builder, readOnly, "uint", propertyName, $"Torridor.DirectoryModel.FieldTypes.ColorField.Read(DbSession, ObjId, Fields.{propertyName})");
    }

    // ------------------------------------------------------------------ storage <-> text
    // A color is the four stored bytes read as one number; an empty value reads as 0.
    public string ConvertToString(ReadOnlySpan<byte> value)
    {
        // X8 always gives eight digits, for example 0x00FF00AA prints as #00FF00AA, which matches
        // the pattern in ValueSchema.
        return $"#{Read(value):X8}";
    }

    public static uint Read(DbSession session, Guid objId, Guid fldId)
    {
        // The field bytes are borrowed from the arena scope, so they are read into a uint before
        // the scope is disposed.
        using var scope = session.Arena.Scope();
        return Read(session.GetFldValue(objId, fldId, scope.Arena!));
    }

    // ------------------------------------------------------------------ JSON
    // An empty value is written as null, any other as `#AARRGGBB`. A JSON value that is not a parsable
    // string becomes the empty storage value instead of an exception.
    public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
    {
        if (value.Length == 0)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStringValue(ConvertToString(value));
    }

    public byte[] ReadJson(JsonElement value, ModelCollection model)
    {
        // A null, a number or a string such as "#GG" all give an empty array; an eight-digit value
        // is written in the machine's byte order by BitConverter.
        return value.ValueKind == JsonValueKind.String && TryParse(value.GetString()!, out var color)
            ? BitConverter.GetBytes(color)
            : [];
    }

    public JsonObject ValueSchema(ModelCollection model)
    {
        return new JsonObject
        {
            ["type"] = "string",
            ["pattern"] = "^#[0-9A-Fa-f]{8}$",
        };
    }

    // ------------------------------------------------------------------ ordering
    public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b)
    {
        // Orders by numeric value, so alpha weighs most: #01000000 sorts after #00FFFFFF, and an
        // empty value sorts as 0.
        return Read(a).CompareTo(Read(b));
    }

    // ------------------------------------------------------------------ value helpers
    public static bool TryParse(string text, out uint color)
    {
        // TrimStart drops every leading '#', not only one; the text need not have eight digits, so
        // "#FF" parses as 255.
        return uint.TryParse(text.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out color);
    }

    private static uint Read(ReadOnlySpan<byte> value)
    {
        // MemoryMarshal.Read needs at least four bytes and throws on a shorter, non-empty span.
        return value.Length == 0 ? 0 : MemoryMarshal.Read<uint>(value);
    }
}
