using System.Runtime.CompilerServices;

namespace Torridor.Rpc;

/// <summary>
/// A request-result cache whose implementation is not part of this build;
/// <see cref="Run"/> always throws.
/// </summary>
sealed class RpcResultCache
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Task<RpcDispatchResult> Run(Guid requestId, Func<Task<RpcDispatchResult>> invoke)
    {
        // Every caller gets this exception; no result is ever cached.
        throw new NotSupportedException("Linked away");
    }
}
