using Torridor.Client.Shared;
using System.Net.WebSockets;
using Torridor.Core;
using Torridor.Rpc;

namespace Torridor.Client.AppLifetime;

/// Connects to a remote project host over WebSocket using a one-time token from the
/// directory.
internal sealed class RemoteProjectServer(DirectoryClient directory, Uri directoryUri, string? version = null) : IProjectServer
{
    public async Task<IRpcFrameTransport> Connect(Guid projectId, CancellationToken cancellationToken)
    {
        var token = await directory.WaitForConnectToken(this, projectId, cancellationToken).ConfigureAwait(false);
        var url = new Uri(directoryUri, DirectoryPaths.Connect(projectId));
        var uri = new UriBuilder(url)
        {
            Scheme = directoryUri.Scheme == Uri.UriSchemeHttps ? "wss" : "ws",
            Query = "token=" + Uri.EscapeDataString(token),
        }.Uri;
        var socket = new ClientWebSocket();
        // Needed so the status code and headers are readable in the catch block after a failed
        // handshake.
        socket.Options.CollectHttpResponseDetails = true;
        // Detects a connection dropped without a close handshake (a server crash or
        // network loss), so reads fail promptly instead of blocking indefinitely - and
        // keeps idle connections alive.
        socket.Options.KeepAliveInterval = TimeSpan.FromSeconds(10);
        if (version is not null) socket.Options.SetRequestHeader("Torridor-Version", version);
        try
        {
            await socket.ConnectAsync(uri, cancellationToken).ConfigureAwait(false);
            // A successful handshake clears any earlier version-mismatch report.
            directory.IncompatibleServerVersion = null;
            return new WebSocketFrameTransport(socket);
        }
        catch
        {
            // Only the project directory rejecting our token means the directory
            // connection is stale - `Connect` is also used for per-project connections,
            // which must not keep the directory offline.
            if (projectId == ProjectIds.Meta && socket.HttpStatusCode is System.Net.HttpStatusCode.Unauthorized)
                directory.Rejected();
            // A valid token from an incompatible client (older or newer) is rejected with
            // the server's version, so the client can say exactly which build to get.
            if (version is not null && socket.HttpStatusCode is System.Net.HttpStatusCode.UpgradeRequired)
                directory.IncompatibleServerVersion = socket.HttpResponseHeaders?.GetValueOrDefault("Torridor-Version")?.FirstOrDefault() ?? "";
            // The socket is disposed only on failure; on success the transport takes it over.
            socket.Dispose();
            throw;
        }
    }
}
