using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia;

/// <summary>
/// The layout settings of one axis of a node.
/// </summary>
public struct LayoutAxisProperties
{
    public Size Size;
    public Size MinSize;
    public Size MaxSize;
    /// <summary>With Size in Blend mode: the size blended from (Size.Value is the blend factor).</summary>
    public Size BlendFrom;
    /// <summary>With Size in Blend mode: the size blended to.</summary>
    public Size BlendTo;
    /// <summary>Pixels added to the resolved size, before min and max.</summary>
    public float AddSize;
    public Padding PaddingStart;
    public Padding PaddingEnd;
    public Margin MarginStart;
    public Margin MarginEnd;
    public Gap Gap;
    /// <summary>Where content sits in the free space of this axis: 0 start, 1 end.</summary>
    public float ContentAlign;
    public Offset SelfOffset;
    public RelativePos RelativePos;
}

public struct LayoutAxis
{
    public LayoutAxisProperties Properties;
    /// <summary>The fit-content size found by the measuring step, padding included.</summary>
    public float ContentSize;
}

public unsafe struct LayoutHierarchy
{
    public LayoutNodeData* Parent;
    public LayoutNodeData* FirstChild;
    public LayoutNodeData* LastChild;
    public LayoutNodeData* NextSibling;
    public int ChildCount;
    /// <summary>The children made in the node's own data scope.</summary>
    public int OwnScopeChildCount;
}

public enum LayoutPositioning
{
    InFlow,
    RelativeToParent,
    RelativeToRoot,
    RelativeToNode,
}

/// <summary>
/// A Size.PercentOf entry: the size is Percentage of TargetNode's size on the same axis, as the
/// previous pass laid it out.
/// </summary>
public unsafe struct PercentOfEntry
{
    public LayoutNodeData* TargetNode;
    public float Percentage;
}

public struct LayoutNodeSystemData
{
    public ArenaList<PercentOfEntry> PercentOfEntries;
}

/// <summary>
/// One layout node of a pass. Rect starts as the node's rect from the previous pass (matched by
/// its place in the tree) and holds this pass's result once the pass has ended.
/// </summary>
public unsafe struct LayoutNodeData
{
    public LayoutSystem* System;
    public TagId Name;
    public ulong Key;
    /// <summary>The data scope the node was made in.</summary>
    public nint Scope;
    public int StateAtCreation;
    public LayoutAxis X;
    public LayoutAxis Y;
    public Axis FlowAxis;
    public bool FlowReverse;
    public bool Wrap;
    public LayoutPositioning Positioning;
    public LayoutNodeData* RelativeTo;
    public LayoutHierarchy ComputedHierarchy;
    public PgRect Rect;
    public PgRect ContentRect;
    /// <summary>The rect the node was created with, to tell whether layout moved it.</summary>
    public PgRect PreviousRect;
    public bool HasPreviousRect;
    /// <summary>The node's first interactable element this pass.</summary>
    public Interactable InteractableElement;
    /// <summary>The size of what the node holds besides its children, such as its text.</summary>
    public System.Numerics.Vector2 IntrinsicSize;
    /// <summary>How far the content is scrolled: children are placed this much up and left.</summary>
    public System.Numerics.Vector2 ScrollOffset;

    [System.Diagnostics.CodeAnalysis.UnscopedRef]
    public ref LayoutAxis GetAxis(Axis axis) => ref axis == Axis.X ? ref X : ref Y;
}
