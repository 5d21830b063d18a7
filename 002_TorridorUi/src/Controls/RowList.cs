using RalnoNia;
using Torridor.Ui.Controls.RowLists;

namespace Torridor.Ui.Controls;

public static partial class GuiControls
{
    /// <summary>The row list of this call site, kept across frames while the call site keeps asking for it.</summary>
    public static RowList<T> GetRowList<T>(this Gui gui) where T : struct, IEquatable<T> =>
        Host.ScopedGui.Current.GetObj<RowList<T>>();
}

/// <summary>
/// An editable list drawn row by row, one row per item of the caller's list and in its order: rows are
/// dragged to reorder and removed by their remove button. The list itself is left alone while it is
/// drawn; <see cref="Apply{TItem}"/> then makes the same move or removal on it.
/// </summary>
public sealed class RowList<T> where T : struct, IEquatable<T>
{
    private DragReorder<T> _reorder = new() { Vertical = true };
    private readonly List<T> _keys = [];
    private readonly List<PgRect> _rects = [];
    private LayoutNode _list;
    private int _removed = -1;
    private int _moveFrom = -1;
    private int _moveTo = -1;

    public ListScope<T> Begin(Gui gui, float verticalGap = 4f)
    {
        _keys.Clear();
        _rects.Clear();
        _removed = -1;
        _moveFrom = -1;
        _moveTo = -1;
        var scope = gui.Node().Name("row-list").Width(Size.Expand()).Gap(verticalGap).Enter();
        _list = gui.CurrentNode;
        return new ListScope<T>(this, scope);
    }

    /// <summary>Enters the row of the item with <paramref name="key"/>; the row's free space drags it when <paramref name="dragAndDrop"/>.</summary>
    public RowScope<T> Row(Gui gui, T key, bool dragAndDrop = true)
    {
        _keys.Add(key);
        var node = gui.Node().Name("row").Width(Size.Expand()).FlowX().Gap(6).ContentAlignY(0.5f);
        var scope = node.Enter();
        if (dragAndDrop)
        {
            var actable = node.GetInteractable();
            if (actable.OnHover() || _reorder.IsDragging(key))
                gui.SetCursor(PgCursor.Move);
            _reorder.Handle(gui, actable, node, key, _list.Rect);
            if (_reorder.IsDragging(key))
                gui.DrawSdBackgroundRect(4).SolidColor(Colors.SurfaceHover);
        }

        return new RowScope<T>(this, gui, scope, node, key);
    }

    /// <summary>The current row's remove button; a click removes the row's item on <see cref="Apply{TItem}"/>.</summary>
    public bool RemoveButton(Gui gui, string? tooltip = null)
    {
        if (!GuiControls.IconButton(gui, Icons.Cross, new Tooltip(tooltip ?? UiText.Remove, default), 22))
            return false;
        _removed = _keys.Count - 1;
        return true;
    }

    /// <summary>Removes or moves the item of <paramref name="items"/> the rows asked for; whether it changed.</summary>
    public bool Apply<TItem>(List<TItem> items)
    {
        var changed = false;
        if (_removed >= 0 && _removed < items.Count)
        {
            items.RemoveAt(_removed);
            changed = true;
        }
        // A move counts only without a removal, since the removal shifted the indices.
        else if (_moveFrom >= 0 && _moveFrom < items.Count && _moveTo >= 0 && _moveTo < items.Count)
        {
            (items[_moveFrom], items[_moveTo]) = (items[_moveTo], items[_moveFrom]);
            changed = true;
        }

        _removed = -1;
        _moveFrom = -1;
        _moveTo = -1;
        return changed;
    }

    internal void EndRow(Gui gui, LayoutNode node, T key) => _rects.Add(_reorder.LiftOut(gui, node, key));

    internal void End()
    {
        if (_reorder.Dragged is not { } dragged)
        {
            _reorder.Dropped = false;
            return;
        }

        // The dragged row trades places with the neighbour it passed the middle of.
        var from = _keys.IndexOf(dragged);
        if (DragReorder.TrySwap(_keys, from, _reorder.Rect, System.Runtime.InteropServices.CollectionsMarshal.AsSpan(_rects),
                out var to, vertical: true))
        {
            _moveFrom = from;
            _moveTo = to;
        }
    }
}
