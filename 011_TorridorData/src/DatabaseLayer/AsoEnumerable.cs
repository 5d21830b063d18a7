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
        /// Each enumeration opens its own cursor, so two enumerations of one value do not share a
        /// position.
        /// </summary>
        public readonly AsoFldEnumerator GetEnumerator() =>
            new AsoFldEnumerator(_store.CreateCursor(), _objId, _fldId, _l1Caching);

        /// <summary>
        /// foreach over this struct binds to the public GetEnumerator; these two serve callers
        /// through the interfaces.
        /// </summary>
        readonly IEnumerator<AsoEnumeratorObj> IEnumerable<AsoEnumeratorObj>.GetEnumerator() => GetEnumerator();
        readonly IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
