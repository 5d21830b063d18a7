/*
 * Answers per-target render questions for a prepared frame and then reports the frame's outcome
 * back to its render targets and items. Every query goes through GetPreparedTarget, which finds
 * the target's prepared entry and asserts that its size, scale and origin still match what was
 * prepared. Dirty-tile decisions combine the frame's own delta with the history maps kept for the
 * target's images. After preparation, MarkCompleted or MarkFailed may be reported once, and
 * assertions enforce this.
 */
using System.Runtime.InteropServices;
using RalnoNia.Debugging;
using RalnoNia.Drawing;
using RalnoNia.Internal;

namespace RalnoNia.PlatformLayer.Optional;

using static Utilities.PgBackend;
using static PgDebug;
using static UtilMath;

public partial struct PgFrame
{
    /// <summary>
    /// Gives false when the target disables effects or its renderer's GPU commands lack support.
    /// Otherwise it gives true at the first prepared item with render effects, and false for a
    /// target with no items.
    /// </summary>
    public unsafe bool UsesRenderEffects(PgBackendRenderTarget target)
    {
        PgFramePreparedTarget* preparedTarget = GetPreparedTarget(target);
        if (target.DataPtr->DisableRenderEffects ||
            !preparedTarget->Target->Renderer->GpuCommands.SupportsRenderEffects()) return false;
        for (int itemIt = 0; itemIt < preparedTarget->Items.Count; ++itemIt)
            if (PgRenderEffectExecutor.ItemHasRenderEffects(ref preparedTarget->Items[itemIt])) return true;
        return false;
    }

    /// <summary>
    /// Gives true whenever dirty tracking is off or this frame changed tiles. Otherwise, skipping
    /// the render needs at least two history maps at the current size, all of them clean.
    /// </summary>
    public unsafe bool NeedsRender(PgBackendRenderTarget target)
    {
        PgFramePreparedTarget* preparedTarget = GetPreparedTarget(target);
        PgBackendRenderTargetData* renderTarget = preparedTarget->Target;
        if (!renderTarget->EnableDirtyTileMaps) return true;
        if (preparedTarget->FrameDelta.IsDirty()) return true;

        // Require at least two valid image-local history maps before allowing partial drawing.
        int validImageHistoryCount = 0;
        bool foundRenderedHistory = false;
        for (int imageIt = 0; imageIt < renderTarget->ImageDirtyMaps.Count; ++imageIt)
        {
            DirtyRenderTileMap imageDirtyMap = renderTarget->ImageDirtyMaps[imageIt];
            // A map recorded at a different target size is stale and does not count as history.
            if (imageDirtyMap.RenderTargetWidth != renderTarget->Width ||
                imageDirtyMap.RenderTargetHeight != renderTarget->Height) continue;
            ++validImageHistoryCount;
            foundRenderedHistory |= imageDirtyMap.DirtyBits != 0UL;
        }

        // Example: no matching maps returns here. One clean matching map gives count 1, so the
        // next line still returns true. Two clean matching maps return false. Two matching maps
        // with one dirty return true.
        if (validImageHistoryCount == 0) return true;
        return foundRenderedHistory || validImageHistoryCount < 2;
    }

    /// <summary>
    /// Uses GetPreparedTarget, so the same prepared-state and unchanged-size assertions apply.
    /// </summary>
    public unsafe DirtyRenderTileMap GetFrameDelta(PgBackendRenderTarget target)
    {
        return GetPreparedTarget(target)->FrameDelta;
    }

    /// <summary>
    /// The tiles to redraw in image imageIndex are this frame's delta plus the dirty history of
    /// every other image at the current size.
    /// </summary>
    public unsafe DirtyRenderTileMap ComputeDrawDirtyTileMap(PgBackendRenderTarget target, int imageIndex)
    {
        PgFramePreparedTarget* preparedTarget = GetPreparedTarget(target);
        PgBackendRenderTargetData* renderTarget = preparedTarget->Target;
        PgDebug.RuntimeAssert(imageIndex >= 0 && imageIndex < renderTarget->ImageCount,
            "Render target image index is out of range.");

        var result = new DirtyRenderTileMap(renderTarget->Width, renderTarget->Height);
        // Without dirty tracking, the whole target is redrawn.
        if (!renderTarget->EnableDirtyTileMaps)
        {
            result.MarkAllDirty();
            return result;
        }

        DirtyRenderTileMap imageDirtyMap = renderTarget->ImageDirtyMaps[imageIndex];
        // If this image's own history has a different size, its contents cannot be patched, so
        // everything is marked dirty.
        if (imageDirtyMap.RenderTargetWidth != renderTarget->Width ||
            imageDirtyMap.RenderTargetHeight != renderTarget->Height)
        {
            result.MarkAllDirty();
            return result;
        }

        result.MarkDirty(preparedTarget->FrameDelta);
        for (int imageIt = 0; imageIt < renderTarget->ImageDirtyMaps.Count; ++imageIt)
        {
            if (imageIt == imageIndex) continue;
            var historyMap = renderTarget->ImageDirtyMaps[imageIt];
            // A clean map adds no tiles. An other-sized map of a different image is skipped rather
            // than forcing a full redraw; only the chosen image's size mismatch does that.
            if (historyMap.DirtyBits == 0UL) continue;
            if (historyMap.RenderTargetWidth != renderTarget->Width ||
                historyMap.RenderTargetHeight != renderTarget->Height) continue;
            result.MarkDirty(historyMap);
        }

        return result;
    }

