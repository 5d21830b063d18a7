using RalnoNia;
using Torridor.Ui.Controls;

namespace Torridor.Ui;

/// <summary>
/// The neutral stand-in drawn where content is not shown - a lock and a short label - carrying
/// its reason as a tooltip. It adopts the ambient font, so it reads together with a word it
/// replaces; a caller showing it alone sets the font first.
/// </summary>
public static class NoAccessChip
{
	/// <summary>
	/// Draws the chip with the standard no-access label and explanation, the way data that is not
	/// visible to the client is marked.
	/// </summary>
	public static void Draw(Gui gui)
	{
		Draw(gui, UiText.NoAccess, UiText.NoAccessToObject);
	}

	/// <summary>
	/// Draws the chip with the specified label and tooltip explanation, the way a definition that
	/// cannot be resolved is marked.
	/// </summary>
	public static void Draw(Gui gui, string label, string explanation)
	{
		// Disposing the entered node closes it, so the tooltip below must be added before scope
		// ends.
		using var node = gui.Node()
			.Height(20.0f)
			.PaddingX(7.0f)
			.FlowX()
			.Gap(4.0f)
			.ContentAlignY(0.5f)
			.Enter();

		gui.DrawSdBackgroundRect(3.0f)
			.SolidColor(Colors.SurfaceSubtle)
			.Stroke(Colors.BorderSubtle, 1.0f);

		// The lock is a font glyph, so the colour passed in is applied.
		gui.DrawIcon(Icons.Locked, 10.0f, Colors.TextMuted);
		gui.SetTextColor(ref Colors.TextMuted);
		gui.DrawText(label);
		// The tooltip is attached to the chip node as a whole, not just its label.
		gui.AddTooltip(gui.CurrentNode, new(explanation));
	}
}
