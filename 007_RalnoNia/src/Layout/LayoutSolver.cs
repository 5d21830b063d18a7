/*
 * Solve runs Measure over the whole tree first, writing each node's ContentSize from the leaves
 * up, then sets the root's rect and runs Arrange, which recurses through Place so that every child
 * is arranged right after its own rect is set. Arrange reads ContentSize whenever a size falls
 * back to fit content, so it depends on Measure having finished. Two sizes come from rects set
 * before this solve: PercentOf reads the target node's Rect as it stands at that moment, and
 * WrappedCross reads the wrapping node's own Rect. The only state the solver keeps is rootRect.
 */
using System.Numerics;

namespace RalnoNia.Internal;

/// <summary>
/// Solves a node tree in two walks: a bottom-up walk measures what each node's content needs
/// (fit-content sizes), a top-down walk gives every node its rect. Children flow along their
/// parent's flow axis with gaps between them; the free space of a line goes to the Expand children
/// by weight, within their min and max; what is left over places the line by ContentAlign.
/// </summary>
public unsafe struct LayoutSolver
{
    /// <summary>
    /// The rect the root gets; children positioned RelativeToRoot also use it as their reference.
    /// </summary>
    readonly PgRect rootRect;

    public LayoutSolver(PgRect rootRect)
    {
        this.rootRect = rootRect;
    }

    public void Solve(LayoutNodeData* root)
    {
        // The root's rect is set directly, so its own Size, min, max and SelfOffset play no part
        // here.
        if (root == null) return;
        Measure(root);
        root->Rect = rootRect;
        Arrange(root);
    }

    static bool InFlow(LayoutNodeData* node) => node->Positioning == LayoutPositioning.InFlow;

    /// <summary>
    /// A percentage is a fraction of `of`: Value 0.1 of 200 gives 20. Measure passes 0, so
    /// percentage paddings, margins and gaps count as nothing while measuring.
    /// </summary>
    static float Pixels(Padding p, float of) => p.Type == PaddingMode.Percentage ? p.Value * of : p.Value;
    static float Pixels(Margin m, float of) => m.Type == MarginMode.Percentage ? m.Value * of : m.Value;
    static float Pixels(Gap g, float of) => g.Type == GapMode.Percentage ? g.Value * of : g.Value;

    static float PercentOf(LayoutNodeData* node, Size size, Axis axis)
    {
        var entries = node->System->NodeData.PercentOfEntries;
        // The uint cast makes a negative index fail this check too, so a bad index resolves to 0.
        if ((uint)size.IndexOfProportions >= (ulong)entries.Count) return 0f;
        var entry = entries[size.IndexOfProportions];
        PgRect target = entry.TargetNode->Rect;
        return (axis == Axis.X ? target.Width : target.Height) * entry.Percentage;
    }

    /// <summary>
    /// A size in pixels, given the space the parent offers (available) and the node's fit-content
    /// size. Expand resolves to the whole available space.
    /// </summary>
    static float Resolve(LayoutNodeData* node, Axis axis, Size size, float available)
    {
        // The default branch covers the fit-content modes and returns what Measure found, padding
        // included.
        ref var a = ref node->GetAxis(axis);
        switch (size.Type)
        {
        case SizeMode.Pixels: return size.Value;
        // The fraction is clamped first: 1.5 of 300 gives 300, and -0.2 gives 0.
        case SizeMode.Percentage: return PgMath.Clamp(size.Value, 0f, 1f) * available;
        case SizeMode.PercentOf: return PercentOf(node, size, axis);
        case SizeMode.Expand: return available;
        case SizeMode.Blend:
            // Both ends resolve against the same available space, then Size.Value mixes them: from
            // 100 to 300 at 0.25 gives 150.
            return PgMath.Lerp(Resolve(node, axis, a.Properties.BlendFrom, available), Resolve(node, axis, a.Properties.BlendTo, available), size.Value);
        default: return a.ContentSize;
        }
    }

