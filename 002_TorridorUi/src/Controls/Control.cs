/*
 * Bundles what a control returns each frame: value, change flag, interactable and layout node.
 */
using RalnoNia;

namespace Torridor.Ui.Controls;

public struct Control<T>
{
	public required T Value;
	public required bool Changed;
	public required Interactable ValueInteractable;
	public required LayoutNode LayoutNode;

	public static implicit operator T(Control<T> control) => control.Value;
}
