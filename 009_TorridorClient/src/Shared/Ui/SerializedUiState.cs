namespace Torridor.Client.Shared.Ui;

/// <summary>
/// The workspace layout and the sidebar of one project, as UiStateFile writes it.
/// </summary>
internal sealed class SerializedUiState
{
    public int Version;
    public SerializedSplitItem? Root;
    public SerializedSidebar? Sidebar;
}

/// <summary>Exactly one of Tabs and Split is set.</summary>
internal sealed class SerializedSplitItem
{
    public SerializedTabs? Tabs;
    public SerializedSplit? Split;
}

internal sealed class SerializedSplit
{
    public SerializedSplitItem? First;
    public SerializedSplitItem? Second;
    public float Ratio;
    /// <summary>Whether the two parts lie one above the other.</summary>
    public bool Vertical;
}

internal sealed class SerializedSidebar
{
    public string[] PanelUrisInOrder = [];
    public string? ActivePanelUri;
}

internal sealed class SerializedTabs
{
    public string[] OpenTabsInOrder = [];
    /// <summary>The active tab's index into OpenTabsInOrder; -1 for none.</summary>
    public int ActiveTab;
}
