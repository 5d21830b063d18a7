/*
 * Replays a list of glyph visual property changes so a caller can get the color, effect range and
 * user data in effect at any point in it. Each GlyphVisualPropertyDelta is a type tag with a
 * payload whose fields share offset 4. The reader applies the deltas one per call onto its
 * Properties and keeps its position between calls, so a forward walk costs one step per delta.
 */
using RalnoNia.Internal;
using System.Runtime.InteropServices;
using System.Numerics;
using static RalnoNia.Rendering.PropertyStack<RalnoNia.GlyphVisualProperties, RalnoNia.GlyphVisualPropertyDelta,
RalnoNia.GlyphVisualPropertyDelta.GlyphVisualPropertyType>;

namespace RalnoNia;

public struct GlyphVisualProperties {
    public PgColor    Color;
    public EffectRange EffectRange;
    public uint        UserData;
    /// <summary>
    /// EffectRange is compared through Equals and the other two fields with ==; the Equals(object)
    /// override below throws, so only these operators compare whole values.
    /// </summary>
    public static bool operator ==(GlyphVisualProperties a, GlyphVisualProperties b) {
        return a.Color == b.Color 
               && a.EffectRange.Equals(b.EffectRange) 
                && a.UserData == b.UserData;
    }
    
    public static bool operator !=(GlyphVisualProperties a, GlyphVisualProperties b) {
        return !(a == b);
    }
    
    public override readonly bool Equals(object? obj) {
        throw new Exception("Bad idea");
    }
}

[StructLayout(LayoutKind.Explicit)]
public struct GlyphVisualPropertyDelta {
    [FieldOffset(0)]
    public GlyphVisualPropertyType Type;
    
    [FieldOffset(4)]
    public PgColor     Color;
    [FieldOffset(4)]
    public EffectRange EffectRange;
    [FieldOffset(4)]
    public uint        UserData;
    [FieldOffset(4)]
    public Vector4     valueData;


    /// <summary>
    /// valueData covers the overlapped payload, so equality checks those bytes together with the
    /// tag, whichever field the tag selects.
    /// </summary>
    public static bool operator ==(GlyphVisualPropertyDelta a, GlyphVisualPropertyDelta b) {
        return a.Type == b.Type 
               && a.valueData == b.valueData;
    }
    
    public static bool operator !=(GlyphVisualPropertyDelta a, GlyphVisualPropertyDelta b) {
        return !(a == b);
    }
    
    public enum GlyphVisualPropertyType {
        None,
        Color,
        EffectRange,
        UserData,
    }
}

public ref struct GlyphVisualPropertyDeltaReader {
    public GlyphVisualProperties Properties;    
    View<GlyphVisualPropertyDelta> PropertyDeltas;
    private int CurrentPropertyStateIndex;
    
    public static GlyphVisualPropertyDeltaReader Create(View<GlyphVisualPropertyDelta> propertyDeltas) {   
        GlyphVisualPropertyDeltaReader reader = new() {
            PropertyDeltas = propertyDeltas,
            CurrentPropertyStateIndex = 0
        };
        return reader;
    }
    /// <summary>
    /// Moves the applied-delta count one step toward propertyStateIndex and reports which property
    /// changed. Going forward from 0 toward 2, it applies deltas 0 and 1 over two calls, and the
    /// third call returns false. A lower target clears Properties to default and returns true with
    /// type None, and later calls rebuild from delta 0.
    /// </summary>
    public unsafe bool AdvanceOneTowards(int propertyStateIndex, out GlyphVisualPropertyDelta.GlyphVisualPropertyType type) {
        type = GlyphVisualPropertyDelta.GlyphVisualPropertyType.None;
        if (propertyStateIndex == CurrentPropertyStateIndex)
            return false;
        if (propertyStateIndex < CurrentPropertyStateIndex) {
            CurrentPropertyStateIndex = 0;
            Properties = default;
            return true;
        }

        GlyphVisualPropertyDelta* delta = PropertyDeltas.GetPtr(CurrentPropertyStateIndex);
        type = delta->Type;
        // Tags with no case here, such as None, leave Properties unchanged but still consume the
        // delta.
        switch (type) {
            case GlyphVisualPropertyDelta.GlyphVisualPropertyType.Color: Properties.Color = delta->Color; break; 
            case GlyphVisualPropertyDelta.GlyphVisualPropertyType.EffectRange: Properties.EffectRange = delta->EffectRange; break; 
            case GlyphVisualPropertyDelta.GlyphVisualPropertyType.UserData: Properties.UserData = delta->UserData;; break; 
        }
        CurrentPropertyStateIndex++;
        return true;
    }

}