    /// <summary>
    /// For each dirty-tracked target, PendingDelta becomes empty if the target was drawn this
    /// frame. If it was not drawn, PendingDelta becomes this frame's delta, so those tiles are
    /// carried forward rather than lost.
    /// </summary>
    public unsafe void MarkCompleted()
    {
        PgFrameData* frameData = DataPtr;
        RuntimeAssert(frameData->Prepared, "PgFrame must be prepared before completing it.");
        RuntimeAssert(!frameData->CompletionReported, "PgFrame completion was already reported.");
        // The flag is set before the loops, so a second MarkCompleted or MarkFailed call trips the
        // assertion.
        frameData->CompletionReported = true;

        for (int targetIt = 0; targetIt < frameData->Targets.Count; ++targetIt)
        {
            ref PgFramePreparedTarget preparedTarget = ref frameData->Targets[targetIt];
            PgBackendRenderTargetData* renderTarget = preparedTarget.Target;
            if (renderTarget->EnableDirtyTileMaps)
            {
                if (preparedTarget.Drawn)
                    renderTarget->PendingDelta = new DirtyRenderTileMap(renderTarget->Width,
                        renderTarget->Height);
                else
                    renderTarget->PendingDelta = preparedTarget.FrameDelta;
            }
        }

        // Only items flagged ChangeDetected have their swap buffer marked rendered.
        for (int itemIt = 0; itemIt < frameData->Items.Count; ++itemIt)
        {
            if (frameData->Items[itemIt].ChangeDetected)
                frameData->Items[itemIt].SwapBuffer.MarkRendered();
        }
    }

    /// <summary>
    /// Only targets drawn in this frame are marked fully dirty; undrawn targets are left as they
    /// are. Unlike MarkCompleted, this method marks no item swap buffer as rendered.
    /// </summary>
    public unsafe void MarkFailed()
    {
        PgFrameData* frameData = DataPtr;
        RuntimeAssert(frameData->Prepared, "PgFrame must be prepared before failing it.");
        RuntimeAssert(!frameData->CompletionReported, "PgFrame completion was already reported.");
        frameData->CompletionReported = true;

        for (int targetIt = 0; targetIt < frameData->Targets.Count; ++targetIt)
        {
            ref PgFramePreparedTarget preparedTarget = ref frameData->Targets[targetIt];
            if (!preparedTarget.Drawn) continue;
            // This wraps the raw data pointer in a target handle so MarkFullyDirty can be called
            // on it.
            PgBackendRenderTarget target = new() { DataPtr = preparedTarget.Target };
            target.MarkFullyDirty();
        }
    }

    /// <summary>
    /// Finds the prepared entry by linear search on the target's data pointer. It returns a pointer
    /// into the Targets storage, so callers read the stored entry itself. A target not passed to
    /// preparation panics.
    /// </summary>
    unsafe PgFramePreparedTarget* GetPreparedTarget(PgBackendRenderTarget target)
    {
        PgFrameData* frameData = DataPtr;
        RuntimeAssert(frameData is not null && frameData->Prepared,
            "PgFrame must be prepared before querying or drawing targets.");
        for (int targetIt = 0; targetIt < frameData->Targets.Count; ++targetIt)
        {
            if (frameData->Targets[targetIt].Target == target.DataPtr)
            {
                PgFramePreparedTarget* preparedTarget = frameData->Targets.Ptr + targetIt;
                // Width, height, UI scale and origin must be unchanged since preparation, because
                // the prepared items and FrameDelta were built for those values.
                RuntimeAssert(preparedTarget->Target->Width == preparedTarget->FrameDelta.RenderTargetWidth &&
                    preparedTarget->Target->Height == preparedTarget->FrameDelta.RenderTargetHeight &&
                    preparedTarget->Target->UiScaleFactor == preparedTarget->PreparedUiScaleFactor &&
                    preparedTarget->Target->RenderTargetOrigin == preparedTarget->PreparedRenderTargetOrigin,
                    "PgBackendRenderTarget.Update changed the target after PrepareAndUpload. Prepare a " +
                    "new PgFrame for the new size/scale/origin before drawing.");
                return preparedTarget;
            }
        }

        Panic("Render target was not passed to PgFrame.PrepareAndUpload.");
        return null;
    }

    /// <summary>
    /// Shape and GlyphRect commands count whole shapes, so Start and Count are scaled by
    /// VerticesPerShape. For example, Start 2 and Count 3 become 2 and 3 times VerticesPerShape.
    /// Other buffer types are used unchanged.
    /// </summary>
    static void GetExpandedCommandRange(ref SamplerLimitedDrawPlan.RemappedDrawCommand remappedCommand,
        out int expandedStart, out int expandedCount)
    {
        ref DrawCommand cmd = ref remappedCommand.OriginalCommand;
        expandedStart = cmd.Start;
        expandedCount = cmd.Count;
        if (cmd.BufferType == BufferType.Shape || cmd.BufferType == BufferType.GlyphRect)
        {
            expandedStart *= VerticesPerShape;
            expandedCount *= VerticesPerShape;
        }

        // The expanded count must be a whole number of triangle-list primitives.
        RuntimeAssert(expandedCount % VerticesPerTriangleListPrimitive == 0,
            "Draw command expanded index count must be triangle-aligned.");
    }
}
