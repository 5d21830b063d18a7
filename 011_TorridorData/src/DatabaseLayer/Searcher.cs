/*
 * Answers object searches against the local LightningDB store and keeps the search indexes it
 * reads in step with the object rows. Object rows live in ObjectDb under a 32-byte key of object
 * id then field id, with a tag byte leading each value. From those rows BuildIndex, or
 * UpdateSearchIndex per change set, derives a type index (byte 5 plus type id, with object ids as
 * duplicates), a field presence index, a trigram full-text index and per-field value indexes.
 * Search and the match helpers read these indexes through the session's read transaction. Where an
 * index cannot answer, they scan every object of a type instead.
 */
using System.Buffers.Binary;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using LightningDB;
using Torridor.Data.Model;
using Torridor.Data.Predicates;
using Torridor.Diagnostics;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
///     Routines for searchin objects.
/// </summary>
/// <devdoc>
///     Some naming conventions are used throughout:<br />
///     <c>fld</c> -> <c>field</c>
///     <c>fltr</c> -> <c>filter</c>
///     <c>typ</c> -> <c>type</c>
/// </devdoc>
internal static class Searcher
{
    /// <summary>
    /// Only logs: the search still runs on whatever objects the local environment holds, so results
    /// for a type it does not fully hold may be partial.
    /// </summary>
    private static void WarnIfIncomplete(DbSession dbSession, Guid typId)
    {
        if (!dbSession.DbEnvironment.HoldsAllObjectsOf(typId))
        {
            Logging.Log(LogFlags.Incomplete, $"Searched {dbSession.ModelCollection.GetById<EntityDefinition>(typId).DefaultName} locally, but the client only holds all objects of subscribed types. Search on the server instead.");
        }
    }

    /// <summary>
    /// With no criterion, the objects of the type and its subtypes come straight from the type
    /// index. Otherwise the criterion is compiled against the type's entity definition, and
    /// PathPlanner.Find runs the compiled program.
    /// </summary>
    public static Guid[] Search(DbSession dbSession, Guid typId, ISearchCriterion? criterion = null)
    {
        using var _ = Profiling.Measure("Search");
        WarnIfIncomplete(dbSession, typId);

        if (criterion == null)
        {
            return AllOfType(dbSession, typId).ToArray();
        }

        var (program, error) = CriterionCompiler.Compile(dbSession, criterion, dbSession.ModelCollection.GetById<EntityDefinition>(typId));
        // A compile error surfaces as an exception carrying the compiler's message, not as an
        // empty result.
        if (error is not null)
        {
            throw new InvalidOperationException(error);
        }

        return PathPlanner.Find(dbSession, program, typId, null, dbSession.CurrentUserId, null);
    }

