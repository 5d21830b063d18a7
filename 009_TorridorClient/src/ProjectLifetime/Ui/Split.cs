using RalnoNia;

namespace Torridor.Client.ProjectLifetime.Ui;

/// <summary>
///     A division of a <see cref="SplitItem"/> into two along <see cref="Axis"/>.
/// </summary>
sealed class Split
{
    public required SplitItem First;
    public required SplitItem Second;
    public Axis Axis;
    public ResizableSplitState SplitState;
    /// <summary>
    /// The ratio last written to the UI state file.
    /// </summary>
    public float SavedRatio;
    /// <summary>
    /// Last frame's ratio: a drag has stopped once the ratio equals it.
    /// </summary>
    public float PreviousRatio;
}

/// <summary>
///     The way directional focus and directional splits go from a panel.
/// </summary>
enum FocusDirection
{
    Left,
    Right,
    Up,
    Down,
}

/// <summary>
///     A closed tab kept for reopening, with the index it had.
/// </summary>
struct ClosedTabInfo
{
    public Tab ClosedTab;
    public int Idx;
}

/// <summary>
///     The ghost of a just-closed tab while it animates away; Idx -1 when there is none.
/// </summary>
struct ClosingTabInfo
{
    public int Idx;
    /// <summary>
    /// The animation's progress from 0 to 1; -1 just after the close.
    /// </summary>
    public float T;
    public string Title;
}
