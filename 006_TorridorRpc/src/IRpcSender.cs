namespace Torridor.Rpc;

/// <summary>Sends requests, whose results are read back by a reader, and notifications.</summary>
interface IRpcSender
{
    /// <summary>
    /// The frame is handed over to the sender; the reader turns the response bytes into T.
    /// </summary>
    Task<T> SendRequest<T>(string methodName, RpcFrame frame, IRpcResultReader<T> reader);
    void SendNotification(string methodName, RpcFrame frame);
}
