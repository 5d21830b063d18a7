using System.Text.Json.Nodes;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Data.PluginInterfaces;

public interface IFieldType
{
  /// <summary>
  /// Generate TS code that produces and consumes JSON values for this type
  /// </summary>
  void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly);
  /// <summary>
  /// Renders a stored value as text
  /// </summary>
  string ConvertToString(ReadOnlySpan<byte> value);

  /// <summary>
  /// Whatever ReadJson returns should be a byte value that WriteJson can write back out.
  /// </summary>
  void WriteJson(System.Text.Json.Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model);
  byte[] ReadJson(System.Text.Json.JsonElement value, ModelCollection model);

  /// <summary>Orders two stored values.</summary>
  int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b);

  /// <summary>
  /// Field types can generate code that is shared between all user queries.
  /// </summary>
  public void GenerateSharedTypes(SourceBuilder builder) { }

  /// <summary>The values a field of this type may take; open by default.</summary>
  public FieldDomain GetDomain() => default;

  /// <summary>JSON schema of a value of this type; empty by default.</summary>
  public JsonObject ValueSchema(ModelCollection model) => new();
  /// <summary>Whether two stored values denote the same value; compares bytes by default.</summary>
  public bool Equal(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => a.SequenceEqual(b);
  /// <summary>The file ids a stored value references; none by default.</summary>
  public Guid[] Files(ReadOnlySpan<byte> value) => [];
}
/// <summary>An option a field offers: its id, key and display name.
/// </summary>
public readonly record struct FieldOption(Guid Id, string Key, string Name);
