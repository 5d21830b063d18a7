namespace Torridor.Client.PluginLifetime.Ui.Panels.Settings;

/// <summary>
/// The pages of the project settings panel; their names are the links' page segments, and the
/// values run from zero in this order (SettingsPanel.PageUris and the route index by them).
/// </summary>
internal enum SettingPageKind
{
    General,
    Members,
    Plugins,
}
