
/*
 * Bundles a project's sync with the settings manager and autosaver built on it; disposing this
 * disposes only the shared sync it was given.
 */
namespace Torridor.Client.ProjectLifetime;

internal sealed class MetaProject : IDisposable
{
    public readonly ProjectSync Sync;
    public readonly SettingsManager Settings;
    public readonly Autosaver Autosaver;

    public MetaProject(ProjectSync sync, Torridor.Ui.Host.NotificationList notifications)
    {
        Sync = sync;
        Settings = new SettingsManager(sync, SettingsManager.Mine);
        Autosaver = new Autosaver(sync, notifications);
    }

    public void Dispose()
    {
        Sync.Dispose();
    }
}
