using System.Runtime;

namespace Torridor.Client.ProjectLifetime;

/// <summary>
/// Per-frame GC accounting: how many bytes the current thread allocates between calls to
/// <see cref="BeginFrame"/> and how many collections happen meanwhile. Each call attributes the
/// deltas since the previous call to the frame before it; <see cref="RecentBytesPerFrame"/> is
/// the average over the last complete sixty-frame window.
/// </summary>
internal sealed class FrameStats
{
    private long _lastAllocated;
    private int _lastGen0, _lastGen1, _lastGen2;
    private long _totalAllocated;
    private int _frames;

    private const int WindowFrames = 60;
    private long _windowAllocated;
    private int _windowFrames;

    public long BytesLastFrame
    {
        get;
        private set;
    }

    public int Gen0LastFrame
    {
        get;
        private set;
    }

    public int Gen0Total
    {
        get;
        private set;
    }

    public int Gen1Total
    {
        get;
        private set;
    }

    public int Gen2Total
    {
        get;
        private set;
    }

    /// <summary>
    /// Integer average over every complete frame; 0 before any.
    /// </summary>
    public long AverageBytesPerFrame => _frames == 0 ? 0 : _totalAllocated / _frames;

    public long RecentBytesPerFrame
    {
        get;
        private set;
    }

    public void BeginFrame()
    {
        long allocated = GC.GetAllocatedBytesForCurrentThread();
        int gen0 = GC.CollectionCount(0);
        int gen1 = GC.CollectionCount(1);
        int gen2 = GC.CollectionCount(2);
        // The first call only takes the baseline; deltas are counted from the second call onward.
        if (_frames > 0)
        {
            BytesLastFrame = allocated - _lastAllocated;
            Gen0LastFrame = gen0 - _lastGen0;
            Gen0Total += Gen0LastFrame;
            Gen1Total += gen1 - _lastGen1;
            Gen2Total += gen2 - _lastGen2;
            _totalAllocated += BytesLastFrame;
            _windowAllocated += BytesLastFrame;
            _windowFrames++;
            // Updated only when the window fills: for example 60 frames totalling 6,000,000 bytes
            // give 100,000, which stays until the next 60 are done; until then it stays 0.
            if (_windowFrames == WindowFrames)
            {
                RecentBytesPerFrame = _windowAllocated / WindowFrames;
                _windowAllocated = 0;
                _windowFrames = 0;
            }
        }

        _lastAllocated = allocated;
        _lastGen0 = gen0;
        _lastGen1 = gen1;
        _lastGen2 = gen2;
        _frames++;
    }
}
