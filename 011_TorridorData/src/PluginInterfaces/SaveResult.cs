using MessagePack;
using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// The outcome of a save.
/// </summary>
[MessagePackObject]
public struct SaveResult
{
    /// <summary>
    /// When false, Errors lists what stopped the save.
    /// </summary>
    [Key(0)]
    public bool Success;

    /// <summary>
    /// The errors that stopped the save.
    /// </summary>
    [Key(1)]
    public ValidationError[] Errors;
}
