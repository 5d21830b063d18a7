/*
 * Stores a position as two percentage offsets, one relative to the parent and one to the pivot,
 * which can also be read together as a Vector2.
 */
using System.Numerics;
using System.Runtime.InteropServices;

namespace RalnoNia;

[StructLayout(LayoutKind.Explicit)]
public struct RelativePos {
    [FieldOffset(0)]
    public Vector2 Values;
    [FieldOffset(0)]
    public float ParentPercentageOffset;
    [FieldOffset(4)]
    public float PivotPercentageOffset;

    /// <summary>
    /// Values is set first to satisfy definite assignment; the two float fields then overwrite its
    /// X and Y, which they overlay.
    /// </summary>
    public RelativePos(float parentPercentageOffset, float pivotPercentageOffset) {
        Values = new();
        ParentPercentageOffset = parentPercentageOffset;
        PivotPercentageOffset = pivotPercentageOffset;
    }

    /// <summary>
    /// Compares both offsets at once through the overlaid Vector2.
    /// </summary>
    public static bool operator ==(RelativePos a, RelativePos b) =>
        a.Values == b.Values;

    public static bool operator !=(RelativePos a, RelativePos b) => a.Values != b.Values;
        
    public override string ToString() {
        return $"ParentPercentageOffset: {ParentPercentageOffset}, PivotPercentageOffset: {PivotPercentageOffset}";
    }
}
