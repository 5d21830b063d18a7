/*
 * Adapts an object-storage backend to whole-blob reads and writes of byte arrays, addressing each
 * blob by the bucket and key of a BlobKey. Reads buffer the entire object into an array sized from
 * the reported size; writes wrap the bytes in a memory stream and turn a refused put into an
 * exception.
 */
using System.Threading;
using System.Threading.Tasks;
using Torridor.Data;

namespace Torridor.Core.ObjectStorage;

/// <summary>
/// The in-process blob store, reading and writing blobs directly through object storage.
/// </summary>
internal sealed class DirectBlobStore : IBlobStore
{
    private IObjectStorage _storage;

    public DirectBlobStore(IObjectStorage storage)
    {
        _storage = storage;
    }

    public async Task<byte[]?> GetAsync(BlobKey key, CancellationToken cancellationToken = default)
    {
        ObjectResult? result = await _storage.GetAsync(key.Bucket, key.Key, cancellationToken);
        // A null result means no object exists under that bucket and key, and the caller gets null
        // rather than an exception.
        if (result is null)
        {
            return null;
        }

        // The buffer is sized from the reported size, and ReadExactlyAsync throws if the stream
        // ends before filling it.
        byte[] data = new byte[result.Size];
        try
        {
            await result.Data.ReadExactlyAsync(data, cancellationToken);
        }
        finally
        {
            // Disposal sits in finally so the storage result is released even when the read fails
            // or is cancelled.
            await result.DisposeAsync();
        }
        return data;
    }

    public async Task PutAsync(BlobKey key, byte[] data, string? contentType = null, CancellationToken cancellationToken = default)
    {
        using MemoryStream stream = new(data);
        // A false return from the storage is reported as the blob already existing.
        if (!await _storage.PutAsync(key.Bucket, key.Key, stream, contentType, cancellationToken))
        {
            throw new InvalidOperationException($"'{key.Bucket}/{key.Key}' already exists. A blob is written once and never replaced.");
        }
    }
}
