using System.Diagnostics.CodeAnalysis;

namespace Torridor.Data;

/// <summary>
/// Metadata about an object returned from a server, without its data.
/// </summary>
/// <param name="Key">The key for the object.</param>
/// <param name="Size">The size in bytes of the object's data.</param>
/// <param name="LastModified">When the object was last modified on the server.</param>
internal sealed record ObjectInfo(string Key, long Size, DateTimeOffset LastModified);

/// <summary>
/// Information about and a stream for a retrieved object.
/// </summary>
internal sealed class ObjectResult : IAsyncDisposable
{
    /// <summary>
    /// Gets an asynchronous cleanup implementation, if available.
    /// </summary>
    public Func<ValueTask>? DisposeAsyncCore { get; init; }

    /// <summary>
    /// Gets a stream from which the object data may be read.
    /// </summary>
    public required Stream Data { get; init; }

    /// <summary>
    /// Gets the size of the object in bytes.
    /// </summary>
    public required long Size { get; init; }

    /// <summary>
    /// Gets the content-type of the object, if available.
    /// </summary>
    public string? ContentType { get; init; }

    /// <summary>
    /// Gets the timestamp when the object was last modified, if
    /// available.
    /// </summary>
    public DateTimeOffset? LastModified { get; init; }

    /// <summary>
    /// Performs asynchronous object cleanup.
    /// </summary>
    [SuppressMessage("Maintainability", "CA1816:Dispose methods should call SuppressFinalize", Justification = "Delegated to implementation")]
    public ValueTask DisposeAsync() =>
        DisposeAsyncCore != null
        ? DisposeAsyncCore()
        : Data.DisposeAsync();
}
