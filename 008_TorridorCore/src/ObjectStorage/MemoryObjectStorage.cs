/*
 * Keeps objects in a process-local dictionary keyed by the (bucket, key) pair and guarded by a
 * single lock, so nothing outlives the instance. Put copies the caller's stream into a byte array
 * before taking the lock, then adds the entry only if the pair is absent. Get, Exists and Delete
 * each touch the dictionary only inside the lock. List takes a sorted snapshot under the lock and
 * then yields from that copy.
 */
namespace Torridor.Core.ObjectStorage;

using Torridor.Data;

/// <summary>
/// In-memory object storage. Objects are stored in memory with no persistence.
/// </summary>
internal sealed class MemoryObjectStorage : IObjectStorage
{
  private readonly Lock _lock = new();
  /// <summary>
  /// The tuple key keeps buckets apart: ("a", "x") and ("b", "x") are separate entries.
  /// </summary>
  private readonly Dictionary<(string Bucket, string Key), StoredObject> _objects = new();

  /// <inheritdoc />
  public async Task<bool> PutAsync(
    string bucket,
    string key,
    Stream data,
    string? contentType = null,
    CancellationToken cancellationToken = default)
  {
    ArgumentException.ThrowIfNullOrWhiteSpace(bucket);
    ArgumentException.ThrowIfNullOrWhiteSpace(key);
    ArgumentNullException.ThrowIfNull(data);

    // Copy data to memory
    using var buffer = new MemoryStream();
    // Reading the stream before taking the lock keeps a slow source from blocking other callers;
    // the caller still owns and disposes the source stream.
    await data.CopyToAsync(buffer, cancellationToken).ConfigureAwait(false);

    var storedObject = new StoredObject(
      buffer.ToArray(),
      DateTimeOffset.UtcNow,
      contentType);

    // Use Dictionary.TryAdd for atomic create if not exists
    using (_lock.EnterScope())
    {
      // On a duplicate pair TryAdd returns false and keeps the earlier object, so the bytes just
      // copied are dropped.
      return _objects.TryAdd((bucket, key), storedObject);
    }
  }

  /// <inheritdoc />
  public Task<ObjectResult?> GetAsync(
    string bucket,
    string key,
    CancellationToken cancellationToken = default)
  {
    ArgumentException.ThrowIfNullOrWhiteSpace(bucket);
    ArgumentException.ThrowIfNullOrWhiteSpace(key);
    cancellationToken.ThrowIfCancellationRequested();

    StoredObject? storedObject;
    using (_lock.EnterScope())
    {
      _objects.TryGetValue((bucket, key), out storedObject);
    }

    if (storedObject is null)
      return Task.FromResult<ObjectResult?>(null);

    // The stream wraps the stored array without copying it and is not writable, so readers cannot
    // change the stored bytes.
    var result = new ObjectResult
    {
      Data = new MemoryStream(storedObject.Data, writable: false),
      Size = storedObject.Data.Length,
      ContentType = storedObject.ContentType,
      LastModified = storedObject.LastModified,
    };

    return Task.FromResult<ObjectResult?>(result);
  }

  /// <inheritdoc />
  public Task<bool> ExistsAsync(
    string bucket,
    string key,
    CancellationToken cancellationToken = default)
  {
    ArgumentException.ThrowIfNullOrWhiteSpace(bucket);
    ArgumentException.ThrowIfNullOrWhiteSpace(key);
    cancellationToken.ThrowIfCancellationRequested();

    using (_lock.EnterScope())
    {
      return Task.FromResult(_objects.ContainsKey((bucket, key)));
    }
  }

  /// <inheritdoc />
  public Task DeleteAsync(
    string bucket,
    string key,
    CancellationToken cancellationToken = default)
  {
    ArgumentException.ThrowIfNullOrWhiteSpace(bucket);
    ArgumentException.ThrowIfNullOrWhiteSpace(key);
    cancellationToken.ThrowIfCancellationRequested();

    using (_lock.EnterScope())
    {
      // Removing a pair that is not there is a no-op, so deleting a missing object still completes
      // normally.
      _objects.Remove((bucket, key));
    }
    return Task.CompletedTask;
  }

  /// <inheritdoc />
  public async IAsyncEnumerable<ObjectInfo> ListAsync(
    string bucket,
    string? prefix = null,
    [System.Runtime.CompilerServices.EnumeratorCancellation]
    CancellationToken cancellationToken = default)
  {
    ArgumentException.ThrowIfNullOrWhiteSpace(bucket);

    // Copy matching items to avoid holding lock during enumeration
    ObjectInfo[] matchingItems;
    using (_lock.EnterScope())
    {
      // A null or empty prefix matches every key in the bucket. For keys "b/2", "a/1" and "ab"
      // with prefix "a", the result is "a/1" then "ab", because '/' sorts before 'b' ordinally.
      matchingItems = _objects
        .Where(kvp => kvp.Key.Bucket == bucket &&
                      (prefix is null || kvp.Key.Key.StartsWith(prefix, StringComparison.Ordinal)))
        .Select(kvp => new ObjectInfo(
          kvp.Key.Key,
          kvp.Value.Data.Length,
          kvp.Value.LastModified))
        .OrderBy(item => item.Key, StringComparer.Ordinal)
        .ToArray();
    }

    foreach (var item in matchingItems)
    {
      cancellationToken.ThrowIfCancellationRequested();
      yield return item;
      // Yielding makes each step after an item resume asynchronously instead of running the whole
      // loop synchronously.
      await Task.Yield();
    }
  }

  private sealed record StoredObject(
    byte[] Data,
    DateTimeOffset LastModified,
    string? ContentType);
}
