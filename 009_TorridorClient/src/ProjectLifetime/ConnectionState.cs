namespace Torridor.Client.ProjectLifetime;

/// <summary>Where a project's connection stands; a new sync starts Connecting.</summary>
internal enum ConnectionState
{
    Connecting,
    Open,
    /// <summary>The server refused or the open failed; a retry starts over.</summary>
    Failed,
}
