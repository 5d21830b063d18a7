using Torridor.Rpc;

namespace Torridor.Client.Shared;

/// <summary>
/// Where project connections come from: one transport per connection to a project (the metadata
/// project included).
/// </summary>
internal interface IProjectServer
{
    Task<IRpcFrameTransport> Connect(Guid projectId, CancellationToken cancellationToken);
}
