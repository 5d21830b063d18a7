/*
 * Replays a list of glyph layout property changes so a caller can get the font and user data in
 * effect at any point in it. GlyphLayoutPropertyDelta records one change as a type tag plus a
 * payload whose fields overlap at offset 4. GlyphLayoutProperties holds the accumulated result,
 * and the reader walks the delta view one entry per call, keeping its position between calls.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using RalnoNia.Internal;
using static RalnoNia.Rendering.PropertyStack<RalnoNia.GlyphLayoutProperties, RalnoNia.GlyphLayoutPropertyDelta,
            RalnoNia.GlyphLayoutPropertyDelta.GlyphLayoutPropertyType>;

namespace RalnoNia;

public struct GlyphLayoutProperties {
    public PgFont Font;
    public uint   UserData;
    public static bool operator ==(GlyphLayoutProperties a, GlyphLayoutProperties b) {
        return a.Font == b.Font 
               && a.UserData == b.UserData;
    }
    
    public static bool operator !=(GlyphLayoutProperties a, GlyphLayoutProperties b) {
        return !(a == b);
    }
    
    /// <summary>
    /// Throws on every call, so values of this type are compared only through == and !=.
    /// </summary>
    public override readonly bool Equals(object? obj) {
        throw new Exception("Bad idea");
    }
}

[StructLayout(LayoutKind.Explicit)]
public struct GlyphLayoutPropertyDelta {
    [FieldOffset(0)]
    public GlyphLayoutPropertyType Type;
    
    [FieldOffset(4)]
    public PgFont          Font;
    [FieldOffset(4)]
    public uint            UserData;
    [FieldOffset(4)]
    public Vector4         valueData;


    /// <summary>
    /// valueData spans the overlapped payload, so two deltas are equal only when their tags match
    /// and the bytes behind the active field match too.
    /// </summary>
    public static bool operator ==(GlyphLayoutPropertyDelta a, GlyphLayoutPropertyDelta b) {
        return a.Type == b.Type 
               && a.valueData == b.valueData;
    }
    
    public static bool operator !=(GlyphLayoutPropertyDelta a, GlyphLayoutPropertyDelta b) {
        return !(a == b);
    }
    
    public enum GlyphLayoutPropertyType {
        None,
        Font,
        UserData,
    }
}

public ref struct GlyphLayoutPropertyDeltaReader {
    public GlyphLayoutProperties Properties;    
    View<GlyphLayoutPropertyDelta> PropertyDeltas;
    private int CurrentPropertyStateIndex;
    
    public static GlyphLayoutPropertyDeltaReader Create(View<GlyphLayoutPropertyDelta> propertyDeltas) {   
        GlyphLayoutPropertyDeltaReader reader = new() {
            PropertyDeltas = propertyDeltas,
            CurrentPropertyStateIndex = 0
        };
        return reader;
    }
    /// <summary>
    /// A state index of N means deltas 0 to N-1 have been applied. Callers loop until it returns
    /// false: from 3 toward 5 it applies delta 3, then delta 4, then returns false. Going back from
    /// 5 to 2 first resets to the empty state with type None, and later calls reapply deltas 0 and
    /// 1.
    /// </summary>
    public unsafe bool AdvanceOneTowards(int propertyStateIndex, out GlyphLayoutPropertyDelta.GlyphLayoutPropertyType type) {
        type = GlyphLayoutPropertyDelta.GlyphLayoutPropertyType.None;
        if (propertyStateIndex == CurrentPropertyStateIndex)
            return false;
        if (propertyStateIndex < CurrentPropertyStateIndex) {
            CurrentPropertyStateIndex = 0;
            Properties = default;
            return true;
        }

        GlyphLayoutPropertyDelta* delta = PropertyDeltas.GetPtr(CurrentPropertyStateIndex);
        type = delta->Type;
        // A None tag, or any tag without a case here, changes no property but still advances the
        // index.
        switch (type) {
            case GlyphLayoutPropertyDelta.GlyphLayoutPropertyType.Font: Properties.Font = delta->Font; break; 
            case GlyphLayoutPropertyDelta.GlyphLayoutPropertyType.UserData: Properties.UserData = delta->UserData;; break; 
        }
        CurrentPropertyStateIndex++;
        return true;
    }

}
