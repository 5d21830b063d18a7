using System.Threading.Tasks;
using Torridor.Client.AppLifetime;
using Torridor.Client.PluginLifetime.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Host = Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// Command that opens a selection prompt to choose the app theme. The choice is
/// stored in the client data settings; the "System" choice follows the operating system.
/// </summary>
internal sealed class ChooseThemeCommand : ICommand {
    private ProjectScope projectScope;

    public ChooseThemeCommand(ProjectScope projectScope) {
        this.projectScope = projectScope;
    }

    public string GetTitle() => UiText.Theme;
    public string? IconName => "Settings";

    public async Task Execute() {
        // The list includes a "System" entry, shown under a localized label that follows the
        // operating system.
        var choices = projectScope.AppScope.ThemeNames();
        var theme = await Prompts.PickFromList(
            projectScope,
            UiText.Theme,
            choices,
            toString: x => x == "System" ? UiText.FollowSystem : x,
            toIcon: null);
        // Null means the picker was dismissed, leaving the current theme setting unchanged.
        if (theme is not null) {
            Host.ClientData.SetSetting(AppScope.ThemeSetting, new ThemeChoice(theme));
        }
    }
}
