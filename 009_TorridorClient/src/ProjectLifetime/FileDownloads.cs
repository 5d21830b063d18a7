using System.Linq;

using Torridor.BaseModel;
using Torridor.BaseModel.Values;
using Torridor.Client.AppLifetime;
using Torridor.Data;
using Torridor.Core;
using Torridor.Ui.Host;

namespace Torridor.Client.ProjectLifetime;

/// <summary>
/// The client-side <see cref="IFileStore"/>: each requested file is read from the disk cache
/// when there is one; the misses get their URLs from the server in one [<c>GetFileUrls</c>]
/// call and are downloaded through the directory, and every downloaded file is kept in the disk
/// cache before it's handed back. Requests are batched: every file asked for before the batch
/// runs costs one server call.
/// </summary>
internal sealed class FileDownloads : IFileStore
{
    private readonly IBlobCache? _disk; // null when there's no disk cache
    private readonly IServerProcedures _serverProcedures;
    private readonly DirectoryClient _directory;
    private readonly ScopeSynchronizationContext _context;
    private List<(HeldBlob File, TaskCompletionSource<byte[]?> Result)> _pending = new();

    public FileDownloads(IBlobCache? disk, IServerProcedures serverProcedures,
                         DirectoryClient directory, ScopeSynchronizationContext context)
    {
        _disk = disk;
        _serverProcedures = serverProcedures;
        _directory = directory;
        _context = context;
    }

    public Task<byte[]?> GetAsync(HeldBlob file)
    {
        TaskCompletionSource<byte[]?> result = new();
        _pending.Add((file, result));
        // Only the first request of a batch schedules LoadAsync; later ones join the same list
        // until it runs, so a whole batch costs one server call.
        if (_pending.Count == 1)
        {
            _context.RunAsync(LoadAsync);
        }

        return result.Task;
    }

    public async Task KeepAsync(Guid blob, byte[] data)
    {
        if (_disk != null)
        {
            await _disk.WriteAsync(BlobStore.KeyOf(blob), data);
        }
    }

    /// <summary>
    /// Drains the batch: the disk cache, one read per file, then one [<c>GetFileUrls</c>] for
    /// every miss and the downloads.
    /// </summary>
    private async Task LoadAsync()
    {
        // Yields so that requests made in the same turn join the batch before it's taken.
        await Task.Yield();
        // Swaps in a new list before any await, so requests arriving during the load start a new
        // batch instead of changing this one.
        List<(HeldBlob File, TaskCompletionSource<byte[]?> Result)> batch = _pending;
        _pending = new();
        try
        {
            byte[]?[] cached = await Task.WhenAll(batch.Select(x => ReadCacheAsync(x.File.Blob)));
            List<int> missing = new();
            for (int index = 0; index < batch.Count; index++)
            {
                if (cached[index] is { } data)
                {
                    batch[index].Result.TrySetResult(data);
                }
                else
                {
                    missing.Add(index);
                }
            }

            if (missing.Count == 0)
            {
                return;
            }

            string?[] urls = await _serverProcedures.GetFileUrls(
                missing.Select(index => batch[index].File).ToArray());
            // URLs are matched to misses by position, so a count mismatch would hand files to the
            // wrong requests.
            if (urls.Length != missing.Count)
            {
                throw new InvalidOperationException(
                    $"Asked for {missing.Count} file URLs and got {urls.Length}.");
            }

            await Task.WhenAll(missing.Select((index, j) =>
                DownloadAsync(batch[index].File.Blob, urls[j], batch[index].Result)));
        }
        catch (Exception exception)
        {
            // A failure fails every request still open; TrySetException leaves the ones already
            // answered alone.
            foreach ((_, TaskCompletionSource<byte[]?> result) in batch)
            {
                result.TrySetException(exception);
            }
        }
    }

    private async Task<byte[]?> ReadCacheAsync(Guid blob) =>
        _disk == null ? null : await _disk.TryReadAsync(BlobStore.KeyOf(blob));

    private async Task DownloadAsync(Guid blob, string? url, TaskCompletionSource<byte[]?> result)
    {
        try
        {
            // A null URL or a failed download answers null instead of throwing.
            byte[]? data = url == null ? null : await _directory.Download(url);
            if (data == null)
            {
                result.TrySetResult(null);
                return;
            }

            // Caches before answering, so a request for the same blob made after this one can hit
            // the disk.
            await KeepAsync(blob, data);
            result.TrySetResult(data);
        }
        catch (Exception exception)
        {
            result.TrySetException(exception);
        }
    }
}
