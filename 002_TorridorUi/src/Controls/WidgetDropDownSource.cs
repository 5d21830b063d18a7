using System;

namespace Torridor.Ui.Controls;

/// <summary>Lists some visualization plug-ins under their displayed names with their icons.</summary>
public readonly ref struct WidgetDropDownSource(ReadOnlySpan<WidgetDefinition> widgets) : IDropDownSource<WidgetDefinition>
{
	private readonly ReadOnlySpan<WidgetDefinition> _widgets = widgets;

	public int Count => _widgets.Length;
	public WidgetDefinition this[int index] => _widgets[index];

	/// <summary>
	/// The label and icon are passed as they are, without a fallback.
	/// </summary>
	public GuiControls.DropDownItem Describe(WidgetDefinition option) => new(option.Label, option.Icon);
}
