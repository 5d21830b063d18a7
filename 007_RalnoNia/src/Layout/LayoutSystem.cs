using System.Numerics;
using RalnoNia.Memory;

namespace RalnoNia.Internal;

/// <summary>
/// Builds the node tree of a pass and solves it when the pass ends. Node memory of the previous
/// pass is kept for one more pass, so new nodes start from the rects the previous pass gave them.
/// A pass whose layout moved any node asks for another pass.
/// </summary>
public unsafe struct LayoutSystem
{
    public Gui Gui;
    public LayoutNodeData* RootNode;
    public LayoutNodeData* CurrentNode;
    public LayoutNodeSystemData NodeData;
    ScratchArena currentArena, previousArena;
    ArenaList<Ptr<LayoutNodeData>> nodes;
    // The previous pass's nodes by key: open addressing, a power-of-two number of slots.
    ArenaList<Ptr<LayoutNodeData>> previousByKey;
    LayoutSystem* self;

    internal void Init(Gui gui)
    {
        Gui = gui;
        var allocationContext = gui.InternalData.AllocationContext;
        currentArena = ScratchArena.Create(allocationContext);
        previousArena = ScratchArena.Create(allocationContext);
        self = (LayoutSystem*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this);
    }

    internal void BeginPass()
    {
        // The arenas swap: the previous pass's nodes stay readable while this pass's are made.
        (currentArena, previousArena) = (previousArena, currentArena);
        currentArena.Reset();
        nodes.Clear();
        NodeData.PercentOfEntries.Clear();
        RootNode = null;
        CurrentNode = null;
        RootNode = CreateNode(null).DataPtr;
        RootNode->X.Properties.Size = Size.Pixels(Gui.Rect.Width);
        RootNode->Y.Properties.Size = Size.Pixels(Gui.Rect.Height);
        CurrentNode = RootNode;
    }

    /// <summary>
    /// A new node, last child of parent. Its key is its place in the tree and the data scope it was
    /// made in; keyIndex, when given, stands for its place among its siblings. A node made in the
    /// parent's own data scope counts its place among those siblings alone, so one drawn only at
    /// times in a scope of its own (a note) leaves the keys of those after it alone; one made in a
    /// scope of its own counts its place among the siblings made in that scope, so it keeps its key
    /// when its siblings are drawn in another order (a dragged block) and when the scope is entered
    /// under other parents (a list column's cell in each row).
    /// </summary>
    public LayoutNode CreateNode(LayoutNodeData* parent, int keyIndex = -1)
    {
        LayoutNodeData* node = currentArena.PushStruct(new LayoutNodeData());
        node->System = self;
        // Nodes stack their children vertically unless told otherwise.
        node->FlowAxis = Axis.Y;
        node->StateAtCreation = Gui.State.GetState();
        nint scope = node->Scope = (nint)Gui.InternalData.DataScopeSystem.CurrentScope;
        int index = parent == null ? 0 : scope == parent->Scope ? parent->ComputedHierarchy.OwnScopeChildCount++ : 0;
        if (parent != null && scope != parent->Scope)
            for (var sibling = parent->ComputedHierarchy.FirstChild; sibling != null; sibling = sibling->ComputedHierarchy.NextSibling)
                if (sibling->Scope == scope) index++;
        node->Key = (ulong)HashCode.Combine(parent != null ? parent->Key : 0x5eedUL, keyIndex >= 0 ? keyIndex : index, scope) | 1UL;
        if (parent != null)
        {
            ref var h = ref parent->ComputedHierarchy;
            node->ComputedHierarchy.Parent = parent;
            if (h.LastChild != null) h.LastChild->ComputedHierarchy.NextSibling = node; else h.FirstChild = node;
            h.LastChild = node;
            h.ChildCount++;
        }
        LayoutNodeData* previous = FindPrevious(node->Key);
        if (previous != null)
        {
            node->Rect = previous->Rect;
            node->ContentRect = previous->ContentRect;
            // What the content measured last pass, until this pass measures it (scroll limits).
            node->X.ContentSize = previous->X.ContentSize;
            node->Y.ContentSize = previous->Y.ContentSize;
            node->HasPreviousRect = true;
        }
        node->PreviousRect = node->Rect;
        nodes.Add(node);
        return new LayoutNode(node);
    }

    LayoutNodeData* FindPrevious(ulong key)
    {
        long count = previousByKey.Count;
        if (count == 0) return null;
        for (long i = (long)(key & (ulong)(count - 1)), n = 0; n < count; i = (i + 1) & (count - 1), n++)
        {
            LayoutNodeData* node = previousByKey[i];
            if (node == null) return null;
            if (node->Key == key) return node;
        }
        return null;
    }

    internal void EndPass()
    {
        var solver = new LayoutSolver(Gui.Rect);
        solver.Solve(RootNode);

        bool moved = false;
        long slots = 16;
        while (slots < nodes.Count * 2) slots *= 2;
        previousByKey.Clear();
        previousByKey.Reserve(slots);
        previousByKey.Count = slots;
        previousByKey.AsSpan().Clear();
        for (long n = 0; n < nodes.Count; n++)
        {
            LayoutNodeData* node = nodes[n];
            moved |= !node->HasPreviousRect || node->Rect != node->PreviousRect;
            long i = (long)(node->Key & (ulong)(slots - 1));
            while (previousByKey[i].Value != null && previousByKey[i].Value->Key != node->Key)
                i = (i + 1) & (slots - 1);
            previousByKey[i] = node;
        }
        if (moved)
            Gui.RequestPass("layout changed");
    }

    internal void Dispose()
    {
        currentArena.Dispose();
        previousArena.Dispose();
        nodes.Dispose();
        previousByKey.Dispose();
        NodeData.PercentOfEntries.Dispose();
    }
}
