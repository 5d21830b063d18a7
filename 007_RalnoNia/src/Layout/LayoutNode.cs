using System.Numerics;
using RalnoNia.Internal;

namespace RalnoNia;

/// <summary>
/// A handle on a layout node of the current pass. The fluent setters change the node and return it.
/// </summary>
public unsafe partial struct LayoutNode : IEquatable<LayoutNode>
{
    public LayoutNodeData* DataPtr;

    public LayoutNode(LayoutNodeData* dataPtr)
    {
        DataPtr = dataPtr;
    }

    ref LayoutAxisProperties PX => ref DataPtr->X.Properties;
    ref LayoutAxisProperties PY => ref DataPtr->Y.Properties;

    /// <summary>The node's rect: the previous pass's result until this pass ends.</summary>
    public ref PgRect Rect => ref DataPtr->Rect;

    public LayoutNode Parent => new(DataPtr->ComputedHierarchy.Parent);

    public bool IsNull => DataPtr == null;

    /// <summary>The rect inside the padding.</summary>
    public PgRect ComputeInnerRect() => DataPtr->ContentRect;

    public LayoutNode Name(TagId name) { DataPtr->Name = name; return this; }

    public LayoutNode Width(Size size) { PX.Size = size; return this; }
    public LayoutNode Height(Size size) { PY.Size = size; return this; }
    public LayoutNode Expand() { PX.Size = Size.Expand(); PY.Size = Size.Expand(); return this; }
    public LayoutNode MinWidth(Size size) { PX.MinSize = size; return this; }
    public LayoutNode MaxWidth(Size size) { PX.MaxSize = size; return this; }
    public LayoutNode MinHeight(Size size) { PY.MinSize = size; return this; }
    public LayoutNode MaxHeight(Size size) { PY.MaxSize = size; return this; }

    /// <summary>Pixels added to the width after it is resolved, scaled by t.</summary>
    public LayoutNode AddWidth(float pixels, float t = 1f) { PX.AddSize += pixels * t; return this; }
    public LayoutNode AddHeight(float pixels, float t = 1f) { PY.AddSize += pixels * t; return this; }

    /// <summary>Blends from the width set so far to target: t = 0 keeps it, t = 1 is target.</summary>
    public LayoutNode LerpWidth(Size target, float t) { Blend(ref PX, target, t); return this; }
    public LayoutNode LerpHeight(Size target, float t) { Blend(ref PY, target, t); return this; }

    static void Blend(ref LayoutAxisProperties p, Size target, float t)
    {
        p.BlendFrom = p.Size;
        p.BlendTo = target;
        p.Size = new Size(PgMath.Clamp(t, 0f, 1f), SizeMode.Blend);
    }

    public LayoutNode FlowX() => FlowDir(Axis.X);
    public LayoutNode FlowY() => FlowDir(Axis.Y);
    public LayoutNode FlowDir(Axis axis, bool reverse = false) { DataPtr->FlowAxis = axis; DataPtr->FlowReverse = reverse; return this; }
    public LayoutNode Wrap(bool wrap = true) { DataPtr->Wrap = wrap; return this; }

    /// <summary>The space between children, on both axes (the second one between wrapped lines).</summary>
    public LayoutNode Gap(Gap gap) { PX.Gap = gap; PY.Gap = gap; return this; }
    public LayoutNode Gap(Gap x, Gap y) { PX.Gap = x; PY.Gap = y; return this; }
    public LayoutNode GapX(Gap gap) { PX.Gap = gap; return this; }
    public LayoutNode GapY(Gap gap) { PY.Gap = gap; return this; }

    public LayoutNode Padding(Padding all) => Padding(all, all, all, all);
    public LayoutNode Padding(Padding x, Padding y) => Padding(x, x, y, y);
    /// <summary>Sides in the order left, right, top, bottom.</summary>
    public LayoutNode Padding(Padding left, Padding right, Padding top, Padding bottom)
    {
        PX.PaddingStart = left; PX.PaddingEnd = right; PY.PaddingStart = top; PY.PaddingEnd = bottom;
        return this;
    }
    public LayoutNode PaddingX(Padding x) { PX.PaddingStart = x; PX.PaddingEnd = x; return this; }
    public LayoutNode PaddingY(Padding y) { PY.PaddingStart = y; PY.PaddingEnd = y; return this; }
    public LayoutNode PaddingLeft(Padding p) { PX.PaddingStart = p; return this; }
    public LayoutNode PaddingRight(Padding p) { PX.PaddingEnd = p; return this; }
    public LayoutNode PaddingTop(Padding p) { PY.PaddingStart = p; return this; }
    public LayoutNode PaddingBottom(Padding p) { PY.PaddingEnd = p; return this; }

