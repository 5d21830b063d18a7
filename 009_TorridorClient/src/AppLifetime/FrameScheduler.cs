using System;
using System.Diagnostics;
using Torridor.Diagnostics;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// Decides when the user GUI runs a real user frame and when it only replays the input
/// that arrived since the last one.
/// </summary>
/// <remarks>
/// Frames per second is a ceiling and not a target: once nothing changes and no frame is
/// requested, the loop waits for the next host event.
/// </remarks>
internal sealed class FrameScheduler
{
  private readonly IFrameHost host;
  private readonly Action onGui;
  private readonly Func<bool> afterFrame;

  private int numIdleFrames;

  private long lastFrameTimestamp;
  private long requestedFrameTimestamp;

  private bool clampDeltaTime;

  /// <summary>
  /// <paramref name="onGui"/> is the GUI delegate each frame runs. <paramref name="afterFrame"/>
  /// runs once per user frame and returns true when another frame is needed right away.
  /// </summary>
  public FrameScheduler(IFrameHost host, Action onGui, Func<bool> afterFrame)
  {
    this.host = host;
    this.onGui = onGui;
    this.afterFrame = afterFrame;
    // long.MaxValue means no frame is requested.
    this.requestedFrameTimestamp = long.MaxValue;
  }

  /// <summary>
  /// The loop's wait is ending, so the next frame's delta time is clamped rather than
  /// charged with the whole wait.
  /// </summary>
  public void WakeFromIdle()
  {
    // Clearing the idle count makes the next frame due on the normal pacing again.
    this.numIdleFrames = 0;
    this.clampDeltaTime = true;
  }

  /// <summary>
  /// How long the loop may still wait before anything is due, in milliseconds; positive
  /// infinity when nothing is (the next host event is what wakes it).
  /// </summary>
  public double MsUntilNextFrame()
  {
    var now = this.host.Timestamp;
    var sinceFrame = (now - this.lastFrameTimestamp) * 1000d / Stopwatch.Frequency;
    // A vsync-paced host adds no wait of its own; otherwise e.g. 60 Hz gives about 16.7 ms between
    // frames.
    var interval = this.host.VsyncPaced ? 0 : 1000d / Math.Max(1, this.host.RefreshRate);
    // Before the first idle frame the loop keeps running at the refresh pacing even without a
    // request.
    if (this.numIdleFrames < 1)
    {
      return interval - sinceFrame;
    }

    // A requested frame is due at the later of its requested time and the frame pacing.
    return this.requestedFrameTimestamp == long.MaxValue
      ? double.PositiveInfinity
      : Math.Max((this.requestedFrameTimestamp - now) * 1000d / Stopwatch.Frequency, interval - sinceFrame);
  }

  private void ClampDeltaTime()
  {
    // At most one refresh interval, e.g. 1/60 s, so a long wait does not become one huge animation
    // step.
    var maxDt = (long)(Stopwatch.Frequency / Math.Max(1f, this.host.RefreshRate));
    var now = this.host.Timestamp;
    var dt = now - this.host.LastFrameTimestamp;
    if (dt > maxDt)
    {
      this.host.LastFrameTimestamp = now - maxDt;
    }
  }

  public void ProcessFramesAndPresent()
  {
    var haveFrame = false;
    var skipped = false;
    var haveInput = false;

    // True when a frame is already due; a skippable frame then only runs once input is drained.
    var sleep = this.MsUntilNextFrame() <= 0;
    do
    {
      if (MotionFrameSkip.CanSkipUserFrame(this.host.InputRelay, this.host.UserGui))
      {
        skipped |= this.host.SkipUserFrame(this.onGui);

        // Not a dispatched frame, so the pointer's new position is applied here.
        ref var mouse = ref this.host.UserGui.InternalData.InputSystem.Devices.Mouse;
        mouse.Position = mouse.InputQueue.QueuedPosition;

        // A frame runs only when one is due and no more input is waiting.
        if (!sleep || this.host.InputRelay.HasPendingInput())
        {
          continue;
        }
      }

      // Timestamps only the first frame of this batch for the pacing.
      if (!haveFrame)
      {
        this.lastFrameTimestamp = this.host.Timestamp;
      }

      haveFrame = true;
      sleep = false;

      var pendingInput = this.host.InputRelay.HasPendingInput();
      haveInput |= pendingInput;
      if (pendingInput || this.clampDeltaTime)
      {
        this.ClampDeltaTime();
      }

      this.clampDeltaTime = false;

      var oldCompletedPassCount = this.host.UserGui.State.CompletedPassCount;

      var before = Stopwatch.GetTimestamp();
      using (Systrace.BeginEvent("Frame"))
      {
        this.host.RunUserFrame(this.onGui);
      }
      var msGuiExecution = Stopwatch.GetElapsedTime(before).TotalMilliseconds;
      // Frames over 1/120 s, about 8.3 ms, are logged with how many passes they took.
      if (msGuiExecution > 1000 / 120.0)
      {
        Console.WriteLine(
          $"[slow frame] {msGuiExecution:0.0} ms, {this.host.UserGui.State.CompletedPassCount - oldCompletedPassCount} passes");
      }

      var requestedFrameIn = this.host.UserGui.State.RequestedFrameIn;
      // Turns the GUI's requested delay in seconds into a Stopwatch timestamp; infinity means
      // none.
      this.requestedFrameTimestamp = !float.IsPositiveInfinity(requestedFrameIn)
        ? this.host.Timestamp + (long)(requestedFrameIn * Stopwatch.Frequency)
        : long.MaxValue;

      MotionFrameSkip.CountFrame(this.host.UserGui, oldCompletedPassCount);

      if (this.afterFrame())
      {
        // Something needs another frame now rather than after the next input.
        this.requestedFrameTimestamp = this.host.Timestamp;
      }
    }
    while (this.host.InputRelay.HasPendingInput());

    // Nothing ran, so nothing is presented and the idle count stays as it is.
    if (!haveFrame && !skipped)
    {
      return;
    }

    // A non-short-circuit OR, so Present always runs; idle frames count only when nothing changed
    // and no input came in.
    if (this.host.Present(haveFrame) | haveInput)
    {
      this.numIdleFrames = 0;
    }
    else if (haveFrame)
    {
      this.numIdleFrames++;
    }
  }
}
