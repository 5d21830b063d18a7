namespace Torridor.Rpc;

/// <summary>
/// Per-side request hooks: BeforeRequest and AfterRequest bracket an outbound request,
/// AfterRequest returning the request's attachment, and OnResponse receives the
/// attachment of an inbound response.
/// </summary>
interface IRpcPipeline
{
    void BeforeRequest();
    /// <summary>
    /// The returned attachment travels with the request on the wire.
    /// </summary>
    byte[] AfterRequest();
    void OnResponse(byte[] attachment);
}
