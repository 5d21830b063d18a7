namespace Torridor.Data;

/// <summary>
/// A pointer into an <see cref="Arena"/>, stored as an offset from a base position.
/// A null pointer is stored as zero.
/// </summary>
internal struct RelativePtr
{
   public nint Offset;

   public unsafe RelativePtr (Arena arena, int basePos, void* ptr)
   {
      // Null maps to zero, so a pointer located exactly at basePos also yields offset zero.
      Offset = ptr == null ? 0 : arena.PosOf(ptr) - basePos;
      }
   }
