/*
 * Describes an offset as either a pixel amount or a fraction of a context size, and turns it into
 * pixels through Compute.
 */
namespace RalnoNia;

public struct Offset {
    public float Value;
    public OffsetMode Type;

    public int IndexOfProportions;
    
    public Offset(float value, OffsetMode type) {
        Value = value;
        Type = type;
        IndexOfProportions = 0;
    }

    /// <summary>
    /// Percentage mode multiplies by contextSize, so Value 0.25 with contextSize 400 gives 100;
    /// every other mode returns Value unchanged.
    /// </summary>
    public float Compute(float contextSize) {
        return Type switch {
            OffsetMode.Percentage => Value * contextSize,
            _ => Value
        };
    }
        
    public static Offset Percentage(float percentage) => new(percentage, OffsetMode.Percentage);
    public static Offset Pixels(float pixels) => new(pixels, OffsetMode.Pixels);
    public static implicit operator Offset(float val) => new(val, OffsetMode.Pixels);
    public static implicit operator Offset(OffsetMode type) => new(0f, type);

    /// <summary>
    /// IndexOfProportions has its own field here rather than overlapping Value, and it is left out
    /// of equality.
    /// </summary>
    public static bool operator ==(Offset a, Offset b) =>
        a.Value == b.Value && a.Type == b.Type;

    public static bool operator !=(Offset a, Offset b) => a.Value != b.Value || (a.Type != b.Type);

    public override string ToString() {
        return $"Type: {Type}, Value: {Value}";
    }
}
