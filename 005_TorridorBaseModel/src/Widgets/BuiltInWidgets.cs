namespace Torridor.BaseModel.Widgets;

/// <summary>
/// The ids a layout names its built-in widgets by.
/// </summary>
internal static class BuiltInWidgets
{
  /// <summary>
  /// Stored layouts name widgets by these ids, so changing one breaks every document that uses it.
  /// </summary>
  public static readonly Guid Tabs = new( "5b8f2e64-1c3a-4d7e-9a21-7e4c0b9d3f58" );
  public static readonly Guid Group = new( "2dc9e7fa-20b1-4e24-b013-30f703086edb" );
}

/// <summary>One tab of a tabs block ‚Äì its title, and the layout it holds.</summary>
internal sealed class LayoutTab
{
  public Guid Id;
  public string Name = "";
  /// <summary>
  /// The raw converter keeps the nested layout as JSON text, so it is not typed as an object here.
  /// </summary>
  [System.Text.Json.Serialization.JsonConverter( typeof( Data.Model.RawJsonConverter ) )]
  public string Layout;
}

/// <summary>A tabs block's own data.</summary>
internal sealed class TabsData
{
  public List<LayoutTab> Tabs = new();
}

/// <summary>A group's own data ‚Äì its title, and the columns it contains.</summary>
internal sealed class GroupData
{
  /// <summary>
  /// A new group starts with the localized default title.
  /// </summary>
  public string Name = BaseModelText.Group;
  [System.Text.Json.Serialization.JsonConverter( typeof( Data.Model.RawJsonConverter ) )]
  public string Layout;
}
