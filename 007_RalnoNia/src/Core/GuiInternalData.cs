using RalnoNia.Memory;

namespace RalnoNia.Internal;

/// <summary>
/// The systems of a Gui.
/// </summary>
public struct GuiInternalData
{
    public AllocationContext AllocationContext;
    /// <summary>Memory for one pass of the systems (z-index nodes, layout nodes).</summary>
    public ScratchArena Scratch;
    public GuiEvents Events;
    public DataScopeSystem DataScopeSystem;
    public ZIndexNodeSystem ZIndexNodeSystem;
    public LayoutSystem LayoutSystem;
    public InteractableSystem InteractableSystem;
    public InputSystem InputSystem;
    public SelectorSystem SelectorSystem;
    public TextEditState TextEditState;

    internal void Dispose()
    {
        DataScopeSystem.Dispose();
        LayoutSystem.Dispose();
        InteractableSystem.Dispose();
        ZIndexNodeSystem.Dispose();
        Events.Dispose();
        Scratch.Dispose();
    }
}

/// <summary>
/// Hooks the systems register on; each is a list of static functions taking the Gui.
/// </summary>
public struct GuiEvents
{
    public GuiEvent BeginFrame;
    public GuiEvent BeginPass;
    public GuiEvent EndPass;
    public GuiEvent EndFrame;
    public GuiEvent DisposeGui;

    internal void Dispose()
    {
        BeginFrame.Dispose();
        BeginPass.Dispose();
        EndPass.Dispose();
        EndFrame.Dispose();
        DisposeGui.Dispose();
    }
}

public unsafe struct GuiEvent
{
    ArenaList<nint> handlers;

    public void Add(delegate*<Gui, void> handler) => handlers.Add((nint)handler);

    /// <summary>
    /// Calls the handlers in the order they were added.
    /// </summary>
    public void Invoke(Gui gui)
    {
        for (long i = 0; i < handlers.Count; i++)
            ((delegate*<Gui, void>)handlers[i])(gui);
    }

    internal void Dispose() => handlers.Dispose();
}

/// <summary>
/// A draw-order level. Nodes live for one pass; Parent is the level that was current when this one
/// was set.
/// </summary>
public unsafe struct ZIndexNode
{
    public int ZIndex;
    public ZIndexNode* Parent;
    /// <summary>The levels set inside this one, the last one topmost, linked through Previous.</summary>
    public ZIndexNode* LastChild;
    public ZIndexNode* Previous;
    /// <summary>The elements made while this level was current, in order.</summary>
    public ArenaList<Interactable> Interactables;
}

public unsafe struct ZIndexNodeSystem
{
    public ZIndexNode* Root;
    public ZIndexNode* Current;
    ScratchArena scratch;
    ArenaList<Ptr<ZIndexNode>> withInteractables;

    internal void BeginPass(ScratchArena passScratch)
    {
        for (long i = 0; i < withInteractables.Count; i++)
            withInteractables[i].Value->Interactables.Dispose();
        withInteractables.Clear();
        scratch = passScratch;
        Root = scratch.PushStruct(new ZIndexNode());
        Current = Root;
    }

    public void SetZIndex(ZIndexNode* node)
    {
        Current = node;
    }

    /// <summary>
    /// Unless overriding, the value is relative to the current level.
    /// </summary>
    public void SetZIndex(int value, bool overrideValue)
    {
        int zIndex = overrideValue ? value : Current->ZIndex + value;
        Current = scratch.PushStruct(new ZIndexNode { ZIndex = zIndex, Parent = Current, Previous = Current->LastChild });
        Current->Parent->LastChild = Current;
    }

    internal void AddInteractable(Interactable interactable)
    {
        if (Current->Interactables.Data == null) withInteractables.Add(Current);
        Current->Interactables.Add(interactable);
    }

    internal void Dispose()
    {
        for (long i = 0; i < withInteractables.Count; i++)
            withInteractables[i].Value->Interactables.Dispose();
        withInteractables.Dispose();
    }
}


public unsafe struct SelectorTagEntry
{
    public TagId Tag;
    public SelectorTagEntry* Parent;
}

public unsafe partial struct SelectorSystem
{
    public SelectorTagEntry* CurrentTag;
}
