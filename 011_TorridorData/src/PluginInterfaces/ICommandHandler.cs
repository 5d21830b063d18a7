using System.Buffers;
using MessagePack;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Guest;
using Torridor.Data.Querying;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A <see cref="CommandAttribute" />'s action that takes no input.
/// </summary>
public interface ICommandHandler
{
    /// <summary>
    /// Why the command is unavailable for the given objects.
    /// </summary>
    string[] Unavailable(ReadOnlySpan<Guid> objIds);

    /// <summary>
    /// An empty array means available; any entries are the reasons shown for refusing.
    /// </summary>
    CommandResult Run(Guid objId);
}

/// <inheritdoc cref="ICommandHandler" />
/// <typeparam name="TInput">The struct generated over the input entity.</typeparam>
public interface ICommandHandler<in TInput> where TInput : struct, ITransactionObject
{
    /// <inheritdoc cref="ICommandHandler.Unavailable(ReadOnlySpan{Guid})" />
    string[] Unavailable(ReadOnlySpan<Guid> objIds);

    /// <summary>
    /// The input object is built before the call and passed as its generated struct.
    /// </summary>
    CommandResult Run(Guid objId, TInput input);
}