    static float Clamp(LayoutNodeData* node, Axis axis, float value, float available, bool measuring = false)
    {
        ref var p = ref node->GetAxis(axis).Properties;
        // While measuring, the parent's size is not known: a max relative to it is no limit yet.
        bool unknown = measuring && p.MaxSize.Type is SizeMode.Percentage or SizeMode.Expand;
        // A default MaxSize means no upper limit, and a default MinSize means a floor of 0.
        float max = p.MaxSize == default || unknown ? float.PositiveInfinity : Resolve(node, axis, p.MaxSize, available);
        float min = p.MinSize == default ? 0f : Resolve(node, axis, p.MinSize, available);
        // The min is applied last, so it wins over a smaller max: value 40, min 50, max 30 gives
        // 50.
        return MathF.Max(min, MathF.Min(value, max));
    }

    /// <summary>
    /// The size the node takes when its parent's size is not known yet: Expand and percentages
    /// count as nothing, so only their minimum stays.
    /// </summary>
    static float FitSize(LayoutNodeData* node, Axis axis)
    {
        ref var p = ref node->GetAxis(axis).Properties;
        // Resolving with 0 available makes percentages of the parent come out as 0 even when they
        // sit inside a Blend.
        float value = p.Size.Type switch
        {
            SizeMode.Pixels or SizeMode.FitContent or SizeMode.FitLargestContentElement or SizeMode.PercentOf or SizeMode.Blend => Resolve(node, axis, p.Size, 0f),
            _ => 0f,
        };
        // With 0 available, a percentage min resolves to 0, and a max in Percentage or Expand mode
        // is ignored.
        return Clamp(node, axis, value + p.AddSize, 0f, measuring: true);
    }

    static float OuterFit(LayoutNodeData* node, Axis axis)
    {
        ref var p = ref node->GetAxis(axis).Properties;
        // Margins count at their pixel value only; percentage margins add 0 here.
        return FitSize(node, axis) + Pixels(p.MarginStart, 0f) + Pixels(p.MarginEnd, 0f);
    }

    void Measure(LayoutNodeData* node)
    {
        // Children are measured first, so their ContentSize is ready before FitSize reads it
        // through OuterFit.
        for (var child = node->ComputedHierarchy.FirstChild; child != null; child = child->ComputedHierarchy.NextSibling)
            Measure(child);
        Axis main = node->FlowAxis, cross = main == Axis.X ? Axis.Y : Axis.X;
        float sum = 0f, max = 0f;
        int count = 0;
        for (var child = node->ComputedHierarchy.FirstChild; child != null; child = child->ComputedHierarchy.NextSibling)
        {
            // Nodes out of the flow are still measured but add nothing to their parent's content
            // size.
            if (!InFlow(child)) continue;
            sum += OuterFit(child, main);
            max = MathF.Max(max, OuterFit(child, cross));
            count++;
        }
        ref var m = ref node->GetAxis(main);
        ref var c = ref node->GetAxis(cross);
        if (node->Wrap && count > 0)
            max = WrappedCross(node, main, cross);
        // Gaps go only between children: fit sizes 40, 60 and 20 with a gap of 10 give 120 + 2 ×
        // 10 = 140.
        sum += MathF.Max(0, count - 1) * Pixels(m.Properties.Gap, 0f);
        float intrinsicMain = main == Axis.X ? node->IntrinsicSize.X : node->IntrinsicSize.Y;
        float intrinsicCross = main == Axis.X ? node->IntrinsicSize.Y : node->IntrinsicSize.X;
        // Text or other intrinsic content and the children share the same box, so the larger of
        // the two counts before padding is added.
        m.ContentSize = MathF.Max(sum, intrinsicMain) + Pixels(m.Properties.PaddingStart, 0f) + Pixels(m.Properties.PaddingEnd, 0f);
        c.ContentSize = MathF.Max(max, intrinsicCross) + Pixels(c.Properties.PaddingStart, 0f) + Pixels(c.Properties.PaddingEnd, 0f);
    }

