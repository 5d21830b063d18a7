using System.Runtime.InteropServices;
using RalnoNia.Memory;
using static RalnoNia.Internal.ContextStack;

namespace RalnoNia;
/// <summary>
/// <para>
/// Represents a Size for a <see cref="LayoutNode"/>.
/// </para>
/// <para>
/// Size Types:
/// <list type="bullet">
/// <item>Expand = works how flex grow works at the moment, normalizes all the flex grows to total 1</item>
/// <item>FitContent = makes the element only as big on that axis as it has to be to encompass the content inside.</item>
/// <item>Percentage = makes the element take up the given percentage of it's parent's assigned size. Percentage is clamped 0 to 1</item>
/// <item>Pixels = Makes the element take up exactly the amount of pixels given. Sizes are still constrained to be no smaller than their min and max sizes.</item>
/// <item>Ratio = The primary axis acts like expand. The secondary axis size is a function of the primary axis size such that the next element's size is its own width (in horizontal flex layout) times the proportion of its aspect ratio.</item>
/// </list>
/// Note: <strong>Expand</strong> determines the sizes of the nodes in this order: (Min sizes, Max sizes, Basis sizes) to distribute the remaining space.<br/>
/// If the basis size is determined before the max size, then then max size would constrain what the basis size distributed to it could be and the remaining extra space would be wasted.
/// </para>
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct Size {
    /// <summary>
    /// Byte size of the struct: the 4-byte mode followed by the 4-byte slot that Value and
    /// IndexOfProportions share.
    /// </summary>
    public const int SIZE = sizeof(uint) + sizeof(float);
    /// <summary>
    /// Type of the size. <br/>
    /// Note: <strong>Expand</strong> determines the sizes of the nodes in this order: (Min sizes, Max sizes, Basis sizes) to distribute the remaining space.<br/>
    /// If the basis size is determined before the max size, then then max size would constrain what the basis size distributed to it could be and the remaining extra space would be wasted.
    /// </summary>
    [FieldOffset(0)]
    public SizeMode Type;
    /// <summary>
    /// Pixels or Percentage. (0.0 to 1.0)
    /// </summary>
    [FieldOffset(4)] 
    public float Value;
    
    /// <summary>
    /// An index in an array
    /// </summary>
    [FieldOffset(4)]
    public int IndexOfProportions;
    
    /// <summary>
    /// Value and IndexOfProportions overlap, so Value is assigned last and survives;
    /// IndexOfProportions is set first only to satisfy definite assignment.
    /// </summary>
    public Size(float value, SizeMode type) {
        IndexOfProportions = 0;
        Value = value;
        Type = type;
    }

    public static Size Fit => new Size(1.0f, SizeMode.FitContent);
    public static Size Expand() => new Size(1.0f, SizeMode.Expand);
    public static Size Expand(float weight) => new Size(weight, SizeMode.Expand);
    public static Size Percentage(float percentage) => new Size(percentage, SizeMode.Percentage);
    public static Size Pixels(float pixels) => new Size(pixels, SizeMode.Pixels);
    public static Size Ratio(float ratio) => new Size(ratio, SizeMode.Ratio);

    /// <summary>
    /// Appends an entry to the node's system-wide PercentOf list and stores its index in place of
    /// the float value; the Size is only meaningful while that list is intact.
    /// </summary>
    public static unsafe Size PercentOf(LayoutNode node, float percentage) {
        ArenaList<PercentOfEntry>* pctDepDataPtr = &node.DataPtr->System->NodeData.PercentOfEntries; 
        
        int indexOf = (int)pctDepDataPtr->Count;
        pctDepDataPtr->Add(new PercentOfEntry() {
            TargetNode = node.DataPtr,
            Percentage = percentage
        });
        // The object initializer runs after the constructor, so the index overwrites the 0f
        // written into the shared slot.
        return new Size(0f, SizeMode.PercentOf) {IndexOfProportions = indexOf };
    }
    
    /// <summary>
    /// A bare number converts to a pixel size, e.g. 12f becomes Pixels 12.
    /// </summary>
    public static implicit operator Size(float val) => new(val, SizeMode.Pixels);
    /// <summary>
    /// A bare mode converts with a value of 0, so a mode that reads Value sees 0 unless one is set
    /// later.
    /// </summary>
    public static implicit operator Size(SizeMode type) => new(0f, type);
    
    /// <summary>
    /// Value is compared as a float, so a PercentOf index is compared by its bit pattern
    /// reinterpreted as a float rather than as an int.
    /// </summary>
    public static bool operator ==(Size a, Size b) =>
        a.Value == b.Value && a.Type == b.Type;

    public static bool operator !=(Size a, Size b) => a.Value != b.Value || (a.Type != b.Type);

    public override string ToString()
    {
        // Any mode missing from this switch throws, so a new SizeMode needs a case here.
        return Type switch
        {
            SizeMode.Expand => $"Expand {Value}",
            SizeMode.FitContent => $"FitContent",
            SizeMode.Percentage => $"Percentage {Value}",
            SizeMode.Pixels => $"Pixels {Value}",
            SizeMode.Ratio => $"Ratio {Value}",
            SizeMode.FitLargestContentElement => $"FitLargestContentElement {Value}",
            SizeMode.Blend => $"Blend {Value}",
            SizeMode.PercentOf => $"PercentOf {IndexOfProportions}",
            _ => throw new Exception()
        };
    }
}
