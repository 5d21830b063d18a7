/*
 * Disposing a glyph table releases its Lookup, State and Pending collections, then resets the
 * whole struct to default.
 */
using RalnoNia.Debugging;
using RalnoNia.Internal.Ds;
using RalnoNia.Utilities;

namespace RalnoNia.PlatformLayer.Optional.Text;

using SystemUnsafe = System.Runtime.CompilerServices.Unsafe;

public partial class SdfFontAtlas
{
    public partial struct GlyphTable
    {
        public void Dispose()
        {
            Lookup.Dispose();
            State.Dispose();
            Pending.Dispose();
            this = default;
        }
    }
}
