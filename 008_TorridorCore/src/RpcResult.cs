using MessagePack;
using Torridor.Data.Serialization;
using Torridor.Rpc;

namespace Torridor.Core;

/// <summary>
/// Reads a method's MessagePack result bytes as its result value.
/// </summary>
internal sealed class RpcResult<T> : IRpcResultReader<T>
{
    /// <summary>
    /// One shared instance serves every caller; the reader holds no state, so sharing it is enough.
    /// </summary>
    public static readonly RpcResult<T> Reader = new();

    public T Read(ReadOnlySpan<byte> result) => MessagePackSerializer.Deserialize<T>(result, TorridorSerializer.Options);
}
