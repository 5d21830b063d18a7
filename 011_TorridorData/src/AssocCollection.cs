using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Torridor.Data.DatabaseLayer;

namespace Torridor.Data;

/// <summary>An ordered collection of associated objects. Callers change the list through this class
/// rather than through the ids directly.</summary>
/// <typeparam name="T">Is the object type.</typeparam>
public readonly struct AssocCollection<T> :
    System.Collections.Generic.IEnumerable<T> where T : struct, ITransactionObject
{
    private readonly DbSession session;
    private readonly Guid objId;
    private readonly Guid fldId;
    private readonly Guid otherFldId;
    private readonly Arena? arena = null;

    /// <summary>Creates an instance over an association field of an object.</summary>
    /// <param name="session">Is the session.</param>
    /// <param name="objId">Is the from object.</param>
    /// <param name="fldId">Is the association field.</param>
    /// <param name="otherFldId">Is the field on the other side of the association.</param>
    public AssocCollection(DbSession session, Guid objId, Guid fldId, Guid otherFldId)
    {
        this.session = session;
        this.objId = objId;
        this.fldId = fldId;
        this.otherFldId = otherFldId;
    }

    /// <summary>Creates an instance whose values are read within a given arena.</summary>
    /// <param name="collection">Is the collection being derived from.</param>
    /// <param name="arena">Is the arena the values are read within.</param>
    private AssocCollection(AssocCollection<T> collection, Arena arena)
    {
        // Copies every field first, then replaces only the arena.
        this = collection;
        this.arena = arena;
    }

    /// <summary>Creates an instance over values that live within a given arena. Otherwise the values
    /// are read within the session frame arena.</summary>
    /// <param name="arena">Is the arena the values live within.</param>
    /// <returns>The collection.</returns>
    internal AssocCollection<T> In(Arena arena) => new(this, arena);

    /// <summary>Gets the arena the values are read within.</summary>
    private Arena Arena => arena ?? session.FrameArena;

    /// <summary>Gets the amount of objects in the association.</summary>
    public int Count => session.GetAsoCount(objId, fldId);

    /// <summary>Gets the ids of the associated objects. The span lives within the arena the values are
    /// read within.</summary>
    public ReadOnlySpan<Guid> Ids => session.GetAsoValues(objId, fldId, Arena);

    /// <summary>Checks whether an object is in the association. The values are read within an arena
    /// scope that is recycled here.</summary>
    /// <param name="item">Is the object to find.</param>
    /// <returns>True when it is associated.</returns>
    public bool Contains(T item)
    {
        // A short-lived scope is used instead of this collection's arena, so Contains leaves
        // nothing allocated behind.
        using var scope = session.Arena.Scope();
        return session.GetAsoValues(objId, fldId, scope.Arena).Contains(item.ObjId);
    }

    /// <summary>Adds an object to the association.</summary>
    /// <param name="item">Is the object to add.</param>
    public void Add(T item)
    {
        session.LinkAso(objId, fldId, item.ObjId, otherFldId);
    }

    /// <summary>Removes an object from the association.</summary>
    /// <param name="item">Is the object to remove.</param>
    /// <returns>True when the object was associated.</returns>
    public bool Remove(T item)
    {
        return session.UnlinkAso(objId, fldId, item.ObjId, otherFldId);
    }

    /// <summary>Removes all the objects from the association.</summary>
    public void Clear()
    {
        session.ClearAso(objId, fldId);
    }

    /// <summary>Gets an enumerator over the associated objects. The ids are read when MoveNext is
    /// first called.</summary>
    /// <returns>The enumerator.</returns>
    public Enumerator GetEnumerator()
    {
        // The arena is fixed when the enumerator is created; the ids themselves are read later, in
        // MoveNext.
        return new Enumerator(session, objId, fldId, Arena);
    }

    /// <inheritdoc />
    System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>Enumerates an association, the object ids are read in the first MoveNext, within the
    /// given arena.</summary>
    public struct Enumerator : System.Collections.Generic.IEnumerator<T>
    {
        private readonly DbSession session;
        private readonly Guid objId;
        private readonly Guid fldId;
        private readonly Arena arena;
        private unsafe Guid* ids;
        private int count;
        private int index;

        /// <summary>Initializes a new instance.</summary>
        /// <param name="session">Is the session.</param>
        /// <param name="objId">Is the from object.</param>
        /// <param name="fldId">Is the association field.</param>
        /// <param name="arena">Is the arena the values are read within.</param>
        internal unsafe Enumerator(DbSession session, Guid objId, Guid fldId, Arena arena)
        {
            this.session = session;
            this.objId = objId;
            this.fldId = fldId;
            this.arena = arena;
            // An index of -1 lets the first MoveNext step to 0.
            index = -1;
            // A negative count marks the ids as not read yet.
            count = -1;
        }

        /// <inheritdoc />
        public unsafe T Current => new T { DbSession = session, ObjId = ids[index] };

        /// <inheritdoc />
        object IEnumerator.Current => Current;

        /// <inheritdoc />
        public unsafe bool MoveNext()
        {
            if (count < 0)
            {
                var span = session.GetAsoValues(objId, fldId, arena);
                // A span cannot be kept in this field, so its start is kept as a pointer. The
                // pointer stays usable only while the arena memory it points into is not recycled.
                // Links made after this read are not seen.
                ids = (Guid*)Unsafe.AsPointer(ref MemoryMarshal.GetReference(span));
                count = span.Length;
            }
            // Once the count is reached, every later call keeps returning false.
            return ++index < count;
        }

        /// <inheritdoc />
        public void Reset()
        {
            // Resetting count makes the next MoveNext read the ids again, into the same arena.
            index = -1;
            count = -1;
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }
    }
}
