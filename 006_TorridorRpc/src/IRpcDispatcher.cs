namespace Torridor.Rpc;

/// <summary>Decodes the parameters of a call to the named method into an undispatched call.</summary>
interface IRpcDispatcher
{
    /// <summary>
    /// May return null; the reader advances past the parameters it consumes.
    /// </summary>
    RpcCall? Decode(string methodName, ref SerializerFoundation.ReadOnlySpanReadBuffer reader);
}
