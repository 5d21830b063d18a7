using System.Runtime.InteropServices;

namespace RalnoNia;

/// <summary>
/// A gap between the child elements of an element, given in pixels or as a percentage.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct Gap
{
    /// <summary>
    /// Type and Value use the same layout as Margin and Padding: the mode at 0 and the shared value
    /// slot at 4.
    /// </summary>
    [FieldOffset(0)] public GapMode Type;
    [FieldOffset(4)] public float Value;

    /// <summary>
    /// An index in an array
    /// </summary>
    [FieldOffset(4)]
    public int IndexOfProportions;
    
    /// <summary>
    /// IndexOfProportions is written first so that Value, which shares its bytes, keeps the given
    /// number.
    /// </summary>
    public Gap(float value, GapMode type) {
        IndexOfProportions = 0;
        Value = value;
        Type = type;
    }
        
    public static Gap Percentage(float percentage) => new(percentage, GapMode.Percentage);
    public static Gap Pixels(float pixels) => new(pixels, GapMode.Pixels);
    public static implicit operator Gap(float val) => new(val, GapMode.Pixels);
    /// <summary>
    /// A bare mode converts with a value of 0.
    /// </summary>
    public static implicit operator Gap(GapMode type) => new(0f, type);

    /// <summary>
    /// IndexOfProportions is not compared separately; it shares its bytes with Value.
    /// </summary>
    public static bool operator ==(Gap a, Gap b) =>
        a.Value == b.Value && a.Type == b.Type;

    public static bool operator !=(Gap a, Gap b) => a.Value != b.Value || (a.Type != b.Type);

    public override string ToString() {
        return $"Type: {Type}, Value: {Value}";
    }
}
