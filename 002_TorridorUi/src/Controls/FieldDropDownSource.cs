using System;
using Torridor.Data.Model;

namespace Torridor.Ui.Controls;

/// <summary>Lists some fields under their names with their types' icons.</summary>
public readonly ref struct FieldDropDownSource(ReadOnlySpan<FieldDefinition> fields) : IDropDownSource<FieldDefinition>
{
	/// <summary>
	/// Kept for Count and the indexer; Describe works from the option alone.
	/// </summary>
	private readonly ReadOnlySpan<FieldDefinition> _fields = fields;

	public int Count => _fields.Length;
	public FieldDefinition this[int index] => _fields[index];

	public GuiControls.DropDownItem Describe(FieldDefinition option) =>
		new(option.Label, option.TypeIcon);
}
