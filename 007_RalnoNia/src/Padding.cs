/*
 * Describes padding as a mode plus a value in pixels or as a percentage, and float and mode values
 * convert to it implicitly. Value and IndexOfProportions overlap at offset 4, so only one of them
 * is meaningful at a time.
 */
using System.Runtime.InteropServices;

namespace RalnoNia;

[StructLayout(LayoutKind.Explicit)]
public struct Padding
{
    [FieldOffset(0)] public PaddingMode Type;
    [FieldOffset(4)] public float Value;
        
    /// <summary>
    /// An index in an array
    /// </summary>
    [FieldOffset(4)]
    public int IndexOfProportions;
    
    /// <summary>
    /// IndexOfProportions is written first so that Value, stored into the same bytes, is what
    /// remains.
    /// </summary>
    public Padding(float value, PaddingMode type) {
        IndexOfProportions = 0;
        Value = value;
        Type = type;
    }
        
    public static Padding Percentage(float percentage) => new(percentage, PaddingMode.Percentage);
    public static Padding Pixels(float pixels) => new(pixels, PaddingMode.Pixels);
    public static implicit operator Padding(float val) => new(val, PaddingMode.Pixels);
    public static implicit operator Padding(PaddingMode type) => new(0f, type);
        
    /// <summary>
    /// Compares only Value and Type; an index stored at offset 4 takes part only through its float
    /// view.
    /// </summary>
    public static bool operator ==(Padding a, Padding b) =>
        a.Value == b.Value && a.Type == b.Type;

    public static bool operator !=(Padding a, Padding b) => a.Value != b.Value || (a.Type != b.Type);

    public override string ToString() {
        return $"Type: {Type}, Value: {Value}";
    }
}
