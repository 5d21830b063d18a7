/*
 * Draws the placeholder that an empty tab shows: an icon, a heading and a hint centred in the tab,
 * plus a button that opens the first settings page in this tab's place. Because the panel agrees
 * to be replaced by any URI, whatever opens next in the tab takes it over.
 */
using RalnoNia;
using Torridor.BaseModel.Routes;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels.Settings;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using IPanel=Torridor.Ui.IPanel;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>The panel an empty (new) tab shows.</summary>
internal class NewTabPanel : IPanel
{
	public static readonly string Uri = RouteLinks.Link(new NewTabRoute());

	private ProjectScope _projectScope;

	public NewTabPanel(ProjectScope projectScope)
	{
		_projectScope = projectScope;
	}

	public void DrawGui(Gui gui, bool focused)
	{
		// Centres the block both ways in the tab; the bottom padding below lifts it slightly above
		// the middle.
		gui.CurrentNode.ContentAlign(0.5f);

		using (gui.Node().FlowY().Gap(12).ContentAlignX(0.5f).PaddingBottom(40).Enter())
		{
			Icons.DrawIcon(gui, Icons.OpenNew, 32, Colors.TextMuted);
			using (gui.Node().FlowY().Gap(4).ContentAlignX(0.5f).Enter())
			{
				gui.SetTextFont(Fonts.FontSemiBold);
				gui.SetTextSize(15);
				gui.DrawText(UiText.NewTabsAreEmpty);
				gui.SetTextFont(Fonts.FontRegular);
				gui.SetTextSize(13);
				gui.SetTextColor(Colors.TextSecondary);
				gui.DrawText(UiText.NewTabPageHint);
			}

			if (GuiControls.Button(gui, UiText.ChooseNewTabPage))
			{
				// Opening in place swaps this tab for the first settings page instead of adding a
				// new tab.
				_projectScope.Workspace.Open(SettingsPanel.PageUris[0], OpenMode.InPlace);
			}
		}
	}

	public string GetTitle() => UiText.NewTabTitle;
	public string GetUri() => Uri;

	/// <summary>An empty tab gives way to whatever opens in it.</summary>
	public bool ShowInPlace(string uri) => true;
}
