using RalnoNia;

namespace Torridor.Client.ProjectLifetime.Ui;

/// <summary>
///     A tree of <see cref="TabPanel"/> and their divisions.
/// </summary>
class SplitItem
{
    /// <summary>
    /// Ids are unique per process only, as a counter that is never reset, and are not saved.
    /// </summary>
    static int _nextId;

    /// <summary>
    /// Used as the data scope for the leaf's draw, so panel state follows the item across frames.
    /// </summary>
    public readonly int Id = ++_nextId;
    /// <summary>
    /// Exactly one of TabPanel and Split is set; the tree walks use Split! when TabPanel is null.
    /// </summary>
    public TabPanel? TabPanel;
    public Split? Split;
    public SplitItem? Parent;
    public PgRect Rect;

    /// <summary>
    ///     Returns a new <see cref="SplitItem"/> without connecting it to a parent.
    /// </summary>
    public static SplitItem ForTabPanel(TabPanel tabPanel)
    {
        var splitItem = new SplitItem { TabPanel = tabPanel };
        // Keeps the panel's back-reference in step, since splitting and closing navigate from
        // tabPanel.Leaf.
        tabPanel.Leaf = splitItem;
        return splitItem;
    }

    /// <summary>
    ///     Returns a new <see cref="SplitItem"/> without connecting it to a parent.
    /// </summary>
    public static SplitItem ForSplit(Split split)
    {
        var splitItem = new SplitItem { Split = split };
        // Only the children's parents are set here; the new item's own Parent is set by the
        // caller, for instance in ReplaceChild.
        split.First.Parent = splitItem;
        split.Second.Parent = splitItem;
        return splitItem;
    }
}
