using System;
using System.Numerics;
using RalnoNia;

namespace Torridor.Ui.Controls;

/// <summary>The lift state of one drag list: press an item and drag it with a held left click, it keeps following the cursor, the grab point staying where the item was pressed.</summary>
internal struct DragReorder<TKey> where TKey : struct, IEquatable<TKey>
{
	private TKey? _dragged;
	private float _grabOffset;
	private float _pos;
	private float _settleUntil;
	private Vector2 _size;

	/// <summary>Lays out over the list direction (a vertical bar of rows) instead of a horizontal one (a bar of chips).</summary>
	public bool Vertical;

	/// <summary>The key currently lifted toward the cursor, <c>null</c> when nothing is, including in the frame a click released — <see cref="Dropped" /> tells those apart.</summary>
	public TKey? Dragged => _dragged;

	/// <summary>Set when a lifted item is released; reset by the host.</summary>
	public bool Dropped { get; set; }

	/// <summary>The layout rect of the dragged item's node in the latest dragging frame.</summary>
	public PgRect Rect { get; private set; }

	public bool IsDragging(TKey key) => _dragged is { } dragged && dragged.Equals(key);

	/// <summary>
	/// Stays true for half a second after a drop so neighbours can finish settling.
	/// </summary>
	public bool IsAnimating(Gui gui) => _dragged is not null || gui.Time.Elapsed < _settleUntil;

	/// <summary>Tracks the dragging of <paramref name="key" />'s item, <c>true</c> if it was lifted at the start of this frame.</summary>
	public unsafe bool Handle(Gui gui, Interactable actable, LayoutNode itemNode, TKey key, PgRect barRect)
	{
		var isDragged = IsDragging(key);
		// Raises the dragged item above its siblings so it draws over them.
		if (isDragged)
			gui.SetZIndex(gui.State.ZIndex + 10);
		DragArgs drag = default;
		if (actable.OnDrag(ref drag))
		{
			if (!IsDragging(key))
			{
				// Lifting needs at least 4 pixels of movement along the list direction, so
				// ordinary clicks don't start a drag.
				var deltaStart = Vertical ? drag.AccumulatedDragDelta.Y : drag.AccumulatedDragDelta.X;
				if (MathF.Abs(deltaStart) < 4f)
					return false;
				_dragged = key;
				// Keeps the distance from the item's leading edge to the press point, so the item
				// doesn't jump to the cursor.
				_grabOffset = Vertical ? drag.DragStartPosition.Y - itemNode.Rect.Top : drag.DragStartPosition.X - itemNode.Rect.X;
				_size = itemNode.Rect.Size;
			}

			// Clamps the item inside the bar; Max keeps the upper bound at or above the lower one
			// when the item is bigger than the bar.
			_pos = Vertical
				? Math.Clamp(drag.CurrentDragPosition.Y - _grabOffset, barRect.Top, MathF.Max(barRect.Top, barRect.Bottom - _size.Y))
				: Math.Clamp(drag.CurrentDragPosition.X - _grabOffset, barRect.Left, MathF.Max(barRect.Left, barRect.Right - _size.X));
			Rect = itemNode.Rect;
		}
		else if (isDragged && !gui.Input.OnMouseHold())
		{
			_dragged = null;
			Dropped = true;
			_settleUntil = gui.Time.Elapsed + 0.5f;
		}

		// Returns the state from before this frame, so it stays true in the frame of the drop.
		return isDragged;
	}

	/// <summary>Lifts <paramref name="itemNode" /> out of its flow to follow the cursor, leaving a spacer of its size in its place whose rect is returned. Passes <paramref name="itemNode" />'s rect when the key isn't dragged.</summary>
	public unsafe PgRect LiftOut(Gui gui, LayoutNode itemNode, TKey key)
	{
		if (!IsDragging(key))
			return itemNode.Rect;

		// The spacer of the remembered size holds the slot, so the rest of the list doesn't
		// collapse under the lifted item.
		using var _ = gui.Node(_size.X, _size.Y).Enter();
		// The item moves to root coordinates, pinned to the spacer across the list and to the
		// cursor-following position along it.
		itemNode.Width(_size.X).Height(_size.Y).PositionRelativeToRoot();
		if (Vertical)
			itemNode.SelfOffset(gui.CurrentNode.Rect.X, _pos);
		else
			itemNode.SelfOffset(_pos, gui.CurrentNode.Rect.Y);
		return gui.CurrentNode.Rect;
	}
}

internal static class DragReorder
{
	/// <summary>Swaps the element at <paramref name="from" /> with its neighbour once the dragged rect's leading edge is past the neighbour's middle.</summary>
	/// <remarks>Over the drag direction (x) unless <paramref name="vertical" />.</remarks>
	public static bool TrySwap<T>(System.Collections.Generic.List<T> items, int from, PgRect draggedRect, ReadOnlySpan<PgRect> rects, out int to, bool vertical = false)
	{
		to = -1;
		if (from < 0 || from >= rects.Length)
			return false;
		// The direction comes from where the dragged centre sits relative to its own slot's
		// centre.
		var towardsEnd = vertical ? draggedRect.Center.Y > rects[from].Center.Y : draggedRect.Center.X > rects[from].Center.X;
		to = towardsEnd ? from + 1 : from - 1;
		// Fails at either end of the list, and also when rects and items differ in length.
		if (to < 0 || to >= items.Count || to >= rects.Length)
			return false;
		bool pastMiddle;
		if (vertical)
			pastMiddle = towardsEnd ? draggedRect.Bottom > rects[to].Center.Y : draggedRect.Top < rects[to].Center.Y;
		else
			pastMiddle = towardsEnd ? draggedRect.Right > rects[to].Center.X : draggedRect.Left < rects[to].Center.X;
		if (!pastMiddle)
			return false;
		(items[from], items[to]) = (items[to], items[from]);
		return true;
	}
}
