namespace RalnoNia;

/// <summary>
/// A list of rows of one height of which only those inside the clip rect get nodes: the rows
/// before and after are stood for by empty space. Rows keep their node keys as the list scrolls.
/// </summary>
public unsafe struct ClippedListIterator
{
    public Gui Gui;
    /// <summary>The node that holds the rows, the height of all of them.</summary>
    public LayoutNode Container;
    public int Count;
    /// <summary>The rows drawn: from First, up to (not including) End.</summary>
    public int First, End;
    float* rowHeight;

    internal ClippedListIterator(Gui gui, int count)
    {
        Gui = gui;
        Count = count;
        rowHeight = (float*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref gui.Storage.GetFloat(0f));
        Container = gui.Node().Width(Size.Expand());
        // The row height is what the first row drawn took last pass; until it is known, every
        // row is drawn.
        First = 0;
        End = count;
        var clip = gui.State.ClipArea.ClipRect;
        var rect = Container.Rect;
        if (*rowHeight > 0f && Container.DataPtr->HasPreviousRect)
        {
            First = Math.Clamp((int)MathF.Floor((clip.Y - rect.Y) / *rowHeight), 0, count);
            End = Math.Clamp((int)MathF.Ceiling((clip.Bottom - rect.Y) / *rowHeight), First, count);
        }
        gui.InternalData.LayoutSystem.CreateNode(Container.DataPtr, 0).Height(First * *rowHeight);
    }

    public Enumerator GetEnumerator() => new(this);

    public struct Enumerator
    {
        ClippedListIterator list;
        int index;
        LayoutNode node;

        internal Enumerator(ClippedListIterator list)
        {
            this.list = list;
            index = list.First - 1;
        }

        public (int Index, LayoutNode Node) Current => (index, node);

        public bool MoveNext()
        {
            ref var system = ref list.Gui.InternalData.LayoutSystem;
            // The row drawn before this one tells the height of every row.
            if (index == list.First && node.DataPtr->HasPreviousRect && node.Rect.Height > 0f)
                *list.rowHeight = node.Rect.Height;
            if (++index >= list.End)
            {
                if (index == list.End)
                    system.CreateNode(list.Container.DataPtr, 1).Height((list.Count - list.End) * *list.rowHeight);
                return false;
            }
            node = system.CreateNode(list.Container.DataPtr, index + 2);
            return true;
        }
    }
}

/// <summary>Controls whose shape may still change.</summary>
public static class Experimental
{
    public static ClippedListIterator GetClippedListIterator(this Gui gui, int count) => new(gui, count);
}
