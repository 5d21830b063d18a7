using System.Threading;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// The client's main thread, and a check that code runs on it.
/// </summary>
internal static class ThreadManager
{
    /// <summary>The client's main thread — it owns the window, the renderer, and every widget the panels mutate.
    /// <see cref="AssertOnMainThread"/> compares <see cref="Thread"/> instances rather than names, so a thread that
    /// merely shares the main thread's name can't pass.</summary>
    public static Thread MainThread => ClientInstance.Current.MainThread;

    /// <summary>Throws when called on any thread other than <see cref="MainThread"/>.</summary>
    public static void AssertOnMainThread()
    {
        Thread current = Thread.CurrentThread;
        // Compares Thread instances, so a thread named like the main thread still fails; the
        // message shows the current thread's name, which may be empty.
        if (current != MainThread) throw new Exception("We should be on the main thread, but are on " + current.Name);
    }
}
