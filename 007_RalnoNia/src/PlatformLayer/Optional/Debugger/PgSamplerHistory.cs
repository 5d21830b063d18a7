/*
 * Reads the sampler's frame ring in place through the shared DataPtr. The frame count and both
 * indexing directions leave out a frame that is still open. Each frame's samples and request
 * passes come back as slices of the shared buffers.
 */
using System.Diagnostics;
using RalnoNia.Debugging;
using RalnoNia.Memory;

namespace RalnoNia.PlatformLayer.Optional.Debugger;

public partial struct PgSamplerHistory
{
	public unsafe bool IsAllocated()
	{
		return DataPtr != null;
	}

	public unsafe int GetFrameCount()
	{
		if (DataPtr == null)
		{
			return 0;
		}

		return DataPtr->FrameCount - (DataPtr->IsFrameOpen ? 1 : 0);
	}

	public unsafe PgSamplerFrameRecord* GetFrameFromOldest(int index)
	{
		PgDebug.RuntimeAssert(DataPtr != null, "Sampler history is not initialized.");
		PgDebug.RuntimeAssert(index >= 0 && index < GetFrameCount(), "Sampler history frame index is out of range.");
		// Before the ring fills, the oldest frame is in slot 0; after that, it is in slot
		// NextFrameSlot. With 240 slots, 240 frames and NextFrameSlot 5, index 0 is slot 5 and
		// index 239 wraps to slot 4.
		int closedFrameStart = DataPtr->FrameCount < DataPtr->MaxFrameCount ? 0 : DataPtr->NextFrameSlot;
		return DataPtr->Frames.Ptr + ((closedFrameStart + index) % DataPtr->MaxFrameCount);
	}

	public unsafe PgSamplerFrameRecord* GetFrameFromNewest(int index)
	{
		PgDebug.RuntimeAssert(DataPtr != null, "Sampler history is not initialized.");
		PgDebug.RuntimeAssert(index >= 0 && index < GetFrameCount(), "Sampler history frame index is out of range.");
		// Steps back from the last written slot and skips an open frame. With NextFrameSlot 2 and
		// a frame open, index 0 is slot 0 and index 1 wraps to slot 239 in a 240-slot ring.
		int slot = DataPtr->NextFrameSlot - 1 - index - (DataPtr->IsFrameOpen ? 1 : 0);
		while (slot < 0)
		{
			slot += DataPtr->MaxFrameCount;
		}
		return DataPtr->Frames.Ptr + slot;
	}

	public unsafe PgSamplerFrameRecord* GetNewestFrameOrNull()
	{
		return GetFrameCount() > 0 ? GetFrameFromNewest(0) : null;
	}

	public unsafe View<PgSamplerSampleRecord> GetSamples(PgSamplerFrameRecord* frame)
	{
		return DataPtr == null || frame == null || frame->SampleCount <= 0
			? default
			: DataPtr->Samples.Slice(frame->SampleStart, frame->SampleCount);
	}

	public unsafe View<PgSamplerRequestPassRecord> GetRequestPasses(PgSamplerFrameRecord* frame)
	{
		return DataPtr == null || frame == null || frame->RequestPassCount <= 0
			? default
			: DataPtr->RequestPasses.Slice(frame->RequestPassStart, frame->RequestPassCount);
	}

	/// <summary>
	/// Stopwatch.Frequency is ticks per second, so 1000 / Frequency gives milliseconds per tick.
	/// </summary>
	public static double TicksToMilliseconds(long ticks)
	{
		return ticks * 1000.0 / Stopwatch.Frequency;
	}
}