    /// <summary>
    /// The cross size of a wrapping node's lines: its main size is its pixel size, or the size the
    /// previous pass gave it.
    /// </summary>
    static float WrappedCross(LayoutNodeData* node, Axis main, Axis cross)
    {
        ref var p = ref node->GetAxis(main).Properties;
        // A node with no earlier rect has Rect 0 here, so available comes out at 0 or less and
        // each child after the first starts a new line.
        float size = p.Size.Type == SizeMode.Pixels ? p.Size.Value : main == Axis.X ? node->Rect.Width : node->Rect.Height;
        float available = size - Pixels(p.PaddingStart, size) - Pixels(p.PaddingEnd, size);
        float gap = Pixels(p.Gap, available), crossGap = Pixels(node->GetAxis(cross).Properties.Gap, 0f);
        float total = 0f, used = 0f, line = 0f;
        bool empty = true;
        for (var child = node->ComputedHierarchy.FirstChild; child != null; child = child->ComputedHierarchy.NextSibling)
        {
            if (!InFlow(child)) continue;
            float mainSize = OuterFit(child, main), crossSize = OuterFit(child, cross);
            // The first child of a line never breaks it, so a child wider than the space still
            // gets a line. The 0.001 allows for float rounding.
            if (!empty && used + gap + mainSize > available + 0.001f)
            {
                // Closing a line adds its thickness plus the gap between lines, and the current
                // child opens the next line.
                total += line + crossGap;
                used = mainSize;
                line = crossSize;
                continue;
            }
            used += empty ? mainSize : gap + mainSize;
            line = MathF.Max(line, crossSize);
            empty = false;
        }
        // The last line is added without a trailing gap: lines of 30 and 20 with a cross gap of 5
        // give 55.
        return total + line;
    }

    /// <summary>
    /// Main is the size along the flow axis without margins. Frozen items get no more free space,
    /// and Max bounds an expanding item's growth.
    /// </summary>
    struct Item
    {
        public LayoutNodeData* Node;
        public float Main, Cross, MarginStart, MarginEnd, CrossMarginStart, CrossMarginEnd, Weight, Max;
        public bool Frozen;
    }