    /// <summary>
    /// Reads the type index. Each entity definition that IsSubtypeOf the requested one contributes
    /// the object ids stored as duplicates under byte 5 plus its 16 type-id bytes, the key
    /// InsertTypeIndex writes. One cursor serves all types because SetKey repositions it each time.
    /// </summary>
    internal static List<Guid> AllOfType(DbSession session, Guid typId)
    {
        var found = new List<Guid>();
        var targetEntity = session.ModelCollection.GetById<EntityDefinition>(typId);

        using var cursor = session.Store.ReadTransaction.CreateCursor(session.DbEnvironment.NonStringSearchIndex);
        const int TypeIdSize = 16;
        // Key buffer: one prefix byte, then the type id; only the id part is rewritten for each
        // type.
        Span<byte> valueBuffer = stackalloc byte[1 + TypeIdSize];
        valueBuffer[0] = 5;
        foreach (var typ in session.ModelCollection.EntityDefinitions)
        {
            if (typ.IsSubtypeOf(targetEntity))
            {
                var typIdBytes = typ.Id;
                MemoryMarshal.Write(valueBuffer[1..], in typIdBytes);
                // A type with no objects has no key, so SetKey fails and that type adds nothing.
                var result = cursor.SetKey(valueBuffer);
                if (result.Item1 == MDBResultCode.Success)
                {
                    do
                    {
                        // Each duplicate value is a raw 16-byte object id.
                        var searchObjId = cursor.GetCurrent().Item3;
                        found.Add(MemoryMarshal.Read<Guid>(searchObjId.AsSpan()));
                    } while (cursor.NextDuplicate().Item1 == MDBResultCode.Success);
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Value indexes are used only when the field is marked indexed, its search type implements
    /// IIndexedFieldType and the environment is not a client replica.
    /// </summary>
    internal static bool IsIndexed(DbSession session, FieldDefinition field)
        => field.IsIndexed && !session.DbEnvironment.IsClientReplica && field.Search is IIndexedFieldType;

    /// <summary>
    /// Also asks the field's index implementation whether it can answer this particular filter.
    /// </summary>
    internal static bool CanSearchIndex(DbSession session, FieldDefinition field, ISearchFilter filter)
        => IsIndexed(session, field) && ((IIndexedFieldType)field.Search!).CanSearchIndex(filter);

    /// <summary>
    /// Without a usable index, every object of the field's owning type is read and kept when Match
    /// accepts its raw value bytes; an absent value reads as an empty span. With an index, the
    /// matching ids come from SearchIndex, whose callback collects each id it is given and returns
    /// true.
    /// </summary>
    internal static List<Guid> FieldMatches(DbSession session, FieldDefinition field, ISearchFilter filter)
    {
        var txn = session.Store.ReadTransaction;

        if (!CanSearchIndex(session, field, filter))
        {
            // scan allocation-free over a borrowed slice — no per-object copy/box of typed values
            var matchAll = AllOfType(session, field.OwningEntity.Id);
            matchAll.RemoveAll(objId => !field.Search!.Match(filter, GetFldValue<byte>(session.DbEnvironment, txn, objId, field.Id)));
            return matchAll;
        }

        List<Guid> found = [];

        var reader = new FieldIndexReader(txn, session.DbEnvironment, field.Id);
        ((IIndexedFieldType)field.Search!).SearchIndex(filter, reader, id =>
        {
            found.Add(id);
            return true;
        });

        // Objects without the field have no value-index entries, so they are added separately, and
        // only when an empty value satisfies the filter.
        if (field.Search!.Match(filter, ReadOnlySpan<byte>.Empty))
        {
            found.AddRange(WithoutField(session, field));
        }

        return found;
    }

    /// <summary>
    /// Returns null when the value index cannot be used: the field is not indexed, or the value
    /// yields no index keys. Otherwise an object matches only if it is listed under every key the
    /// value produces. For k1 holding {A, B} and k2 holding {B, C}, the result is {B}.
    /// </summary>
    internal static List<Guid>? EqualInIndex(DbSession session, FieldDefinition field, byte[] value, byte[] unset)
    {
        if (!IsIndexed(session, field))
        {
            return null;
        }

        List<byte[]> keys = [];
        ((IIndexedFieldType)field.Search!).GetIndexKeys(value, new FieldIndexKeys(keys));
        if (keys.Count == 0)
        {
            return null;
        }

        var txn = session.Store.ReadTransaction;
        var reader = new FieldIndexReader(txn, session.DbEnvironment, field.Id);
        // Stays null until the first key's set seeds it; each later key's set is intersected into
        // it.
        HashSet<Guid>? objIds = null;
        foreach (var key in keys)
        {
            HashSet<Guid> withKey = [];
            reader.Exact(key, id =>
            {
                withKey.Add(id);
                return true;
            });

            if (objIds == null)
            {
                objIds = withKey;
            }
            else
            {
                objIds.IntersectWith(withKey);
            }
        }

        // When the searched value equals the unset value, objects lacking the field also count as
        // equal. They have no index entries, so they come from WithoutField.
        if (field.FieldTypeInstance.Equal(value, unset))
        {
            objIds!.UnionWith(WithoutField(session, field));
        }

        // Cannot be null here, because the early return guarantees at least one key was processed.
        return objIds!.ToList();
    }

    /// <summary>
    /// FullTextNGramKeySize / 2 is three characters, one trigram, so shorter text cannot be looked
    /// up in the trigram index. Client replicas are treated as having no full-text index.
    /// </summary>
    internal static bool HasFullTextIndex(DbSession session, string text)
        => !session.DbEnvironment.IsClientReplica && text.Length >= FullTextNGramKeySize / 2;

    /// <summary>
    /// Besides the full-text hits, a non-empty id is appended when the session knows a type for it,
    /// unless it is already present, so it appears at most once.
    /// </summary>
    internal static List<Guid> FullTextMatches(DbSession session, Guid typId, string text, Guid id)
    {
        var found = FullTextIndexSearch(session, typId, text);
        if (id != Guid.Empty && session.GetTypId(id) != Guid.Empty && !found.Contains(id))
        {
            found.Add(id);
        }

        return found;
    }

    /// <summary>
    /// Value equality of the (object, field) pair lets a HashSet skip repeated index entries.
    /// </summary>
    private readonly record struct FullTextIndexEntry(Guid ObjId, Guid FieldId);

    /// <summary>
    /// Three UTF-16 characters of two bytes each.
    /// </summary>
    private const int FullTextNGramKeySize = 6;
    /// <summary>
    /// Two 16-byte Guids, object id then field id; the same 32-byte layout also serves as the
    /// ObjectDb key prefix.
    /// </summary>
    private const int FullTextIndexValueSize = 32;

    /// <summary>
    /// Keeps objects of the field's owning type that have (any true) or lack (any false) an
    /// ObjectDb row with a 64-byte key starting with the object id and field id. An object is
    /// removed when that existence differs from any.
    /// </summary>
    internal static List<Guid> WithReferences(DbSession session, ReferenceField field, bool any)
    {
        // ReSharper disable once AccessToModifiedClosure
        var found = AllOfType(session, field.OwningEntity.Id);
        var txn = session.Store.ReadTransaction;
        using var cursor = txn.CreateCursor(session.DbEnvironment.ObjectDb);

        const int FieldIdSize = 16;
        found.RemoveAll(objId =>
        {
            // Prefix: object id in the first 16 bytes, field id in the next 16.
            Span<byte> keyBuffer = stackalloc byte[FullTextIndexValueSize];
            MemoryMarshal.Write(keyBuffer, in objId);
            var fieldIdBytes = field.Id;
            MemoryMarshal.Write(keyBuffer[FieldIdSize..], in fieldIdBytes);
            var exists = false;

            // SetRange lands on the first key at or after the prefix, so comparing that key's
            // first 32 bytes tells whether a row with this prefix exists.
            if (cursor.SetRange(keyBuffer) == MDBResultCode.Success)
            {
                var (_, foundKey, _) = cursor.GetCurrent();
                exists = foundKey.AsSpan().Length == 64 && keyBuffer.SequenceEqual(foundKey.AsSpan()[..FullTextIndexValueSize]);
            }

            return exists != any;
        });
        return found;
    }

    /// <summary>
    /// Rebuilds the indexes from every ObjectDb row inside one write transaction of its own. It
    /// commits only after the whole scan, so an exception before the commit stores none of the
    /// rebuild.
    /// </summary>
    public static void BuildIndex(DbSession session)
    {
        var dbEnv = session.DbEnvironment;
        using var txn = dbEnv.LightningEnvironment.BeginTransaction();
        using var cursor = txn.CreateCursor(dbEnv.ObjectDb);
        FieldIndexKeys keys = new(txn, dbEnv.FieldIndex);
        if (cursor.First().Item1 == MDBResultCode.Success)
        {
            do
            {
                var (_, key, value) = cursor.GetCurrent();
                // The first value byte tags the row kind: 2 is a field value keyed by object id
                // then field id, 0 carries the object's type id. Rows with other tags are skipped.
                var valueSpan = value.AsSpan();

                // field value
                if (valueSpan[0] == 2)
                {
                    // Value bytes without the tag; for string fields they are reinterpreted as
                    // UTF-16 characters.
                    var fldVal = valueSpan[1..];

                    var keySpan = key.AsSpan();
                    // field inverted index
                    var objId = MemoryMarshal.Read<Guid>(keySpan[..16]);
                    var fieldId = MemoryMarshal.Read<Guid>(keySpan[16..]);

                    // field presence inverted index
                    txn.Put(dbEnv.FieldPresenceIndex, SpanExtensions.AsSpan(ref fieldId), SpanExtensions.AsSpan(ref objId)).ThrowOnError();

                    // Looked up for each value row to decide which further indexes the field
                    // takes.
                    var fld = session.ModelCollection.GetById<FieldDefinition>(fieldId);

                    // full-text index for string fields
                    if (fld.FieldType.Is(BuiltInFieldTypeRefs.String))
                    {
                        InsertFullTextIndex(objId, fieldId, MemoryMarshal.Cast<byte, char>(fldVal), txn, dbEnv.FullTextSearchIndex);
                    }

                    // indexed-field value index (column `field.isIndexed`)
                    if (fld.IsIndexed && fld.Search is IIndexedFieldType searchable)
                    {
                        // Target must be set before GetIndexKeys emits keys through this sink, so
                        // that they are stored for this field and object; false means add.
                        keys.Target(fieldId, objId, false);
                        searchable.GetIndexKeys(fldVal, keys);
                    }
                }
                // type index
                else if (valueSpan[0] == 0)
                {
                    var objId = MemoryMarshal.Read<Guid>(key.AsSpan());
                    // The type id follows the tag byte.
                    var typId = MemoryMarshal.Read<Guid>(value.AsSpan()[1..]);

                    InsertTypeIndex(dbEnv, typId, txn, objId);
                }
            } while (cursor.Next().Item1 == MDBResultCode.Success);
        }

        txn.Commit().ThrowOnError();
    }

    /// <summary>
    /// Looks up the ObjectDb row for object id plus field id and reinterprets the bytes after the
    /// tag as T, for example char for string values. A missing row yields an empty span.
    /// </summary>
    private static ReadOnlySpan<T> GetFldValue<T>(DbEnvironment dbEnvironment, LightningTransaction transaction, Guid objId, Guid fldId)
        where T : unmanaged
    {
        const int GuidSize = 16;
        Span<byte> keyBuffer = stackalloc byte[FullTextIndexValueSize];
        MemoryMarshal.Write(keyBuffer[..GuidSize], in objId);
        MemoryMarshal.Write(keyBuffer.Slice(GuidSize, GuidSize), in fldId);

        var (resultCode, key, value) = transaction.Get(dbEnvironment.ObjectDb, keyBuffer);
        if (resultCode == MDBResultCode.Success)
        {
            return MemoryMarshal.Cast<byte, T>(value.AsSpan()[1..]);
        }

        return ReadOnlySpan<T>.Empty;
    }

    /// <summary>
    /// Merge-walks two sorted duplicate lists for each subtype of the owning entity: object ids
    /// from the type index and object ids from the field presence index. The presence cursor
    /// advances while its id sorts below the current object id. An object lacks the field when
    /// presence ids run out or the current one differs. With type ids [A, C, D] and presence [B,
    /// C], the result is [A, D].
    /// </summary>
    private static List<Guid> WithoutField(DbSession session, FieldDefinition field)
    {
        List<Guid> withoutField = [];
        var transaction = session.Store.ReadTransaction;
        const int TypeIdSize = 16;
        Span<byte> valueBuffer = stackalloc byte[1 + TypeIdSize];
        valueBuffer[0] = 5;
        foreach (var typ in session.ModelCollection.EntityDefinitions)
        {
            if (typ.IsSubtypeOf(field.OwningEntity))
            {
                using var cursor = transaction.CreateCursor(session.DbEnvironment.NonStringSearchIndex);
                var typIdBytes = typ.Id;
                MemoryMarshal.Write(valueBuffer[1..], in typIdBytes);
                var result = cursor.SetKey(valueBuffer);
                if (result.Item1 == MDBResultCode.Success)
                {
                    // Created per subtype, so the presence walk restarts at the first duplicate
                    // for each type's separately sorted list.
                    using var precenseIndexCursor = transaction.CreateCursor(session.DbEnvironment.FieldPresenceIndex);
                    var fieldIdBytes = field.Id;
                    var hasPrecence = precenseIndexCursor.SetKey(SpanExtensions.AsSpan(ref fieldIdBytes)).Item1 == MDBResultCode.Success;
                    Guid presenceObjId = default;
                    if (hasPrecence)
                    {
                        var presenceObjIdData = precenseIndexCursor.GetCurrent().Item3;
                        presenceObjId = MemoryMarshal.Read<Guid>(presenceObjIdData.AsSpan());
                    }
                    do
                    {
                        var objIdData = cursor.GetCurrent().Item3;
                        var objId = MemoryMarshal.Read<Guid>(objIdData.AsSpan());
                        // Correct only if the store orders both duplicate lists the same way
                        // CompareLexicographic does.
                        while (hasPrecence && BPlusTree.CompareLexicographic(SpanExtensions.AsSpan(ref presenceObjId), SpanExtensions.AsSpan(ref objId)) < 0)
                        {
                            hasPrecence = precenseIndexCursor.NextDuplicate().Item1 == MDBResultCode.Success;
                            if (hasPrecence)
                            {
                                var presenceObjIdData = precenseIndexCursor.GetCurrent().Item3;
                                presenceObjId = MemoryMarshal.Read<Guid>(presenceObjIdData.AsSpan());
                            }
                        }

                        if (!hasPrecence || presenceObjId != objId)
                        {
                            withoutField.Add(objId);
                        }
                    } while (cursor.NextDuplicate().Item1 == MDBResultCode.Success);
                }
            }
        }

        return withoutField;
    }

    /// <summary>
    ///     All <see cref="StringFieldType">string</see> fields reachable from <paramref name="typId" />:
    ///     fields owned by <paramref name="typId" /> itself, or by a base type of it, or owned by a derived
    ///     type (a query for <c>Employee</c> matches a string field declared on a derived type too).
    /// </summary>
    internal static List<FieldDefinition> GetSearchableStringFields(DbSession dbSession, Guid typId)
    {
        List<FieldDefinition> fields = [];
        HashSet<Guid> seen = [];
        foreach (var fld in dbSession.ModelCollection.FieldDefinitions)
        {
            if (fld.FieldType.Is(BuiltInFieldTypeRefs.String))
            {
                var owner = fld.OwningEntity.Id;
                if (GeneratedCodeHelper.IsAssignableFrom(dbSession, owner, typId) || GeneratedCodeHelper.IsAssignableFrom(dbSession, typId, owner))
                {
                    // Keeps each field id once, even if the model lists it more than once.
                    if (seen.Add(fld.Id))
                    {
                        fields.Add(fld);
                    }
                }
            }
        }

        return fields;
    }

    /// <summary>
    /// Reads candidates only under the trigram with the fewest index entries. Each candidate is
    /// confirmed by reading the stored field value, because sharing one trigram does not prove the
    /// whole text occurs. Candidates whose type is not assignable to typId are dropped, and an
    /// object matched through several string fields is returned once.
    /// </summary>
    private static List<Guid> FullTextIndexSearch(DbSession dbSession, Guid typId, string text)
    {
        List<Guid> foundObjIds = [];
        var strValue = text.AsSpan();
        var ngramKey = GetRarestFullTextNGramKey(dbSession.Store.ReadTransaction, dbSession.DbEnvironment.FullTextSearchIndex, strValue);
        // Null means the text has no trigram or some trigram has no entries, so nothing can match.
        if (ngramKey == null)
        {
            return foundObjIds;
        }

        HashSet<Guid> seenMatches = [];
        HashSet<FullTextIndexEntry> seenEntries = [];
        using var cursor = dbSession.Store.ReadTransaction.CreateCursor(dbSession.DbEnvironment.FullTextSearchIndex);
        if (cursor.SetKey(ngramKey).Item1 != MDBResultCode.Success)
        {
            return foundObjIds;
        }

        do
        {
            var value = cursor.GetCurrent().Item3;
            var entry = ReadFullTextIndexEntry(value.AsSpan());
            // seenEntries skips a repeated (object, field) pair before the type check and value
            // read. seenMatches comes last, so an object is recorded only after a verified match.
            if (seenEntries.Add(entry)
                && GeneratedCodeHelper.IsAssignableFrom(dbSession, typId, dbSession.GetTypId(entry.ObjId))
                && VerifyFullTextMatch(dbSession.DbEnvironment, dbSession.Store.ReadTransaction, entry.ObjId, entry.FieldId, strValue)
                && seenMatches.Add(entry.ObjId))
            {
                foundObjIds.Add(entry.ObjId);
            }
        } while (cursor.NextDuplicate().Item1 == MDBResultCode.Success);

        return foundObjIds;
    }

    /// <summary>
    /// Counts the duplicates under each trigram of the text and returns the key of the least
    /// frequent one. Counting stops once it reaches the current minimum, since that trigram can no
    /// longer win; ties keep the earlier trigram. For "abcd", with "abc" at 5 entries and "bcd" at
    /// 2, "bcd" is chosen. A trigram with no entries returns null at once.
    /// </summary>
    private static byte[]? GetRarestFullTextNGramKey(LightningTransaction transaction, LightningDatabase fullTextIndex, ReadOnlySpan<char> strValue)
    {
        var rarestIndex = -1;
        var rarestCount = int.MaxValue;
        using var cursor = transaction.CreateCursor(fullTextIndex);
        Span<byte> ngramKey = stackalloc byte[FullTextNGramKeySize];
        // Length - 2 start positions; none for text under three characters, which then yields
        // null.
        for (var i = 0; i < strValue.Length - 2; i++)
        {
            WriteFullTextNGramKey(strValue.Slice(i, 3), ngramKey);
            var count = 0;
            if (cursor.SetKey(ngramKey).Item1 == MDBResultCode.Success)
            {
                do
                {
                    if (++count >= rarestCount)
                    {
                        break;
                    }
                } while (cursor.NextDuplicate().Item1 == MDBResultCode.Success);
            }

            if (count == 0)
            {
                return null;
            }

            if (count < rarestCount)
            {
                rarestCount = count;
                rarestIndex = i;
            }
        }

        if (rarestIndex < 0)
        {
            return null;
        }

        var key = new byte[FullTextNGramKeySize];
        WriteFullTextNGramKey(strValue.Slice(rarestIndex, 3), key);
        return key;
    }

    /// <summary>
    /// Rechecks against the stored value with OrdinalIgnoreCase; the index lowercased with
    /// ToLowerInvariant, so this check decides the match.
    /// </summary>
    private static bool VerifyFullTextMatch(DbEnvironment dbEnvironment, LightningTransaction transaction, Guid objId, Guid fieldId, ReadOnlySpan<char> strValue)
    {
        var fieldValue = GetFldValue<char>(dbEnvironment, transaction, objId, fieldId);
        return fieldValue.Contains(strValue, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Six-byte key: the three characters lowercased with ToLowerInvariant, each written as a
    /// two-byte char, so lookups ignore case.
    /// </summary>
    private static void WriteFullTextNGramKey(ReadOnlySpan<char> ngram, Span<byte> destination)
    {
        var ngramChar = char.ToLowerInvariant(ngram[0]);
        MemoryMarshal.Write(destination[..2], in ngramChar);
        ngramChar = char.ToLowerInvariant(ngram[1]);
        MemoryMarshal.Write(destination.Slice(2, 2), in ngramChar);
        ngramChar = char.ToLowerInvariant(ngram[2]);
        MemoryMarshal.Write(destination.Slice(4, 2), in ngramChar);
    }

    /// <summary>
    /// Packs the same three lowercased characters at bit offsets 0, 16 and 32, so two trigrams get
    /// equal values exactly when they get equal keys. "AbC" gives 'a' | 'b' &lt;&lt; 16 | 'c'
    /// &lt;&lt; 32.
    /// </summary>
    private static ulong GetFullTextNGramValue(ReadOnlySpan<char> ngram)
    {
        return (uint)char.ToLowerInvariant(ngram[0])
               | ((ulong)(uint)char.ToLowerInvariant(ngram[1]) << 16)
               | ((ulong)(uint)char.ToLowerInvariant(ngram[2]) << 32);
    }

    /// <summary>
    /// Returns true the first time a value is seen. Without a set, it scans the first seenCount
    /// span slots and appends; this stays in bounds because the caller passes no set only when the
    /// span holds one slot per trigram.
    /// </summary>
    private static bool AddSeenFullTextNGram(ulong ngramValue, Span<ulong> seenNgrams, ref int seenCount, HashSet<ulong>? seenNgramSet)
    {
        if (seenNgramSet != null)
        {
            return seenNgramSet.Add(ngramValue);
        }

        for (var i = 0; i < seenCount; i++)
        {
            if (seenNgrams[i] == ngramValue)
            {
                return false;
            }
        }

        seenNgrams[seenCount++] = ngramValue;
        return true;
    }

    /// <summary>
    /// Object id in bytes 0 to 15, field id in 16 to 31; ReadFullTextIndexEntry reads the same
    /// layout back.
    /// </summary>
    private static void WriteFullTextIndexValue(Guid objId, Guid fieldId, Span<byte> destination)
    {
        MemoryMarshal.Write(destination[..16], in objId);
        MemoryMarshal.Write(destination.Slice(16, 16), in fieldId);
    }

    private static FullTextIndexEntry ReadFullTextIndexEntry(ReadOnlySpan<byte> value)
        => new(MemoryMarshal.Read<Guid>(value[..16]), MemoryMarshal.Read<Guid>(value[16..32]));

    /// <summary>
    /// Adds the object id as a duplicate under byte 5 plus the type id, the key AllOfType and
    /// WithoutField read.
    /// </summary>
    private static void InsertTypeIndex(DbEnvironment dbEnvironment, Guid typId, LightningTransaction txn, Guid objId)
    {
        Span<byte> key = stackalloc byte[1 + 16];
        key[0] = 5;
        SpanExtensions.AsSpan(ref typId).CopyTo(key[1..]);
        txn.Put(dbEnvironment.NonStringSearchIndex, key, SpanExtensions.AsSpan(ref objId)).ThrowOnError();
    }

    /// <summary>
    /// Deletes only this exact key and object-id pair, so other objects of the type keep their
    /// entries.
    /// </summary>
    private static void RemoveTypeIndex(DbEnvironment dbEnvironment, Guid typId, LightningTransaction txn, Guid objId)
    {
        Span<byte> key = stackalloc byte[1 + 16];
        key[0] = 5;
        SpanExtensions.AsSpan(ref typId).CopyTo(key[1..]);
        txn.Delete(dbEnvironment.NonStringSearchIndex, key, SpanExtensions.AsSpan(ref objId)).ThrowOnReadError();
    }

    /// <summary>
    /// The objects of <typeparamref name="T"/>'s type or a subtype, narrowed by criterion when one is
    /// given; see <see cref="Search(DbSession, Guid, ISearchCriterion?)"/>.
    /// </summary>
    public static T[] Search<T>(DbSession dbSession, ISearchCriterion? criterion = null) where T : struct, ITransactionObject =>
        Search(dbSession, T.TypId, criterion).Select(objId => new T { DbSession = dbSession, ObjId = objId }).ToArray();

    /// <summary>
    /// Brings the indexes up to date with a change set, in the commit's write transaction and
    /// before the change set is written, so the rows it replaces are still there to be unindexed.
    /// </summary>
    public static void UpdateSearchIndex(DbSession session, LightningTransaction txn, BPlusTree changeSet)
    {
        var dbEnv = session.DbEnvironment;
        FieldIndexKeys keys = new(txn, dbEnv.FieldIndex);
        foreach (ChangeEntry entry in new ChangeSetEntries(changeSet))
        {
            // The change set is not yet written, so this row is the old state; a missing row
            // counts as an empty value.
            var (result, _, old) = txn.Get(dbEnv.ObjectDb, entry.Key);
            var oldValue = result == MDBResultCode.Success ? old.AsSpan() : ReadOnlySpan<byte>.Empty;
            Guid objId = entry.ObjId;
            switch (entry.Kind)
            {
                // An old type entry (a row of at least the tag plus 16 type-id bytes) is removed
                // before the new one is added, unless the object is being deleted. A type change
                // therefore moves the object between type lists.
                case ChangeKind.ObjCreated or ChangeKind.ObjDeleted:
                    if (oldValue.Length >= 17)
                        RemoveTypeIndex(dbEnv, MemoryMarshal.Read<Guid>(oldValue[1..]), txn, objId);
                    if (!entry.IsDelete)
                        InsertTypeIndex(dbEnv, entry.ObjTypId, txn, objId);
                    break;
                // The old value is unindexed before the new one is indexed. Presence and full-text
                // entries for old and new values share the same key and value, so adding first
                // would let the removal delete entries the new value still needs.
                case ChangeKind.FldChanged:
                    // Fields the model does not know are not indexed.
                    if (!session.ModelCollection.TryGetById(entry.FldId, out FieldDefinition fld))
                        break;
                    if (oldValue.Length > 0 && oldValue[0] == (byte)ValueTyp.Fld)
                        IndexValue(dbEnv, txn, keys, fld, objId, oldValue[1..], remove: true);
                    if (!entry.IsDelete && entry.Value.Length > 0 && entry.Value[0] == (byte)ValueTyp.Fld)
                        IndexValue(dbEnv, txn, keys, fld, objId, entry.Value[1..], remove: false);
                    break;
            }
        }
    }

    /// <summary>Adds a field value to the presence, full-text and value indexes, or removes it from them.</summary>
    private static void IndexValue(DbEnvironment dbEnv, LightningTransaction txn, FieldIndexKeys keys, FieldDefinition fld,
        Guid objId, ReadOnlySpan<byte> value, bool remove)
    {
        Guid fieldId = fld.Id;
        if (remove)
            txn.Delete(dbEnv.FieldPresenceIndex, SpanExtensions.AsSpan(ref fieldId), SpanExtensions.AsSpan(ref objId)).ThrowOnReadError();
        else
            txn.Put(dbEnv.FieldPresenceIndex, SpanExtensions.AsSpan(ref fieldId), SpanExtensions.AsSpan(ref objId)).ThrowOnError();

        if (fld.FieldType.Is(BuiltInFieldTypeRefs.String))
            InsertFullTextIndex(objId, fieldId, MemoryMarshal.Cast<byte, char>(value), txn, dbEnv.FullTextSearchIndex, remove);

        if (fld.IsIndexed && fld.Search is IIndexedFieldType searchable)
        {
            // Target must precede GetIndexKeys so the emitted keys are added or removed for this
            // field and object.
            keys.Target(fieldId, objId, remove);
            searchable.GetIndexKeys(value, keys);
        }
    }

    /// <summary>
    /// Indexes each distinct lowercase 3-character n-gram of a string field's value under the
    /// object and field, or removes those entries.
    /// </summary>
    private static void InsertFullTextIndex(Guid objId, Guid fieldId, ReadOnlySpan<char> text, LightningTransaction txn,
        LightningDatabase fullTextIndex, bool remove = false)
    {
        // A string of length n has n - 2 trigrams: "hello" has hel, ell and llo, and text under
        // three characters has none.
        int ngrams = Math.Max(text.Length - 2, 0);
        // Up to 64 trigrams are de-duplicated in a stack span; longer text uses a HashSet instead.
        Span<ulong> seen = stackalloc ulong[Math.Min(ngrams, 64)];
        HashSet<ulong>? seenSet = ngrams > 64 ? [] : null;
        int seenCount = 0;
        Span<byte> key = stackalloc byte[FullTextNGramKeySize];
        Span<byte> value = stackalloc byte[FullTextIndexValueSize];
        WriteFullTextIndexValue(objId, fieldId, value);
        for (var i = 0; i < ngrams; i++)
        {
            // Each distinct trigram is put or deleted once per object and field: "aaaa" yields
            // "aaa" twice but stores one entry.
            if (!AddSeenFullTextNGram(GetFullTextNGramValue(text.Slice(i, 3)), seen, ref seenCount, seenSet))
                continue;
            WriteFullTextNGramKey(text.Slice(i, 3), key);
            if (remove)
                txn.Delete(fullTextIndex, key, value).ThrowOnReadError();
            else
                txn.Put(fullTextIndex, key, value).ThrowOnError();
        }
    }
}
