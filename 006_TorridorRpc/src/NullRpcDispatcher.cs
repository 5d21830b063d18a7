/*
 * An IRpcDispatcher singleton that decodes no method name into a call.
 */
namespace Torridor.Rpc;

sealed class NullRpcDispatcher : IRpcDispatcher
{
    NullRpcDispatcher()
    {
    }

    public RpcCall? Decode(string methodName, ref SerializerFoundation.ReadOnlySpanReadBuffer reader) => null;

    public static readonly NullRpcDispatcher Instance = new();
}
