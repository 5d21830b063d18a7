using System.Buffers;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Serialization;

namespace Torridor.Data.PluginInterfaces;

/// <summary>One plugin's RPC surface: the dispatcher that calls into it and the factory that creates it for a context.</summary>
internal readonly record struct RpcService(IPluginRpcDispatcher Dispatcher, Func<RpcContext, object> Create);

/// <summary>Marks an interface as a plugin's RPC surface.</summary>
[AttributeUsage(AttributeTargets.Interface)]
public sealed class PluginRpcAttribute : Attribute;

/// <summary>Marks an RPC method as reading rather than changing anything.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ReadAttribute : Attribute;

/// <summary>What an RPC method runs with: opening sessions and saving them belong to the server.</summary>
public abstract class RpcContext
{
    internal RpcContext()
    {
    }

    /// <summary>Opens a session for the request. Disposing it is the caller's to do - usually a using block around the method's work.</summary>
    public abstract DbSession OpenSession(SessionAccess access, bool readOnly = false);

    /// <summary>Saves a session this context opened.</summary>
    public abstract SaveResult Save(DbSession session);
}

/// <summary>
/// Encodes an RPC method's result against the session writing it, and decodes against the session reading it. The methods are synchronous on
/// purpose: a result has to be finished when it's encoded.
/// </summary>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
public sealed class RpcWire
{
    /// <summary>
    /// Filled while encoding through WireWriteBuffer; starts empty for every RpcWire, so one wire
    /// serves one result.
    /// </summary>
    internal List<Guid> Written { get; } = [];

    internal RpcWire(DbSession session, MessagePack.MessagePackSerializerOptions options)
    {
        Session = session;
        Options = options;
    }

    internal DbSession Session { get; }

    public MessagePack.MessagePackSerializerOptions Options { get; }

    /// <summary>Encodes a finished result.</summary>
    public byte[] Encode<T>(Task<T> result)
    {
        // A task still running would make GetResult block the server's single call, so an
        // unfinished result is refused outright.
        if (!result.IsCompleted)
        {
            throw new InvalidOperationException(
                "A plugin RPC method has to finish without waiting: the server runs it in one call.");
        }
        ArrayBufferWriter<byte> buffer = new();
        WireWriteBuffer writer = new(buffer, this);
        // GetResult is only reached on a completed task, so it never blocks; a faulted task
        // rethrows its exception here rather than being encoded.
        MessagePack.MessagePackSerializer.Serialize(ref writer, result.GetAwaiter().GetResult(), Options);
        return buffer.WrittenSpan.ToArray();
    }

    public T Read<T>(ReadOnlySpan<byte> bytes)
    {
        // Decoding goes through the same wire so the reader resolves against this wire's session
        // and options.
        WireReadBuffer reader = new(bytes, this);
        return MessagePack.MessagePackSerializer.Deserialize<WireReadBuffer, T>(ref reader, Options);
    }
}
