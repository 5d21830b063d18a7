using System;
using Torridor.Data.Model;

namespace Torridor.Ui.Controls;

/// <summary>Lists some fields under their names with their types' icons.</summary>
public readonly ref struct FieldDropDownSource(ReadOnlySpan<FieldDefinition> fields) : IDropDownSource<FieldDefinition>
{
	/// <summary>
	/// Kept only for the interface; Describe works from the option alone.
	/// </summary>
	private readonly ReadOnlySpan<FieldDefinition> _fields = fields;

	public GuiControls.DropDownItem Describe(FieldDefinition option) =>
		new(option.Label, option.TypeIcon);
}
