// A stand-in for the directory and project server, written from the client's calls: object storage
// kept as files, one folder per bucket, in place of the storage service a real server would use.
using System.Runtime.CompilerServices;
using Torridor.Data;

namespace TorridorServer;

internal sealed class FolderObjectStorage(string root) : IObjectStorage
{
    /// <summary>Keys are escaped so that any key is one file name.</summary>
    private string PathOf(string bucket, string key) => Path.Combine(root, Uri.EscapeDataString(bucket), Uri.EscapeDataString(key));

    public async Task<bool> PutAsync(string bucket, string key, Stream data, string? contentType = null, CancellationToken cancellationToken = default)
    {
        string path = PathOf(bucket, key);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        try
        {
            // Create-only, as the store's callers expect: an existing object is not replaced.
            await using var file = new FileStream(path, FileMode.CreateNew);
            await data.CopyToAsync(file, cancellationToken);
            return true;
        }
        catch (IOException) when (File.Exists(path))
        {
            return false;
        }
    }

    public Task<ObjectResult> GetAsync(string bucket, string key, CancellationToken cancellationToken = default)
    {
        var file = new FileInfo(PathOf(bucket, key));
        return Task.FromResult(file.Exists
            ? new ObjectResult { Data = file.OpenRead(), Size = file.Length, LastModified = file.LastWriteTimeUtc }
            : null);
    }

    public Task<bool> ExistsAsync(string bucket, string key, CancellationToken cancellationToken = default) =>
        Task.FromResult(File.Exists(PathOf(bucket, key)));

    public Task DeleteAsync(string bucket, string key, CancellationToken cancellationToken = default)
    {
        File.Delete(PathOf(bucket, key));
        return Task.CompletedTask;
    }

    public async IAsyncEnumerable<ObjectInfo> ListAsync(string bucket, string? prefix = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var folder = new DirectoryInfo(Path.Combine(root, Uri.EscapeDataString(bucket)));
        if (!folder.Exists) yield break;
        foreach (var file in folder.GetFiles().OrderBy(x => Uri.UnescapeDataString(x.Name), StringComparer.Ordinal))
        {
            string key = Uri.UnescapeDataString(file.Name);
            if (prefix is null || key.StartsWith(prefix, StringComparison.Ordinal))
                yield return new ObjectInfo(key, file.Length, file.LastWriteTimeUtc);
        }
        await Task.CompletedTask;
    }
}
