namespace Torridor.Data;

/// <summary>
/// A durable store of blobs.
/// </summary>
internal interface IBlobStore
{
    /// <summary>
    /// Gives null when no blob is stored at the key.
    /// </summary>
    Task<byte[]?> GetAsync(BlobKey key, CancellationToken cancellationToken = default);

    Task PutAsync(BlobKey key, byte[] data, string? contentType = null, CancellationToken cancellationToken = default);
}
