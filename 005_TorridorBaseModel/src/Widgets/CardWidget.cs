using System;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Torridor.BaseModel.Widgets;

/// <summary>The cover variants of a card.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<CardCover>))]
internal enum CardCover {
  /// <summary>
  /// None comes first, so it is the default cover.
  /// </summary>
  None,
  Icon,
  Field
}

/// <summary>One block of a card layout.</summary>
internal struct LayoutBlock {
  [Description(description: "The block's id; it stays the same in every variant.")]
  public required Guid Id;
  public required int Width;
  public required int Height;
  /// <summary>
  /// Row and Column are 0 unless set, while Width and Height must always be given.
  /// </summary>
  public int Row;
  public int Column;
  public required LayoutControl LayoutControl;
  public bool CanGrow;
}
