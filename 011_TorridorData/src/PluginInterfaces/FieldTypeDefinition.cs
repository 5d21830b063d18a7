namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Describes a field type a plugin contributes.
/// </summary>
public sealed record FieldTypeDefinition
{
   /// <summary>
   /// The stable name entities reference the field type by — a field's <c>FldType</c>.
   /// </summary>
   public required string Key { get; init; }

   /// <summary>
   /// Name and Icon are optional display metadata. Only Key and Create are required.
   /// </summary>
   public string? Name { get; init; }
   public string? Icon { get; init; }

   /// <summary>Nominal size of one value, in bytes, when known (e.g. GUID = 16, Checkbox = 1).</summary>
   public int SizeInBytes { get; init; }

   /// <summary>
   /// SupportsSorting defaults to false, so a field type is unsortable unless it opts in.
   /// </summary>
   public bool SupportsSorting { get; init; }
   public string? Description { get; init; }

   /// <summary>Create an instance of this field type from a string.</summary>
   public required Func<string, IFieldType> Create { get; init; }
}
