using System.Numerics;
using Torridor.BaseModel.Widgets;

namespace Torridor.Ui;

/// <summary>The selection and the in-progress drag while a layout is edited.</summary>
internal sealed class LayoutEditSession
{
    /// <summary>The layout the selection is on.</summary>
    public object? SelectedLayout;

    /// <summary>The selected block's id, or none.</summary>
    public Guid Selected;

    /// <summary>Whether the selection has been drawn.</summary>
    public bool SelectionDrawn;

    /// <summary>The drag in progress, if one is.</summary>
    public LayoutDrag? Drag;
}

/// <summary>A block being dragged from <see cref="Source"/> towards <see cref="Target"/>.</summary>
internal sealed class LayoutDrag(object source, LayoutBlock block, Vector2 grab, Guid? staysWith)
{
    /// <summary>Where the block came from.</summary>
    public readonly object Source = source;

    /// <summary>The block being dragged.</summary>
    public readonly LayoutBlock Block = block;

    /// <summary>The offset from the block's top-left corner to the pointer as it's grabbed.</summary>
    public readonly Vector2 Grab = grab;

    /// <summary>The block this drag stays with, if any.</summary>
    public readonly Guid? StaysWith = staysWith;

    /// <summary>The current drop target; starts as the source.</summary>
    public object? Target = source;

    public object? Claim;

    public bool InsideDragged;

    /// <summary>Whether the drop has been made.</summary>
    public bool Dropped;
}
