namespace Torridor.Rpc;

enum RpcFrameKind : byte
{
    /// <summary>
    /// Explicit values fix the wire byte for each kind, so existing members must not be renumbered.
    /// </summary>
    Init = 0,
    Request = 1,
    Notification = 2,
    Response = 3,
}
