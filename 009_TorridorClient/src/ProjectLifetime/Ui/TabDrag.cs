using System.Numerics;
using RalnoNia;

namespace Torridor.Client.ProjectLifetime.Ui;

/// <summary>
///     State for one drag of a tab between <see cref="TabPanel"/>s.
///     Only one drag runs at a time - starting another while this is assigned is declined.
/// </summary>
sealed class TabDrag
{
    public required Tab Tab;
    public required TabPanel OriginPanel;
    /// <summary>
    ///     Where the tab sat in <see cref="OriginPanel"/> when the drag began - where it is restored to if
    ///     it's dropped over no panel.
    /// </summary>
    public required int OriginIndex;
    /// <summary>
    /// Pointer offset within the tab when grabbed, so the floating tab stays under the cursor at
    /// the same spot.
    /// </summary>
    public required Vector2 GrabOffset;

    /// <summary>
    ///     The panel currently showing the tab, or null while it's over no panel at all.
    /// </summary>
    public TabPanel? AttachedPanel;
    /// <summary>
    /// Only set when the tab enters a panel other than the origin; a drop back on the origin leaves
    /// the tab where it was.
    /// </summary>
    public int InsertIndex;

    /// <summary>
    ///     The panel whose edge is being dropped onto, or null while the drop point is over no panel.
    /// </summary>
    public TabPanel? DropPanel;
    /// <summary>
    /// Only meaningful while DropPanel is non-null.
    /// </summary>
    public TabPanel.DropZone DropZone;
}

/// <summary>
///     What a dragged tab carries under the "torridor-tab" tag, for drop targets outside the tab panels.
/// </summary>
struct TabDragPayload
{
    public Guid TabId;
}
