using System.Buffers;
using MessagePack;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;
using Torridor.Data.Querying;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// What one command run produced: a message to show, or an object to open.
/// </summary>
[MessagePackObject]
public struct CommandResult
{
    /// <summary>
    /// Null when there is no message to show.
    /// </summary>
    [Key(0)]
    public string? Message;

    /// <summary>
    /// Guid.Empty when no object is to be opened.
    /// </summary>
    [Key(1)]
    public Guid Open;

    /// <summary>
    /// Set when the command did nothing because one of its checks turned it down, with the reason.
    /// </summary>
    [Key(2)]
    public string? Refusal;
}
