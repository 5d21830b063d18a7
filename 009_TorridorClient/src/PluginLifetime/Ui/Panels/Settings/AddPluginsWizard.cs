/*
 * Runs a one-step wizard where the user picks plugins and installs them into the current project.
 * Install starts the install call through a picker taken from the gui. When that call returns no
 * failure text, the wizard closes. Otherwise the failure text is shown as an error notification.
 */
using Torridor.Client.AppLifetime.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Settings;

internal sealed class AddPluginsWizard : IWizard
{
    private readonly ProjectScope _projectScope;
    private readonly PluginPicker _picker;

    public AddPluginsWizard(ProjectScope projectScope, PluginPicker.Option[] plugins)
    {
        _projectScope = projectScope;
        _picker = new PluginPicker(plugins, true);
    }

    public void Draw(Gui gui, ref Wizard wizard)
    {
        if (!wizard.Step()) return;

        gui.CurrentNode.Padding(0);
        _picker.Draw(gui);

        using (wizard.FooterLeft.Enter())
        {
            gui.SetTextSize(12);
            gui.SetTextColor(Colors.TextMuted);
            gui.DrawText(UiText.PluginsReachEveryoneOnRebuild);
        }

        using (wizard.FooterRight.Enter())
        {
            wizard.CancelButton();
            var picker = gui.GetPicker<string>();

            if (GuiControls.Button(gui, UiText.Install, true, picker.IsOpen(), null, picker.IsOpen()))
            {
                var keys = _picker.SelectedKeys();
                // With nothing selected, Install only closes the wizard and never calls the
                // directory.
                if (keys.Length == 0) wizard.Close = true;
                else picker.Open(ClientData.Run(UiText.InstallPlugins, () => _projectScope.Directory.InstallPlugins(_projectScope.ProjectId, keys)));
            }

            // The picked value is the failure text: null means the install succeeded and the
            // wizard closes, while any other value keeps the wizard open.
            if (picker.TryGetPicked(out string? failed))
            {
                if (failed != null)
                    _projectScope.Notifications.Show(MessageSeverity.Error, UiText.PluginsNotInstalled, failed);
                else wizard.Close = true;
            }
        }
    }
}
