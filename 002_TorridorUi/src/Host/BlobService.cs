/*
 * Caches blob bytes by Guid for frame-by-frame drawing. GetBlob answers at once with the current
 * state and data, and starts a background load through the scope context for new entries or
 * entries whose retry time has passed. The load callback fills the entry, counts its bytes and
 * triggers eviction. Evict drops the least recently used loaded blobs until the byte total fits
 * under maxBytes. It never drops the one just loaded or any blob used within the last second.
 * Failed or empty loads are retried no sooner than one second later.
 */
using System.Runtime.InteropServices;
using Torridor.BaseModel.Values;
using Torridor.Diagnostics;

namespace Torridor.Ui.Host;


public class BlobService
{
    internal BlobService(IFileStore files, ScopeSynchronizationContext context, long maxBytes)
    {
        this.files = files;
        this.context = context;
        this.maxBytes = maxBytes;
    }

    private struct Entry
    {
        /// <summary>
        /// Loading until the first load finishes. A retry keeps the previous state (such as
        /// Missing) until it completes.
        /// </summary>
        public BlobState State;
        public byte[] Data;
        public long LastUse;
        /// <summary>
        /// 0 means no retry is scheduled, so callers get the cached state. Otherwise it is the
        /// timestamp after which the next GetBlob starts a new load.
        /// </summary>
        public long RetryAt;
    }

    public (BlobState State, byte[] Data) GetBlob(HeldBlob file)
    {
        if (file.Blob == Guid.Empty)
            return (BlobState.Missing, Array.Empty<byte>());
        var now = ClientData.Time.GetTimestamp();
        // Adds a default entry in place when absent. LastUse is refreshed on every call, and it is
        // the value eviction compares.
        ref var entry = ref CollectionsMarshal.GetValueRefOrAddDefault(handles, file.Blob, out bool exists);
        entry.LastUse = now;
        if (exists && (entry.RetryAt == 0 || now < entry.RetryAt))
            return (entry.State, entry.Data);

        if (!exists)
        {
            entry.State = BlobState.Loading;
            entry.Data = Array.Empty<byte>();
        }
        // Cleared before starting the load, so calls made while it runs return the cached state
        // and do not start a second load.
        entry.RetryAt = 0;
        var id = file.Blob;
        context.RunAsync(async () =>
        {
            byte[] data;
            try
            {
                data = await files.GetAsync(file);
            }
            catch (OperationCanceledException)
            {
                // A cancelled load removes the entry entirely, so the next GetBlob starts a fresh
                // load right away.
                handles.Remove(id);
                throw;
            }
            catch
            {
                // Other failures schedule a retry one second later (TimestampFrequency ticks). The
                // ContainsKey check covers an entry that was evicted or removed while the load was
                // pending.
                if (handles.ContainsKey(id))
                    CollectionsMarshal.GetValueRefOrNullRef(handles, id).RetryAt = ClientData.Time.GetTimestamp() + ClientData.Time.TimestampFrequency;
                throw;
            }
            // The ref is taken again after the await because the dictionary may have changed in
            // the meantime; a removed entry drops the result.
            if (!handles.ContainsKey(id))
                return;
            ref var entry = ref CollectionsMarshal.GetValueRefOrNullRef(handles, id);
            if (data == null)
            {
                entry.State = BlobState.Missing;
                entry.RetryAt = ClientData.Time.GetTimestamp() + ClientData.Time.TimestampFrequency;
            }
            else
            {
                entry.State = BlobState.Loaded;
                entry.Data = data;
                // bytes sums the lengths of loaded data only, and Evict subtracts the same
                // lengths.
                bytes += data.Length;
                Evict(id);
            }
        });
        return (entry.State, entry.Data);
    }

    void Evict(Guid keep)
    {
        var evictBefore = ClientData.Time.GetTimestamp() - ClientData.Time.TimestampFrequency;
        // It can stop while still over the limit. For example, with maxBytes 100 and bytes 150, a
        // blob of 60 used 5 s ago is dropped (total 90) and the loop ends. If both blobs had been
        // used within the last second, nothing would be dropped and the total would stay at 150.
        while (bytes > maxBytes)
        {
            var victim = Guid.Empty;
            var oldest = evictBefore;
            foreach (var (id, entry) in handles)
                if (id != keep && entry.Data.Length > 0 && entry.LastUse < oldest)
                { victim = id; oldest = entry.LastUse; }
            if (victim == Guid.Empty)
                break;
            bytes -= handles[victim].Data.Length;
            handles.Remove(victim);
        }
    }

    /// <summary>
    /// Reads straight from the file store, bypassing the cache, its byte count and its retry
    /// timing.
    /// </summary>
    public Task<byte[]> GetAsync(HeldBlob file) => files.GetAsync(file);


    readonly Dictionary<Guid, Entry> handles = [];
    readonly IFileStore files;
    readonly ScopeSynchronizationContext context;
    readonly long maxBytes;
    long bytes;
}
