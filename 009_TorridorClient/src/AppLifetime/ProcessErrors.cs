using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime;

/// Catch-all error handlers that log and report errors.
internal static class ProcessErrors
{
    public static void Install(AppScope appScope)
    {
        ClientData.InstallNotifications(appScope.Notifications);
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            // Marked observed so the failure is reported here and not escalated by the runtime.
            e.SetObserved();
            Logging.LogException(e.Exception);
            // Notifications are shown on the UI thread; the inner exception is preferred over the
            // AggregateException wrapper.
            appScope.MainThread.Post(_ => appScope.Notifications.ShowException(UiText.UnobservedTaskFailed, e.Exception.InnerException ?? e.Exception), null);
        };
        // ExceptionObject can be a non-Exception, which then logs as null.
        AppDomain.CurrentDomain.UnhandledException += (_, e) => Logging.LogException(e.ExceptionObject as Exception);
    }
}
