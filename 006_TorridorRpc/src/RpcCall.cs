/*
 * A decoded call: its invoker, result-storing flag and optional answer callback.
 */
using System;
using System.Threading.Tasks;


namespace Torridor.Rpc;

readonly record struct RpcCall(
    Func<Task<RpcDispatchResult>> Invoke, bool StoresResult = false, Action<RpcDispatchResult>? Answer = null);
