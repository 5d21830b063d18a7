/*
 * Holds a dispatch result as a callback that turns response metadata into an encoded frame.
 */
using System;
using System.Threading.Tasks;

namespace Torridor.Rpc;

class RpcDispatchResult
{
    /// <summary>
    /// A shared completed task whose callback encodes an empty-array response.
    /// </summary>
    public static readonly Task<RpcDispatchResult> Empty = Task.FromResult(new RpcDispatchResult
    {
        EncodeResponse = metadata => RpcCodec.EncodeEmptyResponse(in metadata)
    });

    public required Func<ResponseMetaData, RpcFrame> EncodeResponse;
}
