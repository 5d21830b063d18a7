/*
 * Records timed samples and render-pass requests for each frame into fixed-size buffers inside one
 * allocator-owned block, kept as a ring of recent frames. Between BeginFrame and EndFrame,
 * BeginSample and EndSample push and pop a stack of open samples. Each pop is written as a
 * finished sample in the current frame's slice. A buffer that fills sets an overflow flag on the
 * frame and counts what it dropped instead of growing. Names are interned together with a
 * hash-based colour. PgSamplerHistory reads the same block.
 */
using System;
using System.Diagnostics;
using RalnoNia.Debugging;
using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia.PlatformLayer.Optional.Debugger;

public partial struct PgSampler : IDisposable
{
	public unsafe bool IsAllocated()
	{
		return DataPtr != null;
	}

	public static PgSampler Create(AllocationContext allocator, string name)
	{
		return Create(new PgSamplerCreateArgs { Allocator = allocator, Name = name });
	}

	public static unsafe PgSampler Create(in PgSamplerCreateArgs args)
	{
		// Limits of zero or less fall back to defaults. The sample and pass buffers hold a full
		// per-frame quota for every ring slot, so the defaults give 240 * 512 = 122,880 sample
		// records; the long cast keeps large products from overflowing int.
		int maxFrameCount = args.MaxFrameCount > 0 ? args.MaxFrameCount : 240;
		int maxSamplesPerFrame = args.MaxSamplesPerFrame > 0 ? args.MaxSamplesPerFrame : 512;
		int maxRequestPassesPerFrame = args.MaxRequestPassesPerFrame > 0 ? args.MaxRequestPassesPerFrame : 64;
		int maxOpenSamples = args.MaxOpenSamples > 0 ? args.MaxOpenSamples : 128;
		PgDebug.RuntimeAssert(!string.IsNullOrEmpty(args.Name), "Sampler name cannot be empty.");
		PgSamplerData* data = args.Allocator.AllocZeroed<PgSamplerData>();
		data->Allocator = args.Allocator;
		data->Name = CopyString(args.Allocator, args.Name);
		data->Frames = args.Allocator.AllocViewZeroed<PgSamplerFrameRecord>(maxFrameCount);
		data->Samples = args.Allocator.AllocViewZeroed<PgSamplerSampleRecord>((long)maxFrameCount * maxSamplesPerFrame);
		data->RequestPasses = args.Allocator.AllocViewZeroed<PgSamplerRequestPassRecord>((long)maxFrameCount * maxRequestPassesPerFrame);
		data->OpenSamples = ArenaList<PgSamplerOpenSample>.Create(args.Allocator, maxOpenSamples);
		data->Names = ArenaList<PgSamplerName>.Create(args.Allocator, 32);
		data->MaxFrameCount = maxFrameCount;
		data->MaxSamplesPerFrame = maxSamplesPerFrame;
		data->MaxRequestPassesPerFrame = maxRequestPassesPerFrame;
		data->MaxOpenSamples = maxOpenSamples;
		// -1 means no pass has begun, so the first BeginPass in a frame makes it 0.
		data->CurrentPassIndex = -1;
		return new PgSampler { DataPtr = data };
	}

	public unsafe void Dispose()
	{
		if (DataPtr == null)
		{
			return;
		}

		AllocationContext allocator = DataPtr->Allocator;
		if (DataPtr->Name.Bytes.Ptr != null)
		{
			allocator.Free(DataPtr->Name.Bytes.Ptr);
		}
		for (long i = 0; i < DataPtr->Names.Count; i++)
		{
			if (DataPtr->Names[i].Text.Bytes.Ptr != null)
			{
				allocator.Free(DataPtr->Names[i].Text.Bytes.Ptr);
			}
		}
		DataPtr->Names.Dispose();
		DataPtr->OpenSamples.Dispose();
		allocator.Free(DataPtr->RequestPasses.Ptr);
		allocator.Free(DataPtr->Samples.Ptr);
		allocator.Free(DataPtr->Frames.Ptr);
		allocator.Free(DataPtr);
		DataPtr = null;
	}

