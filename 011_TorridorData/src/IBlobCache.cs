namespace Torridor.Data;

/// <summary>
///     A key that identifies a blob in the object storage and in the cache.
/// </summary>
/// <param name="Bucket">
///     The bucket that holds the blob.
/// </param>
/// <param name="Key">
///     The key that the blob is stored with in the object storage.
/// </param>
internal readonly record struct BlobKey(string Bucket, string Key);

/// <summary>
///     A local store of the blobs, backed by a quicker medium than the object storage, typically
///     the files on disk.
/// </summary>
internal interface IBlobCache
{
    /// <summary>
    ///     Reads the bytes of the blob, <see langword="null"/> when the store does not contain
    ///     it. A missing blob is not an error, a failure of reading it is reported as a missing
    ///     blob, the blobs are read through from <see cref="IBlobStore"/> then and the next
    ///     write stores them again.
    /// </summary>
    Task<byte[]?> TryReadAsync(BlobKey key, CancellationToken cancellationToken = default);

    /// <summary>
    ///     Stores the bytes of the blob. The store may clear the blobs afterwards, the blobs are
    ///     never its job to keep. A failure of writing it is not an error, the blobs are
    ///     recoverable from <see cref="IBlobStore"/> anytime.
    /// </summary>
    Task WriteAsync(BlobKey key, byte[] data, CancellationToken cancellationToken = default);

    /// <summary>
    ///     Removes the blob, does nothing when the store does not contain it.
    /// </summary>
    void Delete(BlobKey key);
}