    /// <summary>
    /// Lays out the children of a node whose Rect is final.
    /// </summary>
    void Arrange(LayoutNodeData* node)
    {
        ref var px = ref node->X.Properties;
        ref var py = ref node->Y.Properties;
        PgRect rect = node->Rect;
        // Padding percentages are fractions of the node's own size, and the content size never
        // drops below 0.
        node->ContentRect = new PgRect(
            rect.X + Pixels(px.PaddingStart, rect.Width), rect.Y + Pixels(py.PaddingStart, rect.Height),
            MathF.Max(0f, rect.Width - Pixels(px.PaddingStart, rect.Width) - Pixels(px.PaddingEnd, rect.Width)),
            MathF.Max(0f, rect.Height - Pixels(py.PaddingStart, rect.Height) - Pixels(py.PaddingEnd, rect.Height)));

        Axis main = node->FlowAxis, cross = main == Axis.X ? Axis.Y : Axis.X;
        // Children are placed against content shifted by the scroll offset, while ContentRect
        // itself stays unscrolled.
        PgRect content = node->ContentRect.AddPosition(-node->ScrollOffset);
        float contentMain = main == Axis.X ? content.Width : content.Height;
        float contentCross = main == Axis.X ? content.Height : content.Width;
        float gapMain = Pixels(node->GetAxis(main).Properties.Gap, contentMain);
        float gapCross = Pixels(node->GetAxis(cross).Properties.Gap, contentCross);
        float alignMain = node->GetAxis(main).Properties.ContentAlign;
        float alignCross = node->GetAxis(cross).Properties.ContentAlign;

        int count = 0;
        for (var child = node->ComputedHierarchy.FirstChild; child != null; child = child->ComputedHierarchy.NextSibling)
            if (InFlow(child)) count++;
        // Up to 64 items live on the stack. Larger child counts go to the heap, because Arrange
        // recurses once per tree level.
        Span<Item> items = count <= 64 ? stackalloc Item[count] : new Item[count];
        int n = 0;
        for (var child = node->ComputedHierarchy.FirstChild; child != null; child = child->ComputedHierarchy.NextSibling)
        {
            if (!InFlow(child)) continue;
            ref var cm = ref child->GetAxis(main).Properties;
            ref var cc = ref child->GetAxis(cross).Properties;
            // With FlowReverse, items fill from the end, so lines and positions run in reverse
            // child order.
            ref Item item = ref items[node->FlowReverse ? count - 1 - n : n];
            n++;
            item.Node = child;
            item.MarginStart = Pixels(cm.MarginStart, contentMain);
            item.MarginEnd = Pixels(cm.MarginEnd, contentMain);
            item.CrossMarginStart = Pixels(cc.MarginStart, contentCross);
            item.CrossMarginEnd = Pixels(cc.MarginEnd, contentCross);
            // A child expands when its Size or its MinSize is Expand. It starts small and grows in
            // Distribute.
            bool expands = cm.Size.Type == SizeMode.Expand || cm.MinSize.Type == SizeMode.Expand;
            if (expands)
            {
                // The weight is the Expand value floored at 0, or 1 when only the min expands.
                item.Weight = cm.Size.Type == SizeMode.Expand ? MathF.Max(cm.Size.Value, 0f) : 1f;
                // An expanding child starts at its fit size when its min expands; otherwise it
                // starts at AddSize kept within its min and max.
                item.Main = cm.MinSize.Type == SizeMode.Expand ? FitSize(child, main) : Clamp(child, main, cm.AddSize, contentMain);
                item.Max = cm.MaxSize == default || cm.MaxSize.Type == SizeMode.Expand ? float.PositiveInfinity : Resolve(child, main, cm.MaxSize, contentMain);
            }
            else
            {
                // A ratio on the flow axis is the cross size the node gets times the ratio.
                float size = cm.Size.Type == SizeMode.Ratio ? CrossSize(ref item, cross, contentCross, contentCross, true) * cm.Size.Value
                    : Resolve(child, main, cm.Size, contentMain);
                // Fixed-size children are frozen, so Distribute never changes their size.
                item.Main = Clamp(child, main, size + cm.AddSize, contentMain);
                item.Frozen = true;
            }
        }

        // Lines: one, or as many as wrapping needs (each holds at least one child).
        float lineStart = main == Axis.X ? content.Y : content.X;
        int first = 0;
        while (first < count)
        {
            int end = first + 1;
            float used = items[first].Main + items[first].MarginStart + items[first].MarginEnd;
            if (node->Wrap)
            {
                // Children join the line while they fit, with the same 0.001 tolerance that
                // WrappedCross uses.
                while (end < count && used + gapMain + items[end].Main + items[end].MarginStart + items[end].MarginEnd <= contentMain + 0.001f)
                {
                    used += gapMain + items[end].Main + items[end].MarginStart + items[end].MarginEnd;
                    end++;
                }
            }
            else
            {
                // Without wrapping, every child goes on one line, and free can come out negative
                // when they overflow.
                for (; end < count; end++)
                    used += gapMain + items[end].Main + items[end].MarginStart + items[end].MarginEnd;
            }
            var line = items[first..end];
            float free = contentMain - used;
            // A child whose max is Expand takes no more than the space the others leave it.
            foreach (ref var item in line)
            {
                // Shrinking happens only on overflow. Take free -30 and Main 100: the child is
                // clamped to 70, free rises to 0, and the loop stops shrinking.
                if (free >= 0f || !item.Frozen || item.Node->GetAxis(main).Properties.MaxSize.Type != SizeMode.Expand) continue;
                float fitted = Clamp(item.Node, main, item.Main + free, contentMain);
                free += item.Main - fitted;
                item.Main = fitted;
            }
            // After Distribute, whatever free space is left goes to alignment.
            Distribute(line, ref free);

            // Cross sizes; a wrapped line is as thick as its thickest child.
            float lineCross = node->Wrap ? 0f : contentCross;
            if (node->Wrap)
            {
                foreach (ref var item in line)
                    lineCross = MathF.Max(lineCross, CrossSize(ref item, cross, contentCross, 0f, false) + item.CrossMarginStart + item.CrossMarginEnd);
            }
            float pos = (main == Axis.X ? content.X : content.Y) + MathF.Max(0f, free) * alignMain;
            foreach (ref var item in line)
            {
                float crossSize = CrossSize(ref item, cross, contentCross, lineCross - item.CrossMarginStart - item.CrossMarginEnd, true);
                // The child sits inside its line by alignCross: a 20 child in a 40 line at align 1
                // is offset by 20.
                float crossPos = lineStart + item.CrossMarginStart + (lineCross - crossSize - item.CrossMarginStart - item.CrossMarginEnd) * alignCross;
                pos += item.MarginStart;
                Place(item.Node, main == Axis.X ? new PgRect(pos, crossPos, item.Main, crossSize) : new PgRect(crossPos, pos, crossSize, item.Main));
                pos += item.Main + item.MarginEnd + gapMain;
            }
            // The next wrapped line starts after this one's thickness and the cross gap.
            lineStart += lineCross + gapCross;
            first = end;
        }

        // Nodes out of the flow, placed against their reference rect.
        for (var child = node->ComputedHierarchy.FirstChild; child != null; child = child->ComputedHierarchy.NextSibling)
        {
            if (InFlow(child)) continue;
            // RelativeToParent and a RelativeToNode without a target both use the parent's full
            // rect, so its padding is ignored.
            PgRect reference = child->Positioning switch
            {
                LayoutPositioning.RelativeToRoot => rootRect,
                LayoutPositioning.RelativeToNode when child->RelativeTo != null => child->RelativeTo->Rect,
                _ => rect,
            };
            // Sizes resolve against the reference rect, so an Expand size takes the whole
            // reference width or height.
            float w = Clamp(child, Axis.X, Resolve(child, Axis.X, child->X.Properties.Size, reference.Width) + child->X.Properties.AddSize, reference.Width);
            float h = Clamp(child, Axis.Y, Resolve(child, Axis.Y, child->Y.Properties.Size, reference.Height) + child->Y.Properties.AddSize, reference.Height);
            RelativePos rx = child->X.Properties.RelativePos, ry = child->Y.Properties.RelativePos;
            // The parent fraction picks a point in the reference, and the pivot fraction pulls the
            // node back by part of its own size: a reference at X 0 with width 200, fractions 0.5
            // and 0.5, and w 50 give X 75, which centres it.
            Place(child, new PgRect(
                reference.X + reference.Width * rx.ParentPercentageOffset - w * rx.PivotPercentageOffset,
                reference.Y + reference.Height * ry.ParentPercentageOffset - h * ry.PivotPercentageOffset, w, h));
        }
    }

