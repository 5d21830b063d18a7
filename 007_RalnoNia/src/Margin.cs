/*
 * Describes a margin as a mode plus a value that is either a pixel count or a percentage. Value
 * and IndexOfProportions share the same four bytes, so writing one overwrites the other. The
 * factory methods and implicit conversions all go through the constructor.
 */
using System.Runtime.InteropServices;

namespace RalnoNia;

[StructLayout(LayoutKind.Explicit)]
public struct Margin
{
    [FieldOffset(0)] public MarginMode Type;
    [FieldOffset(4)] public float Value;
        
    /// <summary>
    /// An index in an array
    /// </summary>
    [FieldOffset(4)]
    public int IndexOfProportions;
    
    /// <summary>
    /// IndexOfProportions is assigned before Value because both occupy offset 4, so the value
    /// argument is what the field holds afterwards.
    /// </summary>
    public Margin(float value, MarginMode type) {
        IndexOfProportions = 0;
        Value = value;
        Type = type;
    }
        
    public static Margin Percentage(float percentage) => new(percentage, MarginMode.Percentage);
    public static Margin Pixels(float pixels) => new(pixels, MarginMode.Pixels);
    public static implicit operator Margin(float val) => new(val, MarginMode.Pixels);
    public static implicit operator Margin(MarginMode type) => new(0f, type);
        
    public static bool operator ==(Margin a, Margin b) =>
        a.Value == b.Value && a.Type == b.Type;

    public static bool operator !=(Margin a, Margin b) => a.Value != b.Value || (a.Type != b.Type);

    public override string ToString()
    {
        return $"Type: {Type}, Value: {Value}";
    }
}
