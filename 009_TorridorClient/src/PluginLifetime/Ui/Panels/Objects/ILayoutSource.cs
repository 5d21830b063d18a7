using Torridor.BaseModel.Widgets;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

/// <summary>
/// Where a block layout view reads and stores its blocks: an object layout, a tab, a group.
/// </summary>
internal interface ILayoutSource
{
    /// <summary>The stored blocks, as JSON.</summary>
    string Json { get; }
    /// <summary>Changes when Json may have changed under the view.</summary>
    int Version { get; }
    /// <summary>The generated variants offered when nothing is stored.</summary>
    List<LayoutData> Generated();
    void Store(string json);
}

/// <summary>A widget that holds block layouts of its own.</summary>
internal interface ILayoutContainer
{
    /// <summary>Focuses the field in one of its layouts; false when none shows it.</summary>
    bool FocusField(Guid fieldId);
}

/// <summary>The sides of a block a resize moves.</summary>
[Flags]
internal enum Edges
{
    None = 0,
    Left = 1,
    Right = 2,
    Top = 4,
    Bottom = 8,
}
