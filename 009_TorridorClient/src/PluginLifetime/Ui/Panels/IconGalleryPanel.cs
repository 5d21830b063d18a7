/*
 * Draws a wrapping grid of fixed-width tiles, one for each entry in Icons.All, showing its glyph,
 * its name and its codepoint label.
 */
using RalnoNia;
using Torridor.Data.PluginInterfaces;
using Torridor.BaseModel.Routes;
using Torridor.Ui;
using Torridor.Ui.Controls;
using System.Linq;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>Shows every available icon with its name and unicode codepoint.</summary>
internal class IconGalleryPanel : IPanel {
	public static readonly string Uri = RouteLinks.Link(new IconGalleryRoute());

	/// <summary>Pre-formatted codepoint labels, parallel to <see cref="Icons.All"/>.</summary>
	private static readonly string[] Codepoints = Icons.All.Select(icon => $"U+{(int)icon.Glyph[0]:X4}").ToArray();

	public void DrawGui(Gui gui, bool focused) {
		using var scroll = gui.EnterScrollView(gui.Node(Size.Expand()));
		using (gui.Node(Size.Expand(), Size.Fit).Padding(16).Gap(8).FlowX().Wrap().Enter()) {
			// Index() pairs each icon with its position, which is used to look up its label in
			// Codepoints.
			foreach (var (i, icon) in Icons.All.Index()) {
				using (gui.Node().Width(128).Padding(8, 12).Gap(6).ContentAlignX(0.5f).Enter()) {
					gui.DrawSdBackgroundRect(6).SolidColor(Colors.SurfaceHover);
					gui.DrawIcon(icon.Glyph, 24, Colors.Text);
					gui.SetTextSize(12).SetTextFont(Fonts.FontRegular).SetTextColor(Colors.Text).DrawText(icon.Name);
					gui.SetTextSize(11).SetTextColor(Colors.TextMuted).DrawText(Codepoints[i]);
				}
			}
		}
	}

	public string GetTitle() => $"{UiText.Icons}";
	public string GetUri() => Uri;
	public string GetIcon() => Icons.ViewGallery;
}
