using System.Buffers;

namespace Torridor.Data;

/// <summary>
/// Storage of binary objects addressed by bucket and key.
/// </summary>
internal interface IObjectStorage
{
    /// <summary>
    /// Creates or replaces the object stored at the key.
    /// </summary>
    Task<bool> PutAsync(
        string bucket,
        string key,
        Stream data,
        string? contentType = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the object stored at the key.
    /// </summary>
    Task<ObjectResult> GetAsync(string bucket, string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports whether an object is stored at the key, without fetching it.
    /// </summary>
    Task<bool> ExistsAsync(string bucket, string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the object stored at the key.
    /// </summary>
    Task DeleteAsync(string bucket, string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists every object in the bucket, optionally only those whose key begins with the prefix.
    /// </summary>
    IAsyncEnumerable<ObjectInfo> ListAsync(
        string bucket,
        string? prefix = null,
        CancellationToken cancellationToken = default);
}
