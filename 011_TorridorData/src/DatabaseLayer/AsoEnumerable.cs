/*
 * Enumerates the association targets stored under one object and field, where each row's key is
 * the 16-byte object id, the 16-byte field id, then the target's object id and field id.
 * AsoFldEnumerable holds only the store, the ids and the L1 cache, and opens a fresh cursor for
 * each enumeration. AsoFldEnumerator answers each MoveNext from the L1 cache by step index, or
 * walks the cursor and records the outcome there. The enumerator owns its cursor and must be
 * disposed, which foreach does.
 */
using System.Collections;

namespace Torridor.Data.DatabaseLayer {
    public struct AsoEnumeratorObj : IWithObjId {
        public Guid ObjId { readonly get; set; }
        public Guid FldId;
    }

    public struct AsoFldEnumerable : IEnumerable<AsoEnumeratorObj> {
        private readonly TransactionalKvStore _store;
        private readonly Guid _objId;
        private readonly Guid _fldId;
        private readonly L1Caching _l1Caching;

        internal AsoFldEnumerable(TransactionalKvStore store, Guid objId, Guid fldId, L1Caching l1Caching) {
            _store = store;
            _objId = objId;
            _fldId = fldId;
            _l1Caching = l1Caching;
        }

        /// <summary>
        /// Each call opens a new cursor, so two enumerations of the same value run independently of
        /// each other.
        /// </summary>
        public readonly AsoFldEnumerator GetEnumerator() =>
            new AsoFldEnumerator(_store.CreateCursor(), _objId, _fldId, _l1Caching);

        readonly IEnumerator<AsoEnumeratorObj> IEnumerable<AsoEnumeratorObj>.GetEnumerator() => GetEnumerator();
        readonly IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Torridor.Data.DatabaseLayer {
    /// <summary>
    /// Walks the association rows under an (object, field) prefix. Each step is recorded in the
    /// pass's L1 memory, so a pass that repeats the last one's reads takes them from there.
    /// </summary>
    public struct AsoFldEnumerator : IEnumerator<AsoEnumeratorObj> {
        private readonly TransactionalKvStore.Cursor _cursor;
        private readonly Guid _objId;
        private readonly Guid _fldId;
        private readonly L1Caching _l1Caching;
        /// <summary>
        /// _index is the step MoveNext is on, and _cursorIndex counts the 64-byte rows the cursor
        /// has passed since the prefix start; the two differ by one only when the cursor sits on
        /// the previous step's row.
        /// </summary>
        private int _index;
        private int _cursorIndex;

        internal AsoFldEnumerator(TransactionalKvStore.Cursor cursor, Guid objId, Guid fldId, L1Caching l1Caching) {
            _cursor = cursor;
            _objId = objId;
            _fldId = fldId;
            _l1Caching = l1Caching;
            _index = -1;
            _cursorIndex = -1;
            Current = default;
        }

        public AsoEnumeratorObj Current { readonly get; private set; }

        readonly object IEnumerator.Current => Current;

        public bool MoveNext() {
            var key = new L1AsoStepKey { Kind = L1Kind.AsoStep, ObjId = _objId, FldId = _fldId, Index = ++_index };
            // A cache hit returns without moving the cursor, so _cursorIndex falls behind _index
            // and the next uncached step rescans from the prefix. For example, if steps 0 to 2 are
            // walked and step 3 is cached, step 4 calls SetRange and counts rows 0 to 4 again.
            if (!_l1Caching.TryGetValue(key, out (bool Found, AsoEnumeratorObj Target) step)) {
                step.Found = Step(out step.Target);
                _l1Caching.Insert(key, step);
            }

            // Past the last row the recorded step is (false, default), so Current also becomes
            // default.
            Current = step.Target;
            return step.Found;
        }

        /// <summary>Moves the cursor to the association row at the current index.</summary>
        private bool Step(out AsoEnumeratorObj target) {
            target = default;
            Span<byte> prefix = stackalloc byte[32];
            System.Runtime.InteropServices.MemoryMarshal.Write(prefix, in _objId);
            System.Runtime.InteropServices.MemoryMarshal.Write(prefix[16..], in _fldId);
            // A cursor left on the row before this one steps on; any other starts over.
            bool onRow = _cursorIndex >= 0 && _cursorIndex == _index - 1
                ? _cursor.Next().ResultCode == ResultCode.Success
                : (_cursorIndex = -1) < 0 && _cursor.SetRange(prefix) == ResultCode.Success;
            while (onRow) {
                var current = _cursor.GetCurrent();
                if (!current.Key.StartsWith(prefix)) {
                    break;
                }

                // Only 64-byte keys count as rows, and other keys under the prefix take no index;
                // the target's ids are read from bytes 32 to 47 and 48 to 63.
                if (current.Key.Length == 64 && ++_cursorIndex == _index) {
                    target = new AsoEnumeratorObj {
                        ObjId = System.Runtime.InteropServices.MemoryMarshal.Read<Guid>(current.Key[32..]),
                        FldId = System.Runtime.InteropServices.MemoryMarshal.Read<Guid>(current.Key[48..]),
                    };
                    return true;
                }

                onRow = _cursor.Next().ResultCode == ResultCode.Success;
            }

            return false;
        }

        /// <summary>
        /// The cursor stays where it is; with _cursorIndex at -1, the next uncached step
        /// repositions it with SetRange.
        /// </summary>
        public void Reset() {
            _index = -1;
            _cursorIndex = -1;
        }

        public readonly void Dispose() => _cursor.Dispose();
    }
}
