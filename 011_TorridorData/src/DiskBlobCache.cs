using System.Security.Cryptography;
using System.Text;

namespace Torridor.Data;

/// <summary>
///     An <see cref="IBlobCache"/> that stores the blobs as files in one directory, evicting the
///     least recently accessed files once they exceed a byte limit.
/// </summary>
internal sealed class DiskBlobCache : IBlobCache
{
    private readonly string _directory;
    private readonly long _maxBytes;
    private long _bytes;

    private DiskBlobCache(string directory, long maxBytes)
    {
        _directory = directory;
        _maxBytes = maxBytes;
    }

    /// <summary>
    ///     Opens the cache whose files are located in <paramref name="directory"/> and that holds
    ///     at most <paramref name="maxBytes"/> bytes, clearing what exceeds the limit.
    /// </summary>
    public static DiskBlobCache Open(string directory, long maxBytes)
    {
        var cache = new DiskBlobCache(directory, maxBytes);
        Directory.CreateDirectory(path: directory);
        // The counter starts at zero, so the existing files must be counted before the first write
        // relies on it.
        cache.Sweep();
        return cache;
    }

    public async Task<byte[]?> TryReadAsync(
            BlobKey key,
            CancellationToken cancellationToken = default)
    {
        var path = PathOf(key);
        if (!File.Exists(path: path))
        {
            return default;
        }

        try
        {
            // Write access lets the timestamp be set through this handle. Buffering is off because
            // the whole file is read in one call.
            await using var file = new FileStream(
                    path: path,
                    mode: FileMode.Open,
                    access: FileAccess.ReadWrite,
                    share: FileShare.Read,
                    bufferSize: 0,
                    useAsync: true);
            var data = new byte[file.Length];
            await file.ReadExactlyAsync(buffer: data, cancellationToken);
            // The last write time stands in for the last access time, which Sweep orders by.
            File.SetLastWriteTimeUtc(
                    fileHandle: file.SafeFileHandle, // Keeping it for the LRU deletion.
                    lastWriteTimeUtc: DateTime.UtcNow);
            return data;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return default;
        }
    }

    public async Task WriteAsync(
            BlobKey key,
            byte[] data,
            CancellationToken cancellationToken = default)
    {
        // Publishing by movement keeps the readers to whole blobs.
        // The random name is not the pure function of the key so that it is safe to concurrently
        // write against the same file name through different instances of the cache.
        var path = PathOf(key);
        var tempPath = path + "." + Guid.NewGuid().ToString(format: "N") + ".tmp";
        try
        {
            await File.WriteAllBytesAsync(path: tempPath, bytes: data, cancellationToken);
            // When another writer has already published this key, the move throws, the write is
            // dropped and its bytes are not counted.
            File.Move(sourceFileName: tempPath, destFileName: path, overwrite: false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return;
        }
        finally
        {
            // After a successful move the temp file is gone, so this deletes nothing.
            TryDelete(path: tempPath);
        }

        // Delete does not subtract, so the count can overstate the real size until the next sweep
        // recounts it.
        _bytes += data.Length;
        if (_bytes > _maxBytes)
        {
            Sweep();
        }
    }

    public void Delete(BlobKey key)
    {
        TryDelete(path: PathOf(key));
    }

    /// <summary>
    ///     Recounts the bytes of the files, deleting temp files left over from interrupted writes
    ///     and the least recently accessed files beyond the limit.
    /// </summary>
    private void Sweep()
    {
        _bytes = 0;
        // Newest first, files are kept while they fit. With a limit of 100 and files of 60, 50 and
        // 30, the 50 is deleted and the 30 kept.
        foreach (var file in new DirectoryInfo(path: _directory)
                     .EnumerateFiles()
                     .OrderByDescending(keySelector: static file => file.LastWriteTimeUtc))
        {
            // Hashed names are hex only, so they never end with ".tmp".
            if (file.Name.EndsWith(value: ".tmp", StringComparison.Ordinal)
                    || _bytes + file.Length > _maxBytes)
            {
                TryDelete(path: file.FullName);
            }
            else
            {
                _bytes += file.Length;
            }
        }
    }

    /// <summary>
    ///     Derives the file name that the key is stored with by hashing it, since neither the
    ///     bucket nor the key is guaranteed to be safe for file names.
    /// </summary>
    private string PathOf(BlobKey key)
    {
        var name = Convert.ToHexStringLower(inArray: SHA256.HashData(source: Encoding.UTF8.GetBytes(
                s: key.Bucket + "/" + key.Key)));
        return Path.Combine(path1: _directory, path2: name);
    }

    /// <summary>
    ///     Removes the file if it is there, ignoring I/O and access failures; <see
    ///     cref="File.Delete(string)"/> is already silent when the file is missing.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path: path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }
}
