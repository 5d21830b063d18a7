/*
 * Lets string properties carry arbitrary JSON that is embedded as a nested value instead of an
 * escaped string. Reading re-serializes the parsed element, so the input's whitespace and
 * formatting are not kept.
 */
#nullable enable

using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torridor.Data.Model;

internal sealed class RawJsonConverter : JsonConverter<string>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType is JsonTokenType.Null) 
            return null;

        using var doc = JsonDocument.ParseValue(ref reader);
        
        // RootElement is still backed by doc, so detach it before disposing.
        return JsonSerializer.Serialize(doc.RootElement);
    }
    
    /// <summary>
    /// Applies the same normalization as Read, giving text the form that deserialization produces.
    /// </summary>
    public static string Canonical(string json)
    {
        using var doc = JsonDocument.Parse(json);
        return JsonSerializer.Serialize(doc.RootElement);
    }

    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
    {
        // Null and empty both become JSON null, so an empty string reads back as null.
        if (string.IsNullOrEmpty(value))
        {
            writer.WriteNullValue();
            return;
        }

        // Invalid JSON throws here rather than being written out.
        using var doc = JsonDocument.Parse(value);
        doc.RootElement.WriteTo(writer);
    }
}
