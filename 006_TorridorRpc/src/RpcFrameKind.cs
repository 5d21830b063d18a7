namespace Torridor.Rpc;

enum RpcFrameKind : byte
{
    /// <summary>
    /// Explicit values fix the wire byte for each kind, so existing members must not be renumbered.
    /// </summary>
    Init = 0,
    /// <summary>The same kind as <see cref="Init"/>: the frame carries the sender's protocol version.</summary>
    InitVersion = Init,
    Request = 1,
    Notification = 2,
    Response = 3,
    /// <summary>A request to a plugin: the method name, the plugin's build number, then its raw argument bytes.</summary>
    Plugin = 4,
}
