/*
 * Keeps the profiler panel's view state in one zeroed heap block reached through DataPtr. Create
 * fills that block and adds fixed buffers of 240 timeline frames, 512 target bars and 1024
 * flame-chart bars, all from the same allocator. Dispose frees them and nulls the pointer, after
 * which IsAllocated reports false and the other methods do nothing. ResetView returns the view to
 * following the latest frame. If the flame chart still shows data, it marks a sampler transition
 * that FinishFlameChartSamplerTransition later ends by clearing the chart; otherwise it clears the
 * chart at once.
 */
using System;
using RalnoNia.Debugging;
using RalnoNia.Memory;

namespace RalnoNia.PlatformLayer.Optional.Debugger;

public partial struct GuiProfilerPanel : IDisposable
{
	public unsafe bool IsAllocated()
	{
		return DataPtr != null;
	}

	public static unsafe GuiProfilerPanel Create(AllocationContext allocator)
	{
		GuiProfilerPanelData* data = allocator.AllocZeroed<GuiProfilerPanelData>();
		data->Allocator = allocator;
		data->TimelineFrames = allocator.AllocViewZeroed<PgSamplerTimelineFrame>(240);
		data->FlameChartTargetBars = allocator.AllocViewZeroed<PgSamplerSampleBar>(512);
		data->FlameChartBars = allocator.AllocViewZeroed<GuiProfilerFlameChartBar>(1024);
		data->FollowLatestFrame = true;
		data->FlameChartZoom = 1.0f;
		return new GuiProfilerPanel { DataPtr = data };
	}

	public unsafe void Dispose()
	{
		if (DataPtr == null)
		{
			return;
		}

		AllocationContext allocator = DataPtr->Allocator;
		allocator.Free(DataPtr->FlameChartBars.Ptr);
		allocator.Free(DataPtr->FlameChartTargetBars.Ptr);
		allocator.Free(DataPtr->TimelineFrames.Ptr);
		allocator.Free(DataPtr);
		DataPtr = null;
	}

	public unsafe void ResetView()
	{
		if (DataPtr == null)
		{
			return;
		}

		// A visibility of 0.001 or less counts as not shown, so such a chart is cleared now rather
		// than kept through a transition.
		bool keepFlameChartVisible = DataPtr->HasFlameChartData && DataPtr->FlameChartVisibility > 0.001f;
		DataPtr->SelectedFrameSequence = 0;
		DataPtr->HasSelectedFrameSequence = false;
		DataPtr->FollowLatestFrame = true;
		DataPtr->FrameHistoryScaleMs = 0.0f;
		if (keepFlameChartVisible)
		{
			DataPtr->FlameChartSamplerTransition = true;
		}
		else
		{
			ClearFlameChart();
		}
	}

	public unsafe void FinishFlameChartSamplerTransition()
	{
		if (DataPtr == null)
		{
			return;
		}

		ClearFlameChart();
	}

	/// <summary>
	/// Callers check DataPtr first, because this method dereferences it without a check.
	/// </summary>
	private unsafe void ClearFlameChart()
	{
		DataPtr->FlameChartZoom = 1.0f;
		DataPtr->FlameChartScrollOffset = 0.0f;
		DataPtr->FlameChartTargetScrollOffset = 0.0f;
		DataPtr->FlameChartVisibility = 0.0f;
		DataPtr->FlameChartFrameSequence = 0;
		DataPtr->FlameChartBarCount = 0;
		DataPtr->FlameChartDroppedSampleCount = 0;
		DataPtr->FlameChartTimelineDurationTicks = 0;
		DataPtr->FlameChartFrameDurationTicks = 0;
		DataPtr->HasFlameChartFrameSequence = false;
		DataPtr->HasFlameChartData = false;
		DataPtr->FlameChartFrameHasDuration = false;
		DataPtr->FlameChartSamplerTransition = false;
	}
}
