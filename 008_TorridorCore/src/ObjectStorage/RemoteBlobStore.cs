namespace Torridor.Core.ObjectStorage;

using Torridor.Core.Generated;
using Torridor.Data;

/// <summary>
/// Client-side blob store that delegates to server over RPC.
/// </summary>
internal sealed class RemoteBlobStore : IBlobStore
{
  /// <summary>
  /// A factory rather than an instance, so each call uses whatever server connection the factory
  /// returns at that moment.
  /// </summary>
  private Func<IServerProcedures> serverProcedures;

  /// <summary>
  /// Initializes a new instance of the <see cref="RemoteBlobStore"/> class.
  /// </summary>
  /// <param name="serverProcedures">The server RPC interface.</param>
  public RemoteBlobStore(Func<IServerProcedures> serverProcedures)
  {
    this.serverProcedures = serverProcedures;
  }

  /// <inheritdoc />
  public async Task<byte[]?> GetAsync(
    BlobKey key,
    CancellationToken cancellationToken = default)
  {
    var response = await this.serverProcedures().GetBlob(key.Bucket, key.Key);
    // A response that is not found maps to null rather than an exception.
    return response.Found ? response.Data : null;
  }

  /// <inheritdoc />
  public async Task PutAsync(
    BlobKey key,
    byte[] data,
    string? contentType = null,
    CancellationToken cancellationToken = default)
  {
    await this.serverProcedures().PutBlob(key.Bucket, key.Key, data, contentType);
  }
}
