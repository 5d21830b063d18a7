using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Torridor.BaseModel.Widgets;

/// <summary>
/// One variant of a block layout, for a number of columns.
/// </summary>
[Description("One variant of a block layout, for a number of columns.")]
internal class LayoutData
{
  /// <summary>
  /// Defaults to the widest variant, 4 columns.
  /// </summary>
  [Description("The column count this variant is for: 4, 2 or 1.")]
  public int Columns = ColumnCounts[0];

  /// <summary>
  /// The column counts the variants a layout stands ready for.
  /// </summary>
  public static readonly int[] ColumnCounts = [ 4, 2, 1 ];

  public List<LayoutBlock> Blocks = [];
}

/// <summary>
/// One control of a block layout: the field it draws, the widget that draws it, and that
/// widget's own data.
/// </summary>
internal record struct LayoutControl
{
  /// <summary>
  /// The field the control draws.
  /// </summary>
  [Description("The field the block draws, by full key; none for a block that draws the object or nothing.")]
  public Guid FldId;

  /// <summary>
  /// The id of the widget that draws the block.
  /// </summary>
  [Description("The widget, by key.")]
  public Guid ControlId;

  /// <summary>
  /// The widget's own data, as its declaration describes it.
  /// </summary>
  [Description("The widget's own data, as its declaration describes it."), JsonConverter(typeof(Torridor.Data.Model.RawJsonConverter))]
  public string ControlData;
}
