using Torridor.Diagnostics;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// The desktop client's own startup work on the main thread.
/// </summary>
internal static class ClientStartup
{
  /// <summary>
  /// The part of the GUI startup that must happen on the window's own thread: which thread
  /// the UI runs on, the synchronization context, and the task scheduler continuations are
  /// posted to.
  /// </summary>
  public static void InitializeApp(RalnoNiaSynchronizationContext syncContext)
  {
    PerfTraceThread.InitializeThisThread("MainThread");
    // Recorded before anything else so later code can tell whether it runs on the window's thread.
    ClientInstance.Current.MainThread = System.Threading.Thread.CurrentThread;
    System.Threading.Thread.CurrentThread.Name = "MainThread";
    Logging.LogFlags = LogFlags.Err;
    // The scheduler below is captured from the current context, so the context must be installed
    // first or continuations would not be posted to this thread.
    System.Threading.SynchronizationContext.SetSynchronizationContext(syncContext);
    ClientInstance.Current.TaskScheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
  }
}
