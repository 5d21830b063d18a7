namespace Torridor.Data;

/// <summary>
/// A non-durable store of blobs.
/// </summary>
internal interface IBlobCache
{
    /// <summary>
    /// Gives null when the blob is not cached, which is a normal answer for a non-durable store.
    /// </summary>
    Task<byte[]?> TryReadAsync(BlobKey key, CancellationToken cancellationToken = default);

    Task WriteAsync(BlobKey key, byte[] data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes one blob.
    /// </summary>
    void Delete(BlobKey key);
}