	/// <summary>
	/// Rewinds the ring and drops any open frame and sample stack. The buffers and interned names
	/// are kept, so the history becomes empty without reallocating.
	/// </summary>
	public unsafe void Reset()
	{
		if (DataPtr == null)
		{
			return;
		}

		DataPtr->NextFrameSlot = 0;
		DataPtr->FrameCount = 0;
		DataPtr->NextSequence = 0;
		DataPtr->CurrentFrame = null;
		DataPtr->CurrentPassIndex = -1;
		DataPtr->IgnoredOpenSampleDepth = 0;
		DataPtr->IsFrameOpen = false;
		DataPtr->OpenSamples.Reset();
	}

	public unsafe void BeginFrame()
	{
		BeginFrame(default(GuiId), DataPtr != null ? DataPtr->NextSequence : 0);
	}

	public unsafe void EndFrame()
	{
		if (DataPtr == null || !DataPtr->IsFrameOpen)
		{
			return;
		}

		EndFrame(Stopwatch.GetTimestamp(), PgSamplerFrameFlags.None);
	}

	public unsafe void BeginSample(string name)
	{
		if (DataPtr == null || !DataPtr->IsFrameOpen)
		{
			return;
		}

		PgSamplerFrameRecord* frame = DataPtr->CurrentFrame;
		// When the stack is full, the sample is skipped. IgnoredOpenSampleDepth counts these
		// skipped begins so that their matching EndSample calls can be absorbed.
		if (DataPtr->OpenSamples.Count >= DataPtr->MaxOpenSamples)
		{
			frame->Flags |= PgSamplerFrameFlags.OpenSampleBufferOverflowed;
			frame->DroppedOpenSampleCount++;
			DataPtr->IgnoredOpenSampleDepth++;
			return;
		}

		PgSamplerName samplerName = GetOrAddName(name);
		// Depth is the stack size before the push, so the outermost sample has depth 0 and the
		// sample nested directly inside it has depth 1.
		DataPtr->OpenSamples.Add(new PgSamplerOpenSample
		{
			Name = samplerName.Text,
			Color = samplerName.Color,
			BeginTimestamp = Stopwatch.GetTimestamp(),
			PassIndex = DataPtr->CurrentPassIndex,
			Depth = (int)DataPtr->OpenSamples.Count,
		});
	}

	public unsafe void EndSample()
	{
		if (DataPtr == null || !DataPtr->IsFrameOpen)
		{
			return;
		}

		// Skipped begins happen only while the stack is full, so they are the innermost open
		// samples and their ends arrive first. Absorbing those ends here keeps later ends paired
		// with the right stack entries.
		if (DataPtr->IgnoredOpenSampleDepth > 0)
		{
			DataPtr->IgnoredOpenSampleDepth--;
			return;
		}

		PgSamplerFrameRecord* frame = DataPtr->CurrentFrame;
		if (DataPtr->OpenSamples.Count <= 0)
		{
			frame->Flags |= PgSamplerFrameFlags.UnmatchedEndSample;
			return;
		}

		PgSamplerOpenSample sample = DataPtr->OpenSamples.Pop();
		AddSample(frame, in sample, Stopwatch.GetTimestamp(), PgSamplerSampleFlags.None, true);
	}

	/// <summary>
	/// Advances the frame's pass count and moves every nested open sample into the new pass. The
	/// depth-0 sample keeps the pass it began in, so it can span several passes.
	/// </summary>
	public unsafe void BeginPass()
	{
		if (DataPtr == null || !DataPtr->IsFrameOpen)
		{
			return;
		}

		DataPtr->CurrentPassIndex++;
		DataPtr->CurrentFrame->PassCount++;
		for (long stackIndex = 0; stackIndex < DataPtr->OpenSamples.Count; stackIndex++)
		{
			if (DataPtr->OpenSamples[stackIndex].Depth > 0)
			{
				DataPtr->OpenSamples[stackIndex].PassIndex = DataPtr->CurrentPassIndex;
			}
		}
	}

