namespace Torridor.Ui;

/// <summary>A layout width and height.</summary>
public readonly record struct LayoutSize(int Width, int Height);
