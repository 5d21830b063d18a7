namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

/// <summary>A divider between segments of one line of a placement: at <see cref="Row" />, <see cref="Column" />, over <see cref="Width" /> columns.</summary>
internal readonly record struct Seam(int Row, int Column, int Width);