	/// <summary>
	/// The pass index is taken from the caller, not from CurrentPassIndex. Once the frame holds
	/// MaxRequestPassesPerFrame entries, further requests are only counted as dropped.
	/// </summary>
	public unsafe void RecordRequestPass(
		string reason,
		bool markLayoutDirty,
		ulong guiFrameIndex,
		int passIndex)
	{
		if (DataPtr == null || !DataPtr->IsFrameOpen)
		{
			return;
		}

		PgSamplerFrameRecord* frame = DataPtr->CurrentFrame;
		if (frame->RequestPassCount >= DataPtr->MaxRequestPassesPerFrame)
		{
			frame->Flags |= PgSamplerFrameFlags.RequestPassBufferOverflowed;
			frame->DroppedRequestPassCount++;
			return;
		}

		PgSamplerName samplerReason = GetOrAddName(reason);
		DataPtr->RequestPasses[frame->RequestPassStart + frame->RequestPassCount++] = new PgSamplerRequestPassRecord
		{
			Reason = samplerReason.Text,
			Timestamp = Stopwatch.GetTimestamp(),
			GuiFrameIndex = guiFrameIndex,
			PassIndex = passIndex,
			MarkLayoutDirty = markLayoutDirty,
		};
	}

	/// <summary>
	/// The history shares this sampler's data block, so it sees new frames without copying and must
	/// not be used after Dispose.
	/// </summary>
	public unsafe PgSamplerHistory GetHistory()
	{
		return new PgSamplerHistory { DataPtr = DataPtr };
	}

	public unsafe StringView GetName()
	{
		return DataPtr == null ? default : DataPtr->Name;
	}

	/// <summary>
	/// Any sample still open, skipped or stacked, marks the frame UnclosedSample. Stacked samples
	/// are popped innermost first and stored with MissingEnd and no duration, ending at the frame's
	/// timestamp. A negative frame duration is clamped to zero and flagged.
	/// </summary>
	private unsafe void EndFrame(long timestamp, PgSamplerFrameFlags extraFlags)
	{
		PgSamplerFrameRecord* frame = DataPtr->CurrentFrame;
		frame->Flags |= extraFlags;
		if (DataPtr->IgnoredOpenSampleDepth > 0)
		{
			frame->Flags |= PgSamplerFrameFlags.UnclosedSample;
			DataPtr->IgnoredOpenSampleDepth = 0;
		}
		while (DataPtr->OpenSamples.Count > 0)
		{
			PgSamplerOpenSample sample = DataPtr->OpenSamples.Pop();
			frame->Flags |= PgSamplerFrameFlags.UnclosedSample;
			AddSample(frame, in sample, timestamp, PgSamplerSampleFlags.MissingEnd, false);
		}

		frame->EndTimestamp = timestamp;
		frame->DurationTicks = timestamp - frame->BeginTimestamp;
		frame->HasDuration = true;
		if (frame->DurationTicks < 0)
		{
			frame->DurationTicks = 0;
			frame->Flags |= PgSamplerFrameFlags.NegativeDuration;
		}
		DataPtr->CurrentFrame = null;
		DataPtr->CurrentPassIndex = -1;
		DataPtr->IsFrameOpen = false;
	}

