/*
 * Wraps System.Text.Json parsing and deserialization so that each call returns a value with a null
 * Error on success, or the exception's message on failure. The Deserialize overloads also catch
 * NotSupportedException, raised for types the serializer cannot handle, and turn a JSON null
 * literal into the error "the JSON is null". The Parse methods instead return a null Value with no
 * error for that input. Exceptions of other types still propagate.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
namespace Torridor.Data;

/// <summary>
/// JSON reading that reports malformed data as a value.
/// </summary>
public static class SafeJson
{
	public static (T? Value, string? Error) Deserialize<T>(string json, JsonTypeInfo<T> typeInfo)
	{
		try
		{
			// For the input "null" the serializer returns null, which becomes (default, "the JSON
			// is null") rather than a success.
			return JsonSerializer.Deserialize(json, typeInfo) is { } value ? (value, null) : (default, "the JSON is null");
		}
		catch (Exception ex) when (ex is JsonException or NotSupportedException)
		{
			return (default, ex.Message);
		}
	}

	public static (JsonNode? Value, string? Error) Parse(string json)
	{
		try
		{
			return (JsonNode.Parse(json), null);
		}
		catch (JsonException ex)
		{
			return (null, ex.Message);
		}
	}

	public static (JsonNode? Value, string? Error) Parse(ReadOnlySpan<byte> utf8Json)
	{
		try
		{
			return (JsonNode.Parse(utf8Json), null);
		}
		catch (JsonException ex)
		{
			return (null, ex.Message);
		}
	}

	/// <summary>
	/// The returned JsonDocument is disposable, and disposing it is left to the caller.
	/// </summary>
	public static (JsonDocument? Value, string? Error) ParseDocument(string json, JsonDocumentOptions options = default)
	{
		try
		{
			return (JsonDocument.Parse(json, options), null);
		}
		catch (JsonException ex)
		{
			return (null, ex.Message);
		}
	}

	public static (T? Value, string? Error) Deserialize<T>(ReadOnlySpan<char> json, JsonSerializerOptions options)
	{
		try
		{
			return JsonSerializer.Deserialize<T>(json, options) is { } value ? (value, null) : (default, "the JSON is null");
		}
		catch (Exception ex) when (ex is JsonException or NotSupportedException)
		{
			return (default, ex.Message);
		}
	}

	public static (object? Value, string? Error) Deserialize(string json, Type type, JsonSerializerOptions options)
	{
		try
		{
			return JsonSerializer.Deserialize(json, type, options) is { } value ? (value, null) : (null, "the JSON is null");
		}
		catch (Exception ex) when (ex is JsonException or NotSupportedException)
		{
			return (null, ex.Message);
		}
	}

	public static (T? Value, string? Error) Deserialize<T>(JsonNode node, JsonSerializerOptions options)
	{
		try
		{
			return JsonSerializer.Deserialize<T>(node, options) is { } value ? (value, null) : (default, "the JSON is null");
		}
		catch (Exception ex) when (ex is JsonException or NotSupportedException)
		{
			return (default, ex.Message);
		}
	}
}
