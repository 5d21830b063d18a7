using System.Linq;
using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Client.AppLifetime;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.ProjectLifetime;

/// <summary>
/// Orchestrates the fire-and-forget save from the project editing session to the source.
/// </summary>
internal static class Saver
{
    /// <summary>
    /// Starts a fire-and-forget save of <paramref name="session"/> through the sync of <paramref name="projectScope"/>.
    /// <br/>
    /// Returns immediately; calls <paramref name="onSaveComplete"/> once the save has finished.
    /// false indicates the save did not succeed or threw an exception.
    /// </summary>
    public static void StartSave(
        DbSession session, ProjectScope projectScope, Action<bool>? onSaveComplete = null)
    {
        // Nothing to save returns before any work, and onSaveComplete is never called in that
        // case.
        if (!session.HasChanges())
        {
            return;
        }
        var sync = projectScope.Sync;
        var notifications = projectScope.Notifications;
        ThreadManager.AssertOnMainThread();
        // The body runs on the sync context, so the caller returns before the save starts.
        sync.Context.RunAsync(async () =>
        {
            SaveResult result;
            try
            {
                result = await sync.SaveAsync(session);
            }
            catch (Exception caught)
            {
                // A thrown save reports only the exception message and completes with false,
                // without running the result checks below.
                Logging.LogException(caught);
                notifications.Show(MessageSeverity.Error, UiText.NotSaved, caught.Message);
                onSaveComplete?.Invoke(false);
                return;
            }
            // The checks are exclusive: errors win over staleness, and staleness over dropped
            // entries, so one save raises at most one notification.
            if (result.Errors.Length > 0)
            {
                notifications.Show(
                    MessageSeverity.Error,
                    UiText.ErrorDuringSaving,
                    UiText.ErrorCount(result.Errors.Length),
                    string.Join("\n", result.Errors.Select(x => x.ValidationMessage.Text(session.ModelCollection).ToString())));
                foreach (var error in result.Errors)
                {
                    // The console gets the raw messages, while the notification shows text
                    // resolved against the session's model collection.
                    Console.WriteLine(error.ValidationMessage.Message);
                }
            }
            else if (result.Stale)
            {
                notifications.Show(MessageSeverity.Warning, UiText.NotSaved, UiText.ModelChangedTryAgain);
            }
            else if (result.DroppedEntryCount > 0)
            {
                notifications.Show(
                    MessageSeverity.Warning, UiText.SavedButIncomplete,
                    UiText.EntriesDiscardedByServer(result.DroppedEntryCount));
            }
            // The outcome comes from result.Success; a warning above does not by itself make the
            // reported value false.
            onSaveComplete?.Invoke(result.Success);
        });
    }
}
