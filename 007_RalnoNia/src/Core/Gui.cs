using System.Numerics;
using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia;

/// <summary>
/// Settings of a Gui. MaxPassesPerFrame bounds how often one frame reruns the GUI function.
/// </summary>
public struct GuiConfig
{
    public int MaxPassesPerFrame;
    public bool PanicOnMaxPasses;
    public PgFont DefaultFont;
    public float DefaultTextSize;
    public PgColor DefaultTextColor;
}

/// <summary>
/// Everything a Gui holds, in one unmanaged block, so that systems and snapshots can point into it.
/// </summary>
public struct GuiData
{
    public GuiInternalData InternalData;
    public GuiState State;
    public GuiConfig Config;
    public GuiTimeSystem Time;
    public GuiStorage Storage;
    public RequestPassLog RequestPassLog;
    public PgRect Rect;
    public PgUiMesh CurrentUiMesh;
}

/// <summary>
/// An immediate-mode GUI: the GUI function is run once a pass, and a frame runs passes until none
/// is requested (up to Config.MaxPassesPerFrame). Layout results of one pass feed the next.
/// The struct is a handle; copies refer to the same Gui.
/// </summary>
public unsafe partial struct Gui : IEquatable<Gui>
{
    public GuiData* DataPtr;

    public static Gui Create() => Create(AllocationContext.GlobalContext);

    public static Gui Create(AllocationContext allocationContext)
    {
        var gui = new Gui { DataPtr = allocationContext.Alloc<GuiData>() };
        ref var data = ref *gui.DataPtr;
        data.InternalData.AllocationContext = allocationContext;
        data.InternalData.Scratch = ScratchArena.Create(allocationContext);
        data.Config = new GuiConfig { MaxPassesPerFrame = 8, DefaultTextSize = 14f, DefaultTextColor = PgColor.Black };
        data.Storage.Scratch = ScratchArena.Create(allocationContext);
        data.Storage.gui = gui;
        data.CurrentUiMesh = PgUiMesh.Create(allocationContext);
        data.InternalData.DataScopeSystem.Init(allocationContext);
        data.InternalData.LayoutSystem.Init(gui);
        data.InternalData.InteractableSystem.Init(allocationContext);
        data.State.Init(gui);
        data.Time.Init(gui);
        return gui;
    }

    public ref GuiInternalData InternalData => ref DataPtr->InternalData;
    public ref GuiState State => ref DataPtr->State;
    public ref GuiConfig Config => ref DataPtr->Config;
    public ref GuiTimeSystem Time => ref DataPtr->Time;
    public ref GuiStorage Storage => ref DataPtr->Storage;
    public ref InputSystem InputSystem => ref DataPtr->InternalData.InputSystem;

    /// <summary>
    /// The input in the local space of the current transform.
    /// </summary>
    public ref TransformedInput Input => ref DataPtr->State.Transform.Input;

    /// <summary>
    /// The screen rect the root layout node fills; the host sets it from the window.
    /// </summary>
    public ref PgRect Rect => ref DataPtr->Rect;

    public ref PgUiMesh CurrentUiMesh => ref DataPtr->CurrentUiMesh;

    /// <summary>
    /// Marks the frame as not settled: another pass runs after this one, while the frame has
    /// passes left. Every pass lays its nodes out anew, so markLayoutDirty is always so.
    /// </summary>
    public void RequestPass(string reason = "", bool markLayoutDirty = false)
    {
        DataPtr->RequestPassLog.Add(this, reason);
        DataPtr->State.PassRequested = true;
    }

    /// <summary>
    /// Asks the host for a new frame within the given seconds; the shortest request of a frame wins.
    /// </summary>
    public void RequestFrameIn(float seconds)
    {
        ref var state = ref DataPtr->State;
        state.RequestedFrameIn = MathF.Min(state.RequestedFrameIn, MathF.Max(0f, seconds));
    }

    /// <summary>
    /// Runs one frame: the GUI function once a pass, again while a pass is requested, at most
    /// Config.MaxPassesPerFrame times.
    /// </summary>
    public void RunFrame(double deltaTime, Action onGui)
    {
        BeginFrame(deltaTime);
        do
        {
            BeginPass();
            onGui();
            EndPass();
        }
        while (DataPtr->State.PassRequested && DataPtr->State.CompletedPassesThisFrame < (uint)Config.MaxPassesPerFrame);
        EndFrame();
    }

    void BeginFrame(double deltaTime)
    {
        ref var state = ref DataPtr->State;
        Time.BeginFrame(deltaTime);
        state.CompletedPassesThisFrame = 0;
        state.RequestedFrameIn = float.PositiveInfinity;
        DataPtr->RequestPassLog.Clear();
        SdShape.ResetArena();
        InternalData.Events.BeginFrame.Invoke(this);
    }

    void BeginPass()
    {
        ref var internalData = ref DataPtr->InternalData;
        // Before the pass's memory is reset: hit testing reads the last pass's nodes.
        internalData.InteractableSystem.BeginPass(this);
        DataPtr->State.PassRequested = false;
        internalData.Scratch.Reset();
        Storage.Scratch.Reset();
        CurrentUiMesh.BeginPass();
        internalData.ZIndexNodeSystem.BeginPass(internalData.Scratch);
        internalData.DataScopeSystem.BeginPass(Time.Elapsed);
        internalData.InteractableSystem.CurrentNotificationGroupIndexPlusOne = 0;
        internalData.SelectorSystem.CurrentTag = null;
        DataPtr->State.BeginPass();
        internalData.LayoutSystem.BeginPass();
        internalData.Events.BeginPass.Invoke(this);
    }

    void EndPass()
    {
        InternalData.Events.EndPass.Invoke(this);
        InternalData.LayoutSystem.EndPass();
        ref var state = ref DataPtr->State;
        // The input is handed out in the frame's first pass only, so what it does is done once; a
        // pass after it draws what it changed, so the frame shown shows the change.
        if (state.CompletedPassesThisFrame == 0)
        {
            if (InputSystem.Devices.HasEvents) RequestPass("input");
            InputSystem.Devices.NewFrame();
        }
        state.CompletedPassesThisFrame++;
        state.CompletedPassCount++;
    }

    void EndFrame()
    {
        // A pass still asked for when the frame's passes ran out is taken by the next frame.
        if (DataPtr->State.PassRequested) RequestFrameIn(0f);
        InternalData.Events.EndFrame.Invoke(this);
        InternalData.DataScopeSystem.Cleanup(Time.Elapsed);
        DataPtr->State.CompletedFrameCount++;
    }

    public void Dispose()
    {
        if (DataPtr == null) return;
        InternalData.Events.DisposeGui.Invoke(this);
        var allocationContext = InternalData.AllocationContext;
        InternalData.Dispose();
        Storage.Scratch.Dispose();
        CurrentUiMesh.Dispose();
        allocationContext.Free((byte*)DataPtr);
        DataPtr = null;
    }

    public bool Equals(Gui other) => DataPtr == other.DataPtr;
    public override bool Equals(object obj) => obj is Gui other && Equals(other);
    public override int GetHashCode() => ((nint)DataPtr).GetHashCode();
    public static bool operator ==(Gui a, Gui b) => a.DataPtr == b.DataPtr;
    public static bool operator !=(Gui a, Gui b) => a.DataPtr != b.DataPtr;
}
