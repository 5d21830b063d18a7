/*
 * Stands in for a field type whose plugin is not loaded, so the model can still hold the field,
 * while every member of the field type interface throws an InvalidOperationException that names
 * the type's key.
 */
using System;
using System.Text.Json;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Data.Model;

/// <summary>
/// The field type of a plugin that is not loaded: every use throws.
/// </summary>
public sealed class UnavailableFieldType : IFieldType
{
	/// <summary>
	/// Kept only to name the field type in the error message.
	/// </summary>
	readonly string _fullKey;

	public UnavailableFieldType(string fullKey)
	{
		_fullKey = fullKey;
	}

	/// <summary>
	/// Builds a fresh exception for each call, which the members throw.
	/// </summary>
	Exception Missing() =>
		new InvalidOperationException($"Field type '{_fullKey}' belongs to a plugin that is not loaded.");

	public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) => throw Missing();

	public string ConvertToString(ReadOnlySpan<byte> value) => throw Missing();

	public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model) => throw Missing();

	public byte[] ReadJson(JsonElement value, ModelCollection model) => throw Missing();

	public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => throw Missing();
}
