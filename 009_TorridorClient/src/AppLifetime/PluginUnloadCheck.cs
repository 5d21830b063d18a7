using System.Diagnostics;
using Torridor.Core.Plugins;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime;

/// Plugin assemblies can't unload, so an unloading plugin's context stays alive as long as
/// anything references it. A few GCs after the plugin goes, anything still referenced is
/// reported as a notification.
internal static class PluginUnloadCheck
{
    public static void Watch(AppScope appScope, UnloadingPlugin[] plugins)
    {
        if (plugins.Length == 0) return;
        // Posted so the check runs after the current UI pass has dropped its references.
        appScope.MainThread.Post(_ => Check(appScope, plugins), null);
    }

    private static void Check(AppScope appScope, UnloadingPlugin[] plugins)
    {
        var start = Stopwatch.GetTimestamp();
        var collections = 0;
        // At most four collect-and-finalize rounds; stops early once every context is gone.
        while (collections < 4 && plugins.Any(x => x.Context.IsAlive))
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            collections++;
        }
        Logging.Log(LogFlags.Info, $"Plugin unload check: {collections} collections, {Math.Round(Stopwatch.GetElapsedTime(start).TotalMilliseconds, 1)} ms");
        foreach (var plugin in plugins)
        {
            if (!plugin.Context.IsAlive)
                continue;
            appScope.Notifications.Show(MessageSeverity.Warning, UiText.PluginNotUnloaded, UiText.PluginStillInMemory(plugin.Key), UiText.PluginStillReferenced, null, null);
        }
    }
}