    public LayoutNode Margin(Margin all) => Margin(all, all, all, all);
    public LayoutNode Margin(Margin x, Margin y) => Margin(x, x, y, y);
    /// <summary>Sides in the order left, right, top, bottom.</summary>
    public LayoutNode Margin(Margin left, Margin right, Margin top, Margin bottom)
    {
        PX.MarginStart = left; PX.MarginEnd = right; PY.MarginStart = top; PY.MarginEnd = bottom;
        return this;
    }
    public LayoutNode MarginX(Margin x) { PX.MarginStart = x; PX.MarginEnd = x; return this; }
    public LayoutNode MarginY(Margin y) { PY.MarginStart = y; PY.MarginEnd = y; return this; }
    public LayoutNode MarginLeft(Margin m) { PX.MarginStart = m; return this; }
    public LayoutNode MarginRight(Margin m) { PX.MarginEnd = m; return this; }
    public LayoutNode MarginTop(Margin m) { PY.MarginStart = m; return this; }
    public LayoutNode MarginBottom(Margin m) { PY.MarginEnd = m; return this; }

    /// <summary>0 puts content at the start (left, top), 0.5 centres it, 1 puts it at the end.</summary>
    public LayoutNode ContentAlign(float align = 0.5f) => ContentAlign(align, align);
    public LayoutNode ContentAlign(float x, float y) { PX.ContentAlign = x; PY.ContentAlign = y; return this; }
    public LayoutNode ContentAlignX(float x = 0.5f) { PX.ContentAlign = x; return this; }
    public LayoutNode ContentAlignY(float y = 0.5f) { PY.ContentAlign = y; return this; }

    /// <summary>
    /// Takes the node out of the flow and places it over its parent: the point at (parentX,
    /// parentY) of the parent (fractions of its size) meets the point at (pivotX, pivotY) of the
    /// node.
    /// </summary>
    public LayoutNode PositionRelativeToParent(float parentX, float parentY, float pivotX, float pivotY) =>
        Place(LayoutPositioning.RelativeToParent, null, parentX, parentY, pivotX, pivotY);
    public LayoutNode PositionRelativeToParent(float x, float y) => PositionRelativeToParent(x, y, x, y);
    public LayoutNode PositionRelativeToParent() => PositionRelativeToParent(0, 0, 0, 0);

    public LayoutNode PositionRelativeToRoot(float parentX, float parentY, float pivotX, float pivotY) =>
        Place(LayoutPositioning.RelativeToRoot, null, parentX, parentY, pivotX, pivotY);
    public LayoutNode PositionRelativeToRoot(float x, float y) => PositionRelativeToRoot(x, y, x, y);
    public LayoutNode PositionRelativeToRoot() => PositionRelativeToRoot(0, 0, 0, 0);

    /// <summary>
    /// Like PositionRelativeToParent, against another node's rect as the previous pass left it.
    /// </summary>
    public LayoutNode PositionRelativeTo(LayoutNode node, float nodeX, float nodeY, float pivotX, float pivotY) =>
        Place(LayoutPositioning.RelativeToNode, node.DataPtr, nodeX, nodeY, pivotX, pivotY);
    public LayoutNode PositionRelativeTo(LayoutNode node, float x, float y) => PositionRelativeTo(node, x, y, x, y);
    public LayoutNode PositionRelativeTo(LayoutNode node) => PositionRelativeTo(node, 0, 0, 0, 0);

    LayoutNode Place(LayoutPositioning positioning, LayoutNodeData* relativeTo, float parentX, float parentY, float pivotX, float pivotY)
    {
        DataPtr->Positioning = positioning;
        DataPtr->RelativeTo = relativeTo;
        PX.RelativePos = new RelativePos(parentX, pivotX);
        PY.RelativePos = new RelativePos(parentY, pivotY);
        return this;
    }

