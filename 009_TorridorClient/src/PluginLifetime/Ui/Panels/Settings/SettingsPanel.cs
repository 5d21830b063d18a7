/*
 * Shows the project settings panel: a 200-unit sidebar of page titles on the left and the selected
 * page's content on the right. Clicking a title sets _settingPageKind, which both picks the
 * content drawn in the same frame and decides the panel's URI. The General page is drawn here and
 * edits the new-tab URI setting. Members and Plugins are delegated to page objects created once
 * per panel, so their state survives page switches.
 */
using System;
using System.Linq;
using RalnoNia;
using Torridor.BaseModel.Routes;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.ObjectViews;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using Torridor.BaseModel;
using static Torridor.Ui.UiText;
using static Torridor.Ui.Controls.GuiControls;
using Size = RalnoNia.Size;
using Icons = Torridor.Ui.Icons;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Settings;

internal class SettingsPanel(ProjectScope projectScope, SettingPageKind page = SettingPageKind.General) : IPanel
{
    public static readonly string Uri =
        RouteLinks.Link(new SettingsRoute());

    /// <summary>
    /// Builds one link per SettingPageKind from the lowercased member name, so Plugins yields the
    /// route for "plugins". GetUri indexes this array by the enum's integer value; because
    /// GetValues orders by value, this matches only while the members are numbered 0, 1, 2 and so
    /// on.
    /// </summary>
    public static readonly string[] PageUris = Enum.GetValues<SettingPageKind>()
        .Select(x => RouteLinks.Link(new SettingsRoute(x.ToString().ToLowerInvariant())))
        .ToArray();

    private readonly MembersPage _membersPage = new(projectScope);
    private readonly PluginsPage _pluginsPage = new(projectScope);

    private SettingPageKind _settingPageKind = page;

    public void DrawGui(Gui gui, bool focused)
    {
        using var _ = gui.Node().Width(Size.Expand()).Height(Size.Expand()).FlowX().Enter();
        using (gui.Node().Width(200).Height(Size.Expand()).Gap(2).Padding(10).Enter())
        {
            gui.DrawBackgroundRect(Colors.Surface);
            gui.SetTextColor(Colors.TextTitle);
            DrawPageTitle(gui, General, SettingPageKind.General);
            DrawPageTitle(gui, Members, SettingPageKind.Members);
            DrawPageTitle(gui, Plugins, SettingPageKind.Plugins);
            // Draws a 1-unit divider along the sidebar's right edge, the full height of the
            // sidebar.
            gui.DrawRect(gui.CurrentNode.Rect.RightCenter, 1, gui.CurrentNode.Rect.Height, Colors.Divider);
        }

        using (gui.Node().Width(Size.Expand()).Height(Size.Expand()).Padding(15).Gap(10).Enter())
        {
            switch (_settingPageKind)
            {
                case SettingPageKind.General:
                    DrawGeneral(gui);
                    break;
                case SettingPageKind.Plugins:
                    _pluginsPage.Draw(gui);
                    break;
                case SettingPageKind.Members:
                    _membersPage.Draw(gui);
                    break;

                default:
                    // Any kind not handled above, such as a value cast from an unlisted integer,
                    // throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    private void DrawPageTitle(Gui gui, string name, SettingPageKind kind)
    {
        using var _ = gui.Node()
            .Name("settings-page")
            .Width(Size.Expand())
            .Padding(6, 4)
            .Enter();
        var interactable = gui.CurrentNode.GetInteractable();
        // The selected title keeps its highlight under the mouse; the hover colour applies only to
        // the other titles.
        if (kind == _settingPageKind)
        {
            gui.DrawSdBackgroundRect(5).SolidColor(Colors.Selection);
        }
        else if (interactable.OnHover())
        {
            gui.DrawSdBackgroundRect(5).SolidColor(Colors.SurfaceHover);
        }

        // The sidebar is drawn before the content node, so a click here switches the content
        // within the same frame.
        if (interactable.OnClick(MouseButtons.Left))
        {
            _settingPageKind = kind;
        }

        gui.DrawText(name);
    }

    private LayoutNode LabeledControl(Gui gui, string label)
    {
        using var _ = gui.Node().Width(Size.Expand()).FlowX().Enter();
        using (gui.Node().Width(200).Enter())
        {
            gui.SetTextColor(Colors.TextSecondary);
            gui.DrawText(label);
        }

        // The node is created inside the label row but not entered; the caller enters it to place
        // its control beside the 200-unit label.
        return gui.Node().Width(Size.Expand());
    }

    private void DrawGeneral(Gui gui)
    {
        using var _ = LabeledControl(gui, NewTab).Enter();

        // An unset setting shows as an empty field, with the new-tab panel's URI as the
        // placeholder.
        string currentValue = ClientData.GetSetting(BaseModelSettings.NewTabUri) ?? "";
        var uri = gui.TextInput(currentValue, new GuiControls.TextInputOptions(){Placeholder = NewTabPanel.Uri});
        // Writes the setting only on change, so it is not rewritten every frame.
        if (uri.Changed)
        {
            ClientData.SetSetting(BaseModelSettings.NewTabUri, uri.Value);
        }
    }

    public string GetIcon() => Icons.Settings;

    public string GetTitle() => ProjectSettings;

    public string GetUri() => PageUris[(int)_settingPageKind];
}
