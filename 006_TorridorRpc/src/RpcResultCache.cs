using System.Runtime.CompilerServices;

namespace Torridor.Rpc;

/// <summary>
/// The results of requests that store theirs, by request id: a request sent again with the same id
/// (after a lost connection) gets the first run's result instead of running twice. The most recent
/// results are kept.
/// </summary>
sealed class RpcResultCache
{
    const int Capacity = 1024;
    readonly Dictionary<Guid, Lazy<Task<RpcDispatchResult>>> _results = new();
    readonly Queue<Guid> _order = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Task<RpcDispatchResult> Run(Guid requestId, Func<Task<RpcDispatchResult>> invoke)
    {
        Lazy<Task<RpcDispatchResult>>? result;
        lock (_results)
        {
            if (!_results.TryGetValue(requestId, out result))
            {
                _results[requestId] = result = new(invoke);
                _order.Enqueue(requestId);
                if (_order.Count > Capacity) _results.Remove(_order.Dequeue());
            }
        }
        return result.Value;
    }
}
