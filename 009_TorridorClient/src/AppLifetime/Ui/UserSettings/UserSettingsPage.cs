namespace Torridor.Client.AppLifetime.Ui.UserSettings;

/// <summary>The pages of the user settings dialog, in the order its list shows them.</summary>
internal enum UserSettingsPage
{
    General,
    Account,
    Appearance,
    Shortcuts,
    Network,
    About,
}
