using System.Threading;
using System.Threading.Tasks;

namespace Torridor.Data;

/// <summary>
/// Read-through / write-through <see cref="IBlobStore"/> over an <see cref="IBlobCache"/>:
/// reads hit the cache first and fall through to the source of truth, filling the cache on miss;
/// writes go to the source of truth first, then keep the cache in step. The cache may be absent —
/// then this is a plain pass-through.
/// Blobs are content-addressed, so a cached entry never goes stale.
/// </summary>
internal sealed class CachingBlobStore(IBlobCache? disk, IBlobStore inner) : IBlobStore
{
   public async Task<byte[]?> GetAsync (BlobKey key, CancellationToken cancellationToken = default)
   {
      if (disk is not null)
      {
         // A cache hit returns at once and never calls inner.
         byte[]? cached = await disk.TryReadAsync(key, cancellationToken);
         if (cached is not null)
            return cached;
         }

      // On a miss or with no cache, a null from inner is passed through and nothing is cached.
      byte[]? data = await inner.GetAsync(key, cancellationToken);
      if (data is not null)
         await Keep(key, data, cancellationToken);
      return data;
      }

   public async Task PutAsync (BlobKey key, byte[] data, string? contentType = null, CancellationToken cancellationToken = default)
   {
      // Inner is written first, so a failed put leaves no cache entry for a blob inner does not
      // hold.
      await inner.PutAsync(key, data, contentType, cancellationToken);
      // A failing cache write throws here even though inner already holds the blob.
      await Keep(key, data, cancellationToken);
      }

   /// <summary>
   /// Place an already-persisted blob's bytes in the cache without a source-of-truth round-trip.
   /// Unconditional: blobs are content-addressed, so rewriting on every encounter is idempotent.
   /// </summary>
   public Task Keep (BlobKey key, byte[] data, CancellationToken cancellationToken = default)
   {
      // With no cache, this completes at once.
      return disk?.WriteAsync(key, data, cancellationToken) ?? Task.CompletedTask;
      }

   public void Forget (BlobKey key)
   {
      // Only the cache entry is dropped; inner keeps the blob.
      disk?.Delete(key);
      }
   }
