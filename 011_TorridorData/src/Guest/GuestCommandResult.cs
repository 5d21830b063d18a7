using MessagePack;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Data.Guest;

/// <summary>
/// A command's answer carried across the guest boundary.
/// </summary>
[MessagePackObject]
internal struct GuestCommandResult
{
    /// <summary>
    /// Set when the command could not be run, with the reason.
    /// </summary>
    [Key(0)]
    public string? Unavailable;

    /// <summary>
    /// Meaningful only when Unavailable is null.
    /// </summary>
    [Key(1)]
    public CommandResult Result;
}
