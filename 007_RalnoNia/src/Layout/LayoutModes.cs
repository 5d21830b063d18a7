namespace RalnoNia;

/// <summary>
/// How a Size is resolved. FitContent is zero, so a zeroed Size fits its content.
/// </summary>
public enum SizeMode
{
    FitContent,
    Expand,
    Percentage,
    Pixels,
    Ratio,
    FitLargestContentElement,
    Blend,
    PercentOf,
    Fit = FitContent,
}

public enum PaddingMode { Pixels, Percentage }

public enum MarginMode { Pixels, Percentage }

public enum GapMode { Pixels, Percentage }

public enum OffsetMode { Pixels, Percentage }

public enum Axis
{
    X,
    Y,
    Horizontal = X,
    Row = X,
    Vertical = Y,
    Column = Y,
}

/// <summary>
/// Sizes that read well without the Size prefix (using static RalnoNia.Measures).
/// </summary>
public static class Measures
{
    public static Size Expand => Size.Expand();
    public static Size Fit => Size.Fit;
}

/// <summary>
/// Imported statically beside Measures; it holds nothing yet.
/// </summary>
public static class Constraints
{
}