    static float CrossSize(ref Item item, Axis cross, float contentCross, float lineCross, bool stretch)
    {
        LayoutNodeData* child = item.Node;
        ref var p = ref child->GetAxis(cross).Properties;
        // Expand fills the line only when stretch is set. Ratio scales the main size that has
        // already been decided.
        float value = p.Size.Type switch
        {
            SizeMode.Expand => stretch ? lineCross : 0f,
            SizeMode.Ratio => item.Main * p.Size.Value,
            _ => Resolve(child, cross, p.Size, contentCross),
        };
        return Clamp(child, cross, value + p.AddSize, contentCross);
    }

    /// <summary>
    /// Shares free space among the children that expand, by weight. A child that reaches its max
    /// keeps it and the rest is shared again among the others.
    /// </summary>
    static void Distribute(Span<Item> line, ref float free)
    {
        // Each round either pins the items that overshoot their max and shares again, or hands
        // every unfrozen item its share and ends.
        while (free > 0.0001f)
        {
            float weights = 0f;
            foreach (ref var item in line)
                if (!item.Frozen) weights += item.Weight;
            // With no unfrozen weight left, the free space is kept for alignment.
            if (weights <= 0f) return;
            bool clamped = false;
            foreach (ref var item in line)
            {
                if (item.Frozen) continue;
                float share = free * item.Weight / weights;
                // Take free 90 and weights 1 and 2 from 0, with the first capped at 20. Its share
                // of 30 overshoots, so it takes 20 and leaves free at 70. The next round gives the
                // second item all 70.
                if (item.Main + share > item.Max)
                {
                    free -= item.Max - item.Main;
                    item.Main = item.Max;
                    item.Frozen = true;
                    clamped = true;
                }
            }
            if (clamped) continue;
            foreach (ref var item in line)
            {
                if (item.Frozen) continue;
                item.Main += free * item.Weight / weights;
                item.Frozen = true;
            }
            free = 0f;
        }
    }

    /// <summary>
    /// Gives the node its rect, moved by its self offset, and lays out its children inside it.
    /// </summary>
    void Place(LayoutNodeData* node, PgRect rect)
    {
        // The offset is computed from the node's own final size after its line has placed it, so
        // its siblings' positions don't depend on it.
        rect.X += node->X.Properties.SelfOffset.Compute(rect.Width);
        rect.Y += node->Y.Properties.SelfOffset.Compute(rect.Height);
        node->Rect = rect;
        // The children are arranged as soon as this node's rect is set, which makes the walk
        // depth-first.
        Arrange(node);
    }
}
