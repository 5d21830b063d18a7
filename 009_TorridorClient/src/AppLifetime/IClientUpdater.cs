namespace Torridor.Client.AppLifetime;

/// <summary>
/// Brings this app to the build the server runs, where the host can (the update screen shows while
/// the server refuses this build).
/// </summary>
internal interface IClientUpdater
{
    /// <summary>Downloads and starts the server's build; the task gives null, or what went wrong.</summary>
    Task<string?> Update();

    /// <summary>How much of the download has arrived, in percent.</summary>
    int Progress { get; }
}
