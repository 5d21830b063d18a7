namespace Torridor.Rpc;

/// <summary>Receives trace events.</summary>
interface IRpcObserver
{
    /// <summary>
    /// The event is passed by reference to avoid copying the struct; Frame may point into a pooled
    /// buffer.
    /// </summary>
    void OnEvent(in RpcTraceEvent e);
}