	/// <summary>
	/// Writes at SampleStart plus SampleCount. The MaxSamplesPerFrame cap keeps writes inside the
	/// frame's share of the buffer, and samples past the cap are counted as dropped. A negative
	/// duration is stored as zero with HasDuration false and flagged on both the sample and the
	/// frame.
	/// </summary>
	private unsafe void AddSample(
		PgSamplerFrameRecord* frame,
		in PgSamplerOpenSample sample,
		long endTimestamp,
		PgSamplerSampleFlags flags,
		bool hasDuration)
	{
		if (frame->SampleCount >= DataPtr->MaxSamplesPerFrame)
		{
			frame->Flags |= PgSamplerFrameFlags.SampleBufferOverflowed;
			frame->DroppedSampleCount++;
			return;
		}

		long duration = endTimestamp - sample.BeginTimestamp;
		if (duration < 0)
		{
			duration = 0;
			hasDuration = false;
			flags |= PgSamplerSampleFlags.NegativeDuration;
			frame->Flags |= PgSamplerFrameFlags.NegativeDuration;
		}

		DataPtr->Samples[frame->SampleStart + frame->SampleCount++] = new PgSamplerSampleRecord
		{
			Name = sample.Name,
			Color = sample.Color,
			BeginTimestamp = sample.BeginTimestamp,
			EndTimestamp = endTimestamp,
			DurationTicks = hasDuration ? duration : 0,
			PassIndex = sample.PassIndex,
			Depth = sample.Depth,
			HasDuration = hasDuration,
			Flags = flags,
		};
	}

	/// <summary>
	/// Null is treated as empty. Existing names are scanned linearly, comparing the hash before the
	/// text. A new entry copies the text into allocator memory and takes its colour from the hash,
	/// so equal texts get the same colour.
	/// </summary>
	private unsafe PgSamplerName GetOrAddName(string text)
	{
		text ??= string.Empty;
		uint hash = HashName(text);
		for (long i = 0; i < DataPtr->Names.Count; i++)
		{
			ref PgSamplerName name = ref DataPtr->Names[i];
			if (name.Hash == hash && EqualsString(name.Text, text))
			{
				return name;
			}
		}

		PgSamplerName runtimeName = new PgSamplerName
		{
			Text = CopyString(DataPtr->Allocator, text),
			Color = ColorFromHash(hash),
			Hash = hash,
		};
		DataPtr->Names.Add(runtimeName);
		return runtimeName;
	}

	/// <summary>
	/// The stored text is UTF-16, so a match first needs exactly two bytes per character of text.
	/// </summary>
	private static unsafe bool EqualsString(StringView view, string text)
	{
		if (view.Encoding != TextEncoding.Utf16 || view.Bytes.Count != text.Length * 2L)
		{
			return false;
		}

		char* chars = (char*)view.Bytes.Ptr;
		for (int i = 0; i < text.Length; i++)
		{
			if (chars[i] != text[i])
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Copies the UTF-16 code units into allocator memory and wraps them as bytes; null or empty
	/// text yields a default view with nothing allocated.
	/// </summary>
	private static StringView CopyString(AllocationContext allocator, string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return default;
		}

		View<char> chars = allocator.AllocView<char>(text.Length);
		text.CopyTo(chars.AsSpan());
		return StringView.FromUnmanaged(chars.Reinterpret<byte>(), TextEncoding.Utf16);
	}

	/// <summary>
	/// This is 32-bit FNV-1a applied to whole UTF-16 code units rather than to bytes.
	/// </summary>
	private static uint HashName(string text)
	{
		uint hash = 2166136261;
		for (int i = 0; i < text.Length; i++)
		{
			hash ^= text[i];
			hash *= 16777619;
		}
		return hash;
	}

	/// <summary>
	/// Picks one of 12 palette entries by hash modulo 12; for example, a hash of 25 selects entry
	/// 1.
	/// </summary>
	private static PgColor ColorFromHash(uint hash)
	{
		return (hash % 12) switch
		{
			0 => (PgColor)0x0D9488FF,
			1 => (PgColor)0x7C3AEDFF,
			2 => (PgColor)0xEA580CFF,
			3 => (PgColor)0x65A30DFF,
			4 => (PgColor)0x0284C7FF,
			5 => (PgColor)0xDB2777FF,
			6 => (PgColor)0xCA8A04FF,
			7 => (PgColor)0x4F46E5FF,
			8 => (PgColor)0x059669FF,
			9 => (PgColor)0xDC2626FF,
			10 => (PgColor)0x0891B2FF,
			_ => (PgColor)0x64748BFF,
		};
	}
}
