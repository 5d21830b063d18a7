using Torridor.BaseModel.Values;
using Torridor.BaseModel.Files;
using Torridor.Data;

namespace Torridor.BaseModel;

/// <summary>
/// The host's blob store: puts content under a fresh id and probes the type to
/// describe it.
/// </summary>
internal sealed class BlobStore(IBlobStore blobs)
{
    /// <summary>Stores content read elsewhere (an upload, an exchange record's export).</summary>
    public async Task<BlobHandle> PutAsync(
        byte[] content, string? fileName, CancellationToken cancellationToken = default)
    {
        // Each put gets a fresh id, so uploading identical content twice stores two separate
        // blobs.
        var handle = Describe(Guid.NewGuid(), content, fileName);
        // The media type is detected before writing so the store records the same type the
        // returned handle carries.
        await blobs.PutAsync(KeyOf(handle.Guid), content, handle.MediaType,
            cancellationToken);
        return handle;
    }

    /// <summary>Loads the content (null when the handle is missing).</summary>
    public Task<byte[]?> GetAsync(
        BlobHandle handle, CancellationToken cancellationToken = default) =>
        handle.IsMissing() ? Task.FromResult<byte[]?>(null)
            : blobs.GetAsync(KeyOf(handle.Guid), cancellationToken);

    /// <summary>
    /// Probes a blob and describes it. The media type reads through the
    /// <see cref="FileTypes.BuiltIn"/> types only; unknown content is
    /// application/octet-stream.
    /// </summary>
    internal static BlobHandle Describe(
        Guid blob, ReadOnlySpan<byte> content, ReadOnlySpan<char> fileName)
    {
        // Detection uses only the built-in file types, so a plugin's file type never affects
        // stored media types.
        IFileType? type = FileTypes.Detect(FileTypes.BuiltIn, content, fileName);
        if (type is null)
        {
            // Unknown content has no width or height, so those stay at their defaults.
            return new BlobHandle
            {
                Guid = blob, Size = content.Length,
                MediaType = "application/octet-stream",
            };
        }
        (int width, int height) = type.PixelSize(content);
        return new BlobHandle
        {
            Guid = blob, Size = content.Length, Width = width, Height = height,
            MediaType = type.MediaType,
        };
    }

    /// <summary>The key of a blob: its id under "blobs".</summary>
    internal static BlobKey KeyOf(Guid blob) => new("blobs", blob.ToString());
}