    /// <summary>Moves the laid-out node (and its content); a percentage is of the node's own size.</summary>
    public LayoutNode SelfOffset(Offset x, Offset y) { PX.SelfOffset = x; PY.SelfOffset = y; return this; }
    public LayoutNode SelfOffset(Vector2 offset) => SelfOffset(offset.X, offset.Y);
    public LayoutNode SelfOffsetX(Offset x) { PX.SelfOffset = x; return this; }
    public LayoutNode SelfOffsetY(Offset y) { PY.SelfOffset = y; return this; }

    /// <summary>Moves the x offset towards target by t (0 keeps it, 1 is target), in pixels.</summary>
    public LayoutNode LerpSelfOffsetX(Offset target, float t) { PX.SelfOffset = LerpOffset(PX.SelfOffset, target, t, Rect.Width); return this; }
    public LayoutNode LerpSelfOffsetY(Offset target, float t) { PY.SelfOffset = LerpOffset(PY.SelfOffset, target, t, Rect.Height); return this; }

    static Offset LerpOffset(Offset from, Offset to, float t, float size)
    {
        if (from.Type == to.Type)
            return new Offset(PgMath.Lerp(from.Value, to.Value, t), from.Type);
        return new Offset(PgMath.Lerp(from.Compute(size), to.Compute(size), t), OffsetMode.Pixels);
    }

    /// <summary>A new child of this node, not entered.</summary>
    public LayoutNode AppendNode() => DataPtr->System->CreateNode(DataPtr);
    public LayoutNode AppendNode(Size size) => AppendNode().Width(size).Height(size);
    public LayoutNode AppendNode(Size width, Size height) => AppendNode().Width(width).Height(height);

    /// <summary>
    /// Makes this the current node, so new nodes are its children, inside a state scope. Disposing
    /// restores both.
    /// </summary>
    public EnteredLayoutNodeScope Enter()
    {
        ref var system = ref *DataPtr->System;
        var scope = new EnteredLayoutNodeScope
        {
            StateScope = system.Gui.EnterStateScope(),
            PreviousNode = system.CurrentNode,
            System = DataPtr->System,
            Node = this,
        };
        system.CurrentNode = DataPtr;
        return scope;
    }

    public bool Equals(LayoutNode other) => DataPtr == other.DataPtr;
    public override bool Equals(object obj) => obj is LayoutNode other && Equals(other);
    public override int GetHashCode() => ((nint)DataPtr).GetHashCode();
    public static bool operator ==(LayoutNode a, LayoutNode b) => a.DataPtr == b.DataPtr;
    public static bool operator !=(LayoutNode a, LayoutNode b) => a.DataPtr != b.DataPtr;
    public override string ToString() => DataPtr == null ? "LayoutNode(null)" : $"LayoutNode {DataPtr->Name} {DataPtr->Rect}";
}

public unsafe struct EnteredLayoutNodeScope : IDisposable
{
    public StateScope StateScope;
    public LayoutNodeData* PreviousNode;
    public LayoutSystem* System;
    public LayoutNode Node;

    public void Dispose()
    {
        System->CurrentNode = PreviousNode;
        StateScope.Dispose();
    }

    public static implicit operator LayoutNode(EnteredLayoutNodeScope scope) => scope.Node;

    public Interactable Interactable => Node.GetInteractable();
}

public static class LayoutNodeExtensions
{
    /// <summary>A new child of the current node, not entered.</summary>
    public static LayoutNode Node(this Gui gui) => gui.CurrentNode.AppendNode();
    public static LayoutNode Node(this Gui gui, Size size) => gui.CurrentNode.AppendNode(size);
    public static LayoutNode Node(this Gui gui, Size width, Size height) => gui.CurrentNode.AppendNode(width, height);

    public static EnteredLayoutNodeScope Enter(this Gui gui, LayoutNode node) => node.Enter();
}

public unsafe partial struct Gui
{
    /// <summary>The node entered last; new nodes become its children.</summary>
    public LayoutNode CurrentNode => new(InternalData.LayoutSystem.CurrentNode);
}
