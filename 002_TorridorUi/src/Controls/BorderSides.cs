namespace Torridor.Ui.Controls;

/// <summary>The sides of a table cell that draw a border.</summary>
[Flags]
public enum BorderSides
{
    None = 0,
    Left = 1,
    Top = 2,
    Right = 4,
    Bottom = 8,
}
