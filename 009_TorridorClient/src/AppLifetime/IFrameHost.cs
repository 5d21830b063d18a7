using RalnoNia;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// What <see cref="FrameScheduler"/> drives: the host's user GUI, its input and its window.
/// </summary>
internal interface IFrameHost
{
    /// <summary>Now, in Stopwatch ticks.</summary>
    long Timestamp { get; }
    /// <summary>Whether presenting waits for the display, so the loop adds no pacing of its own.</summary>
    bool VsyncPaced { get; }
    float RefreshRate { get; }
    /// <summary>When the last user frame ran; a frame's delta time is measured from it.</summary>
    long LastFrameTimestamp { get; set; }
    /// <summary>The input received that no frame has applied yet.</summary>
    InputRelay InputRelay { get; }
    Gui UserGui { get; }
    /// <summary>Takes the queued pointer moves without running a frame; true when there were any.</summary>
    bool SkipUserFrame(Action onGui);
    /// <summary>Applies the queued input and runs one frame of onGui.</summary>
    void RunUserFrame(Action onGui);
    /// <summary>Shows the last frame; true when the window's picture changed.</summary>
    bool Present(bool haveFrame);
}
