/*
 * Caches one image response per blob id and fetches missing images in the background on the given
 * scope context. GetTexture answers from the cache at once, and starts a fetch only on a first
 * request or once a failed fetch's retry time has passed. Until the fetch finishes it returns a
 * placeholder: a loading response the first time, or the previous response on a retry. The
 * background task then swaps in the decoded texture, a failed response or a retry time, or drops
 * the entry if the fetch is cancelled.
 */
using System;
using System.Collections.Generic;
using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Ui.Files;

namespace Torridor.Ui.Host;

public class ImageService
{
    private readonly IFileStore files;
    private readonly ScopeSynchronizationContext context;
    /// <summary>
    /// RefreshAfter of 0 means no retry is due, whether the image is loading, loaded or failed to
    /// decode; otherwise it is the timestamp after which a failed fetch is tried again.
    /// </summary>
    private readonly Dictionary<Guid, (ImageResponse Response, long RefreshAfter)> images =
        new();

    internal ImageService(IFileStore files, ScopeSynchronizationContext context)
    {
        this.files = files;
        this.context = context;
    }

    public ImageResponse GetTexture(HeldBlob file, ImageFileTypeUi decoder)
    {
        var id = file.Blob;

        var found = images.TryGetValue(id, out var existing);
        // Retry a failed fetch only once its backoff has elapsed; until then the fault shows.
        if (found
            && (existing.RefreshAfter == 0 || ClientData.Time.GetTimestamp() < existing.RefreshAfter))
            return existing.Response;

        // Storing the placeholder with RefreshAfter 0 makes calls in later frames return it
        // without starting a second fetch.
        var shown = found ? existing.Response : new() { IsLoading = true };
        images[id] = (shown, 0);

        context.RunAsync(async () => {
            byte[]? bytes;
            try
            {
                bytes = await files.GetAsync(file);
            }
            catch (OperationCanceledException)
            {
                // Cancelled: drop the entry, for a later request to fetch afresh. Still on the
                // capture context, hence the plain dictionary is safe.
                images.Remove(id);
                throw;
            }
            catch
            {
                // A throwing fetch keeps the shown response, which is still the loading one on a
                // first attempt, and allows a retry one TimestampFrequency of ticks later. With a
                // frequency of 1000 at timestamp 5000, the retry is allowed from 6000.
                images[id] = (
                    shown,
                    ClientData.Time.GetTimestamp() + ClientData.Time.TimestampFrequency
                );
                throw;
            }
            // No bytes marks the image failed and allows a retry after the same one-frequency
            // delay.
            if (bytes == null) {
                images[id] = (
                    new() { Failed = true },
                    ClientData.Time.GetTimestamp() + ClientData.Time.TimestampFrequency
                );
                return;
            }

            try
            {
                images[id] = (new() {
                    PgTexture = decoder.Decode(bytes),
                }, 0);
            }
            catch
            {
                // A decode failure is stored with RefreshAfter 0, so the same blob is never
                // fetched again.
                images[id] = (new() { Failed = true }, 0);
                throw;
            }
        });

        return shown;
    }
}
