using System;

namespace Torridor.Data;

/// <summary>
/// Disposable scope over an <see cref="Arena"/> frame: pops back to the captured position on
/// dispose, so everything allocated inside the scope is released wholesale when it ends.
/// Construct with an object initializer:
/// <code>
/// using (new ArenaScope { Arena = arena, Pos = arena.Pos })
/// {
///     // ... query execution allocates by arena.Push() ...
/// }
/// // Everything allocated inside the scope is gone now.
/// </code>
/// </summary>
internal struct ArenaScope : IDisposable
{
   public required Arena Arena;
   public required int Pos;
   public void Dispose ()
   {
      // Releases everything pushed after Pos, including allocations made by nested scopes that are
      // still open.
      Arena.PopTo(Pos);
   }
   }
