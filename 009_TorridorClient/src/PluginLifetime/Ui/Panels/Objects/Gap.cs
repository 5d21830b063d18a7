namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

/// <summary>
/// Describes a horizontal gap in a single row.
/// </summary>
/// <param name="Row"> The row the gap lies in. </param>
/// <param name="Column"> The first column of the gap. </param>
/// <param name="Width"> The number of empty columns of the gap. </param>
internal readonly record struct Gap(
    int Row,
    int Column,
    int Width);
