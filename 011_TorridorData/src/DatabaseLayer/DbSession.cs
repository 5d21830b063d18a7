/*
 * Runs one user's session over an LMDB-backed key-value store, where a TransactionalKvStore lays a
 * pending changeset over a read snapshot. Three key shapes are used: a 16-byte object id holds the
 * object row, a 32-byte object id plus field id holds a field value, and a 64-byte (objA, fldA,
 * objB, fldB) key marks an association, always written in both directions. Reads go through an L1
 * cache that the mutating methods here invalidate with MarkDataChanged, and public getters return
 * spans allocated in FrameArena. Commit writes the changeset, history and metadata in one LMDB
 * write transaction and then rebuilds the store. Network changesets and access reports are merged
 * in through the internal methods.
 */
using Torridor.Data.PluginInterfaces;
using System.Buffers;
using LightningDB;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Torridor.Data.Querying;
using Torridor.Diagnostics;
using Torridor.Data.Model;
using System.Collections.Immutable;
using System.ComponentModel;
using Torridor.Data.CoreModel;
using System.Text.Json;
using System.Collections.Frozen;

namespace Torridor.Data.DatabaseLayer;

public sealed partial class DbSession : IDisposable
{
    /// <summary>
    /// Endpoints recorded by RegisterLink, keyed by the derived link id. CreateLink looks them up
    /// here and throws when a link id was never registered.
    /// </summary>
    private readonly Dictionary<Guid, LinkEnds> _registeredLinks = new();
    /// <summary>
    /// Shared cursor over Store, reused by DeleteObj, ClearAso and GetAsoCountInternal, so its
    /// position does not survive across those calls. Commit replaces it together with Store.
    /// </summary>
    internal TransactionalKvStore.Cursor Cursor;
    internal TransactionalKvStore Store;
    internal DbEnvironment DbEnvironment;

    private readonly L1Caching _l1Caching;
    private readonly bool _onClient;

    /// <summary>
    /// Pool of scratch writers for computed fields. A stack lets nested computations each take
    /// their own buffer.
    /// </summary>
    private readonly Stack<ArrayBufferWriter<byte>> _computedValueBuffers = new();

    /// <summary>
    /// Creates an object row keyed by its 16-byte id whose value is the ObjValue header. With no
    /// fixedId a new version 7 Guid is used, so a caller can supply an id it got elsewhere. A
    /// failed Put is only logged, and the id is still returned.
    /// </summary>
    public Guid CreateObj(Guid typId, Guid fixedId = default)
    {
        using var systraceScope = Systrace.BeginEvent("CreateObj");
        EnsureWritable();
        _l1Caching.MarkDataChanged();
        Guid objId = fixedId == Guid.Empty ? Guid.CreateVersion7() : fixedId;

        ObjValue objTypId = new()
        {
            TypId = typId,
            ValueTyp = ValueTyp.Obj
        };

        var result = Store.Put(
            MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objId, 1)),
            MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objTypId, 1)));

        if (result != ResultCode.Success)
        {
            Logging.Log(LogFlags.UserError, result.ToString());
        }

        return objId;
    }

    public void DeleteObj(Guid objId)
    {
        using var systraceScope = Systrace.BeginEvent("DeleteObj");
        EnsureWritable();
        // The type is read before the cache is invalidated, so a cached type can still answer
        // here. It is needed afterwards to build the object-row value for the final delete.
        var typeId = GetTypId(objId);
        _l1Caching.MarkDataChanged();

        ReadOnlySpan<byte> objIdSpan = MemoryMarshal.AsBytes(
            MemoryMarshal.CreateReadOnlySpan(ref objId, 1));
        Span<byte> reverseKey = stackalloc byte[64];

        // SetRange positions at the first key at or after the 16-byte id, so the loop walks the
        // object row, its field rows and its associations until the first key with a different id
        // prefix.
        if (Cursor.SetRange(objIdSpan) == ResultCode.Success)
        {
            do
            {
                var current = Cursor.GetCurrent();

                if (current.ResultCode != ResultCode.Success)
                {
                    break;
                }

                ReadOnlySpan<byte> key = current.Key;
                ReadOnlySpan<byte> value = current.Value;

                if (key.Length < 16)
                {
                    Logging.WaitForDebugger();
                }

                if (!key[..16].SequenceEqual(objIdSpan))
                {
                    break;
                }

                // An association row has the value [1] and a 64-byte key. Its partner row is the
                // same key with the two 32-byte halves swapped, so A,fA,B,fB gets B,fB,A,fA
                // deleted as well and B is not left pointing at a deleted object.
                if (value.Length > 0 && value[0] == 1
                                     && key.Length >= 64)
                {
                    // ASO entry deletion
                    // reverse direction ASOs have one byte of value
                    key[..32].CopyTo(reverseKey.Slice(32, 32));
                    key[32..64].CopyTo(reverseKey[..32]);
                    Store.Delete(reverseKey);
                }

                // Deletes the row under the cursor. The loop then moves on with Next and ends when
                // Next fails.
                Cursor.Delete();
            } while (Cursor.Next().ResultCode == ResultCode.Success);
        }

        // An empty type means no object row was found, so there is no header to pass to the
        // value-qualified delete.
        if (typeId != Guid.Empty)
        {
            ObjValue objTyp = new()
            {
                ValueTyp = ValueTyp.Obj,
                TypId = typeId
            };
            Store.Delete(objIdSpan, MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objTyp, 1)));
        }
    }

    /// <summary>
    /// Answers from the L1 cache when it can, and otherwise reads the store and caches the answer.
    /// Guid.Empty is cached too, so repeated lookups of absent objects also hit.
    /// </summary>
    public Guid GetTypId(Guid objId)
    {
        if (_l1Caching.TryGetValue(new L1ObjKey { Kind = L1Kind.TypId, ObjId = objId }, out Guid cachedType))
        {
            return cachedType;
        }

        Guid typeId = GetTypIdInternal(objId);
        _l1Caching.Insert(new L1ObjKey { Kind = L1Kind.TypId, ObjId = objId }, typeId);
        return typeId;
    }

    public bool IsNew(Guid objId)
    {
        ReadOnlySpan<byte> span = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objId, 1));
        return Store.IsNew(span);
    }

    public ReadOnlySpan<byte> GetFldValue(Guid objId, Guid fldId)
    {
        return GetFldValue(objId, fldId, FrameArena);
    }

    /// <summary>
    /// Checks the 32-byte objId+fldId prefix, so a pending change to the field's value or to any
    /// association of that field counts as a change.
    /// </summary>
    public bool IsChanged(Guid objId, Guid fldId)
    {
        Span<byte> key = stackalloc byte[32];
        MemoryMarshal.Write(key, in objId);
        MemoryMarshal.Write(key[16..], in fldId);
        return Store.HasChangeWithPrefix(key);
    }

    // The value a (field, object) holds in the database this session started from - empty when it does
    // not, or when it holds a list of objects.
    public ReadOnlySpan<byte> GetCommittedFldValue(Guid objId, Guid fldId)
    {
        Span<byte> key = stackalloc byte[32];
        MemoryMarshal.Write(key, in objId);
        MemoryMarshal.Write(key[16..], in fldId);

        // A stored field value begins with a ValueTyp.Fld byte. Any other first byte, such as the
        // single 1 byte of an association row, gives an empty result, and so does an absent or
        // empty value.
        if (!Store.TryReadBase(key, out var value) || value.Length == 0 || value[0] != (byte)ValueTyp.Fld)
        {
            return [];
        }

        // Drops the type byte and copies the payload into FrameArena, so the span stays valid
        // until the next BeginFrame.
        return FrameArena.AllocateSlice((value)[1..]);
    }

    // The targets a (field, object) holds in the base database - see TransactionalKvStore.ReadBaseTargets
    // for what that does and does not include.
    internal ReadOnlySpan<Guid> GetCommittedAsoValues(Guid objId, Guid fldId)
    {
        Span<byte> prefix = stackalloc byte[32];
        MemoryMarshal.Write(prefix, in objId);
        MemoryMarshal.Write(prefix[16..], in fldId);
        return Store.ReadBaseTargets(prefix, FrameArena);
    }

    /// <summary>
    /// Zero while no changeset exists.
    /// </summary>
    internal int ChangeVersion => Store.ChangeSet?.Version ?? 0;

    public T GetStructFldValue<T>(Guid objId, Guid fldId) where T : unmanaged
    {
        // The read goes into a scoped arena because only the struct copy is returned. The span is
        // released when the scope ends.
        using var scope = Arena.Scope();
        var value = GetFldValue(objId, fldId, scope.Arena);

        // Empty or short values, including an absent field, give default(T) rather than a partial
        // read.
        if (value.Length < Unsafe.SizeOf<T>())
        {
            return default;
        }

        return MemoryMarshal.Read<T>(value);
    }

    public void SetStructFldValue<T>(Guid objId, Guid fldId, T value) where T : unmanaged
    {
        SetFldValue(objId, fldId, value.AsSpan());
    }

    public Guid? GetSingleAsoValue(Guid objId, Guid fldId)
    {
        // The cache holds a (hasValue, value) pair so that "no target" can be cached apart from a
        // target of Guid.Empty.
        if (_l1Caching.TryGetValue(new L1FldKey { Kind = L1Kind.SingleAso, ObjId = objId, FldId = fldId },
                out (bool hasValue, Guid value) cached))
        {
            return cached.hasValue ? cached.value : null;
        }

        var result = GetSingleAsoValueInternal(objId, fldId);
        _l1Caching.Insert(new L1FldKey { Kind = L1Kind.SingleAso, ObjId = objId, FldId = fldId },
            (result.HasValue, result ?? default));
        return result;
    }

    public ReadOnlySpan<Guid> GetAsoValues(Guid objId, Guid fldId)
    {
        return GetAsoValues(objId, fldId, FrameArena);
    }

    public int GetAsoCount(Guid objId, Guid fldId)
    {
        using var systraceScope = Systrace.BeginEvent("GetAsoCount");

        if (_l1Caching.TryGetValue(new L1FldKey { Kind = L1Kind.AsoCount, ObjId = objId, FldId = fldId },
                out int cachedCount))
        {
            return cachedCount;
        }

        int count = GetAsoCountInternal(objId, fldId);
        _l1Caching.Insert(new L1FldKey { Kind = L1Kind.AsoCount, ObjId = objId, FldId = fldId }, count);
        return count;
    }

    /// <summary>
    /// Checks only the A-to-B row. LinkAso and UnlinkAso keep it in step with its reverse.
    /// </summary>
    public bool AsoExists(Guid objIdA, Guid fldIdA, Guid objIdB, Guid fldIdB)
    {
        Span<byte> ab = stackalloc byte[64];
        MemoryMarshal.Write(ab[..16], ref objIdA);
        MemoryMarshal.Write(ab[16..32], ref fldIdA);
        MemoryMarshal.Write(ab[32..48], ref objIdB);
        MemoryMarshal.Write(ab[48..64], ref fldIdB);

        return Store.Get(ab, out _) == ResultCode.Success;
    }

    /// <summary>
    /// Links A's field to B's field. A single-valued field on either side is cleared first, so
    /// linking A.owner to C removes A's old owner and that owner's back row. Both directed rows get
    /// the value [1], and the result is true only when both writes succeed.
    /// </summary>
    public bool LinkAso(Guid objIdA, Guid fldIdA, Guid objIdB, Guid fldIdB)
    {
        if (IsSingleAso(fldIdA))
        {
            ClearAso(objIdA, fldIdA);
        }

        if (IsSingleAso(fldIdB))
        {
            ClearAso(objIdB, fldIdB);
        }

        // Placed after the clears, which check writability and mark the cache themselves.
        using var systraceScope = Systrace.BeginEvent("LinkAso");
        EnsureWritable();
        _l1Caching.MarkDataChanged();

        Span<byte> ab = stackalloc byte[64];
        MemoryMarshal.Write(ab[..16], ref objIdA);
        MemoryMarshal.Write(ab[16..32], ref fldIdA);
        MemoryMarshal.Write(ab[32..48], ref objIdB);
        MemoryMarshal.Write(ab[48..64], ref fldIdB);

        ResultCode putAAtoBResult = Store.Put(ab, [1]);

        Span<byte> ba = stackalloc byte[64];
        MemoryMarshal.Write(ba[..16], ref objIdB);
        MemoryMarshal.Write(ba[16..32], ref fldIdB);
        MemoryMarshal.Write(ba[32..48], ref objIdA);
        MemoryMarshal.Write(ba[48..64], ref fldIdA);

        ResultCode putBAtoAResult = Store.Put(ba, [1]);

        return putAAtoBResult == ResultCode.Success && putBAtoAResult == ResultCode.Success;
    }

    /// <summary>
    /// Returns true only when both directed rows were deleted. Unlinking a pair that was never
    /// linked returns false.
    /// </summary>
    public bool UnlinkAso(Guid objIdA, Guid fldIdA, Guid objIdB, Guid fldIdB)
    {
        using var systraceScope = Systrace.BeginEvent("UnlinkAso");
        EnsureWritable();
        _l1Caching.MarkDataChanged();

        Span<byte> ab = stackalloc byte[64];
        MemoryMarshal.Write(ab[..16], ref objIdA);
        MemoryMarshal.Write(ab[16..32], ref fldIdA);
        MemoryMarshal.Write(ab[32..48], ref objIdB);
        MemoryMarshal.Write(ab[48..64], ref fldIdB);

        ResultCode unlinkAToBResult = Store.Delete(ab);

        Span<byte> ba = stackalloc byte[64];
        MemoryMarshal.Write(ba[..16], ref objIdB);
        MemoryMarshal.Write(ba[16..32], ref fldIdB);
        MemoryMarshal.Write(ba[32..48], ref objIdA);
        MemoryMarshal.Write(ba[48..64], ref fldIdA);

        ResultCode unlinkBToAResult = Store.Delete(ba);

        return unlinkAToBResult == ResultCode.Success && unlinkBToAResult == ResultCode.Success;
    }

    /// <summary>
    /// Sets a single-valued association. A null target clears it, and an unchanged target returns
    /// without writing anything. Otherwise LinkAso clears the old target on this side, and on the
    /// target's side when otherFldId is single-valued, before it writes the new pair.
    /// </summary>
    public void SetSingleAso(Guid objId, Guid fldId, Guid? target, Guid otherFldId)
    {
        Guid targetId;
        if (target == null)
        {
            ClearAso(objId, fldId);
            return;
        }
        else
        {
            targetId = target.GetValueOrDefault();
        }

        Guid? oldTargetId = GetSingleAsoValue(objId, fldId);
        if (oldTargetId == targetId)
        {
            return;
        }

        LinkAso(objId, fldId, targetId, otherFldId);
    }

    /// <summary>
    /// Removes every row under the 32-byte objId+fldId prefix, deleting the mirrored row of each
    /// association too. A row at exactly the prefix whose value does not start with 1 is deleted as
    /// well.
    /// </summary>
    public void ClearAso(Guid objId, Guid fldId)
    {
        using var scope = Systrace.BeginEvent("ClearAso");
        EnsureWritable();
        _l1Caching.MarkDataChanged();

        Span<byte> prefix = stackalloc byte[32];
        MemoryMarshal.Write(prefix[..16], ref objId);
        MemoryMarshal.Write(prefix[16..], ref fldId);
        Span<byte> reverseKey = stackalloc byte[64];

        if (Cursor.SetRange(prefix) == ResultCode.Success)
        {
            while (true)
            {
                var current = Cursor.GetCurrent();

                if (current.ResultCode != ResultCode.Success)
                {
                    return;
                }

                ReadOnlySpan<byte> key = current.Key;
                ReadOnlySpan<byte> value = current.Value;

                // A key shorter than the prefix cannot belong to this field, so the scan stops.
                if (key.Length < 32)
                {
                    break;
                }

                if (!key[..32].SequenceEqual(prefix))
                {
                    return;
                }

                if (value.Length > 0 && value[0] == 1)
                {
                    if (key.Length < 64)
                    {
                        return;
                    }

                    key[..32].CopyTo(reverseKey[32..]);
                    key[32..64].CopyTo(reverseKey[..32]);
                    Store.Delete(reverseKey);
                }

                // After the delete, Next moves to the following key. The loop ends when GetCurrent
                // fails or the prefix no longer matches.
                Cursor.Delete();
                Cursor.Next();
            }
        }
    }

    public ReadOnlySpan<Guid> Find(Query query)
    {
        return ObjectQueryExecutor.Evaluate(this, query.Value);
    }

    /// <summary>
    /// Evaluates the whole query and counts the result, so it costs as much as Find.
    /// </summary>
    public int Count(Query query)
    {
        return Find(query).Length;
    }

    public Guid CurrentUserId => user;

    /// <summary>
    /// Starts as the constructor's userId, or as the environment's service user when none was
    /// given, and SetCurrentUser can change it.
    /// </summary>
    private Guid user;

    /// <summary>
    /// Bumped whenever Published is replaced, so Version changes on model changes as well as data
    /// changes.
    /// </summary>
    private int _modelVersion;

    internal PublishedModel
        Published { get; private set; }

    public ModelView Model => new(ModelCollection);

    public ModelCollection ModelCollection => Published.Collection;

    /// <summary>
    /// Registers a link's endpoints under the link's identity, so that the link's row can be written with
    /// them later. A read-only session registers nothing.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public Guid RegisterLink(Guid a, Guid fldA, Guid b, Guid fldB)
    {
        var id = LinkIds.Of(a, fldA, b, fldB);
        if (!IsReadOnly)
        {
            _registeredLinks[id] = new LinkEnds(a, fldA, b, fldB);
        }

        return id;
    }

    // An object the base data still holds but this session does not see was deleted by its changeset.
    private ObjPresence AbsentPresence(Guid objId)
    {
        ReadOnlySpan<byte> key = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objId, 1));
        // A changeset exists and the base holds the key, yet Store no longer sees it, so this
        // session deleted the object. Every other case is left to the environment.
        if (Store.ChangeSet != null && Store.ExistsInBase(key))
        {
            return ObjPresence.NotFound;
        }

        return DbEnvironment.AbsentPresence(objId);
    }

    /// <summary>
    /// General scratch arena, used with Scope() for temporary reads in GetStructFldValue and
    /// GetFldValueAsString.
    /// </summary>
    internal Arena Arena { get; set; }

    /// <summary>
    /// Backs the store's changeset. Commit resets it before it builds a new store on it.
    /// </summary>
    internal Arena ChangeSetArena { get; set; }
    /// <summary>
    /// Holds spans handed out by public getters. BeginFrame pops it to zero, which ends their
    /// lifetime.
    /// </summary>
    internal Arena FrameArena { get; } = new();
    internal bool IsReadOnly { get; }

    /// <summary>
    /// Set once at construction through init. Only its declaration appears here.
    /// </summary>
    internal bool WritesServerOwned { get; init; }

    internal bool IsServerOwned(Guid fldId) => ModelCollection.ServerOwnedFieldIds.Contains(fldId);

    /// <summary>The reference behind a field id - null for anything that is not a reference.</summary>
    private ReferenceDefinition? ReferenceOf(Guid fldId) =>
        ModelCollection.TryGetById<IField>(fldId, out var field) && field is ReferenceField { } reference
            ? reference.Reference
            : null;

    /// <summary>
    /// Whether an association row exists between the link's two endpoints, in either direction.
    /// </summary>
    private bool ReferenceExists(LinkEnds ends)
    {
        Span<byte> aToB = stackalloc byte[64];
        MemoryMarshal.Write(aToB[..16], ends.A);
        MemoryMarshal.Write(aToB[16..32], ends.FldA);
        MemoryMarshal.Write(aToB[32..48], ends.B);
        MemoryMarshal.Write(aToB[48..], ends.FldB);
        if (Store.Get(aToB, out _) == ResultCode.Success)
        {
            return true;
        }

        Span<byte> bToA = stackalloc byte[64];
        MemoryMarshal.Write(bToA[..16], ends.B);
        MemoryMarshal.Write(bToA[16..32], ends.FldB);
        MemoryMarshal.Write(bToA[32..48], ends.A);
        MemoryMarshal.Write(bToA[48..], ends.FldA);
        return Store.Get(bToA, out _) == ResultCode.Success;
    }

    /// <summary>
    /// Replaces all errors with a fresh per-object grouping. The display name of each object is
    /// captured now, while its committed data can still be read.
    /// </summary>
    internal void SetErrors(ValidationError[] errors)
    {
        ErrorsByObject = errors
            .GroupBy(x => x.ObjId)
            .ToDictionary(
                x => x.Key,
                x => new ObjectErrors(x.ToArray(), DeletedName(x.Key)));
    }

    internal ValidationError[] ErrorsOf(Guid objId) =>
        ErrorsByObject.TryGetValue(objId, out var objectErrors) ? objectErrors.Errors : [];

    /// <summary>
    /// For an object that no longer exists, the display name its committed data gave it - null when the
    /// object still exists or its type has no display name field.
    /// </summary>
    internal string? DeletedName(Guid objId)
    {
        if (GetTypId(objId) != Guid.Empty || !Model.TryGetEntity(GetCommittedTypId(objId), out var entity)
            || entity.DisplayNameFieldId is not { } fldId)
        {
            return null;
        }

        return Model.GetField(fldId).ToDisplayString(GetCommittedFldValue(objId, fldId));
    }

    // The type this session's base data gives an object - empty when it does not exist there.
    private Guid GetCommittedTypId(Guid objId)
    {
        ReadOnlySpan<byte> idSpan = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objId, 1));
        // Reads only the base snapshot, so objects created in this session give Guid.Empty. A
        // value shorter than ObjValue also gives Guid.Empty.
        if (!Store.TryReadBase(idSpan, out var value) || value.Length < Unsafe.SizeOf<ObjValue>())
        {
            return Guid.Empty;
        }

        return MemoryMarshal.Read<ObjValue>(value).TypId;
    }

    /// <summary>
    /// Whether an incoming changeset entry fits the current state: an object is not created twice, and a
    /// value or association only refers to objects and fields that exist.
    /// </summary>
    private bool FitsCurrentState(ChangeEntry entry)
    {
        // Each failing check logs through Drop and returns false. The && chains stop at the first
        // failure, so only one reason is logged. Deletions and any other kinds are always
        // accepted.
        switch (entry.Kind)
        {
            case ChangeKind.ObjCreated:
                // Only the base is checked, so an object created earlier in this same changeset
                // does not cause a drop.
                return !Store.ExistsInBase(entry.Key) 
                       || Drop($"creating object {entry.ObjId}, which already exists");

            case ChangeKind.FldChanged when !entry.IsDelete:
                return RequireObj(entry.ObjId, "value") && RequireFld(entry.FldId, "value");

            case ChangeKind.AsoAdded:
                return RequireObj(entry.ObjId, "association") && RequireObj(entry.OtherObjId, "association") 
                                                              && RequireFld(entry.FldId, "association") 
                                                              && RequireFld(entry.OtherFldId, "association");
            default:
                return true;
        }    
    }
    
    private bool RequireObj(Guid objId, string what) => 
        GetTypId(objId) != Guid.Empty || Drop($"{what} for object {objId}, which does not exist");

    private bool RequireFld(Guid fldId, string what) =>
        ModelCollection.TryGetById<IField>(fldId, out _) || Drop($"{what} for field {fldId}, which is not in the model");

    /// <summary>
    /// Always returns false, so it can end an `ok || Drop(...)` expression that logs only when the
    /// check fails.
    /// </summary>
    private static bool Drop(string reason)
    {
        const LogFlags flags = LogFlags.Debug;
        Logging.Log(flags, $"Changeset entry dropped: {reason}");
        return false;
    }

    /// <summary>
    /// The store is built on ChangeSetArena with the readOnly flag, and the cursor is created from
    /// it. The L1 cache is configured by onClient.
    /// </summary>
    internal DbSession(DbEnvironment dbEnvironment, Guid userId = default, bool readOnly = false, bool onClient = false)
    {
        using var systraceScope = Systrace.BeginEvent("Create DbSession");
        Published = dbEnvironment.Published;
        Arena = new Arena();
        ChangeSetArena = new Arena();
        Store = new TransactionalKvStore(dbEnvironment.LightningEnvironment, dbEnvironment.ObjectDb, ChangeSetArena,
            readOnly);
        user = userId == Guid.Empty ? dbEnvironment.ServiceUserId : userId;
        Cursor = Store.CreateCursor();
        DbEnvironment = dbEnvironment;
        _onClient = onClient;
        _l1Caching = new L1Caching(onClient);
        IsReadOnly = readOnly;
    }

    internal void SetCurrentUser(Guid userId)
    {
        user = userId;
    }

    internal int L1Hits => _l1Caching.Hits;

    internal int L1MeasuredPasses => _l1Caching.MeasuredPasses;

    internal int L1FullyCachedPasses => _l1Caching.FullyCachedPasses;

    internal float L1FullyCachedPassRatio => _l1Caching.FullyCachedPassRatio;

    internal string L1MissBreakdown =>
        $"changed {_l1Caching.PassesFirstMissedBecause(L1MissReason.DataChanged)}, " +
        $"stale {_l1Caching.PassesFirstMissedBecause(L1MissReason.StaleVersion)}, " +
        $"no recording {_l1Caching.PassesFirstMissedBecause(L1MissReason.NoRecording)}, " +
        $"sequence {_l1Caching.PassesFirstMissedBecause(L1MissReason.SequenceChanged)}";

    /// <summary>
    /// The sum changes whenever the data version or the model version rises, so a reader can
    /// compare one number to detect either.
    /// </summary>
    internal int Version => _l1Caching.DataVersion + _modelVersion;

    /// <summary>
    /// Moves the session onto the newest base data. The cache is invalidated only when the store
    /// reports a change, and a republished model is adopted with _modelVersion bumped.
    /// </summary>
    internal void UpdateFromBase()
    {
        if (Store.UpdateFromBase())
        {
            _l1Caching.MarkDataChanged();
        }

        if (Published != DbEnvironment.Published)
        {
            Published = DbEnvironment.Published;
            _modelVersion++;
        }
    }

    internal void EndReadPass() => _l1Caching.PassEnd();

    /// <summary>
    /// False both when no changeset exists and when it is empty.
    /// </summary>
    internal bool HasChanges()
    {
        var changeSet = Store.ChangeSet;
        return changeSet != null && !changeSet.IsEmpty;
    }

    /// <summary>
    /// These three assume a changeset exists. With a null ChangeSet the constructors receive null.
    /// </summary>
    internal ChangeSetEntries ChangedEntries() => new(Store.ChangeSet!);

    internal ChangedObjIds EnumerateChangedObjs() => new(Store.ChangeSet!);

    internal ChangedObjIds EnumerateEditedObjs() => new(Store.ChangeSet!, ModelCollection.EndsNotPartOfObject);

    /// <summary>
    /// Applies a received changeset, returning how many entries were dropped for having a key this
    /// encoding does not recognise.
    /// </summary>
    internal int ApplyChangeSet(NetworkChangeSetContainer changeSet)
    {
        EnsureWritable();
        _l1Caching.MarkDataChanged();
        var data = changeSet.Data ?? [];

        int position = 0;
        int dropped = 0;
        while (position < data.Length
               && ChangeSetFormat.TryReadEntry(data, ref position, out var keyRange, out var valueRange))
        {
            var keyWithFlag = data.AsSpan(keyRange);
            if (!AcceptChangeSetEntry(keyWithFlag))
            {
                dropped++;
                continue;
            }

            // Writes the key with its flag as received. A deletion also marks the object not found
            // at environment level, so later presence checks agree with the changeset.
            Store.PutRaw(keyWithFlag, data.AsSpan(valueRange));

            var change = new ChangeEntry(keyWithFlag, data.AsSpan(valueRange));
            if (change.Kind == ChangeKind.ObjDeleted)
            {
                DbEnvironment.MarkNotFound(change.ObjId);
            }
        }

        return dropped;
    }

    // An entry whose key this encoding does not recognise is dropped.
    private static bool AcceptChangeSetEntry(ReadOnlySpan<byte> keyWithFlag) =>
        ChangeEntry.IsWellFormed(keyWithFlag)
        || Drop($"entry with an unrecognised {keyWithFlag.Length} byte key");

    /// <summary>
    /// Also clears validation errors, since they describe the discarded edits.
    /// </summary>
    internal void DiscardChanges()
    {
        EnsureWritable();
        Store.ChangeSet!.Clear();
        ErrorsByObject = new Dictionary<Guid, ObjectErrors>();
        _l1Caching.MarkDataChanged();
    }

    /// <summary>
    /// Removes just the entries the given changeset sent, where they are unchanged since, so whatever
    /// was changed after the send stays.
    /// </summary>
    internal void RemoveSentChanges(NetworkChangeSetContainer sent)
    {
        EnsureWritable();
        var data = sent.Data ?? [];
        int position = 0;
        while (position < data.Length
               && ChangeSetFormat.TryReadEntry(data, ref position, out var keyRange, out var valueRange))
        {
            var keyWithFlag = data.AsSpan(keyRange);
            var result = Store.ChangeSet!.Get(keyWithFlag);
            if (result.ResultCode == ResultCode.Success && result.Key.SequenceEqual(keyWithFlag)
                                                        && result.Value.SequenceEqual(data.AsSpan(valueRange)))
            {
                Store.ChangeSet.Delete(keyWithFlag);
            }
        }

        _l1Caching.MarkDataChanged();
    }

    /// <summary>
    /// Writes everything in one LMDB write transaction: history, last-changed ids and LastCommitId
    /// (on the server, and only when there are changes), then the search index, the changeset
    /// itself, an optional DataVersion and an optional model. In-memory state is updated only after
    /// the transaction commits, so if a ThrowOnError throws first, LastCommitId and Published keep
    /// their old values.
    /// </summary>
    internal void Commit(int? dataVersion = null, PublishedModel? publish = null)
    {
        using var systraceScope = Systrace.BeginEvent("Commit");
        Console.WriteLine("commiting");
        EnsureWritable();
        _l1Caching.MarkDataChanged();

        CommitId? committedAs = null;

        using (var writeTransaction =
               DbEnvironment.LightningEnvironment.BeginTransaction(TransactionBeginFlags.None))
        {
            Guid userId = user;
            var timestamp = DateTime.UtcNow;

            if (!_onClient && HasChanges())
            {
                // The next id is derived from the in-memory LastCommitId and stored as an 8-byte
                // key, the same form CommittedThrough reads back.
                committedAs = DbEnvironment.LastCommitId.Next();
                History.WriteCommit(Arena, DbEnvironment, writeTransaction, Store.ChangeSet!, timestamp, userId,
                    ModelCollection, committedAs.Value);
                WriteLastChanged(writeTransaction, committedAs.Value);

                Span<byte> writeKey = stackalloc byte[8];
                committedAs.Value.WriteKey(writeKey);
                writeTransaction.Put(DbEnvironment.MetadataDb, "LastCommitId"u8, writeKey).ThrowOnError();
            }

            // Runs before Store.Commit, while the changeset still holds the entries the index
            // needs.
            Searcher.UpdateSearchIndex(this, writeTransaction, Store.ChangeSet!);
            Store.Commit(writeTransaction);

            if (dataVersion != null)
            {
                // Stored as the decimal text of the number in UTF-8, so 12 is written as the bytes
                // of "12".
                writeTransaction.Put(DbEnvironment.MetadataDb, Encoding.UTF8.GetBytes("DataVersion"),
                    Encoding.UTF8.GetBytes(dataVersion.Value.ToString())).ThrowOnError();
            }

            if (publish != null)
            {
                // The new model shares this commit's fate: a save that failed later would leave it
                // writing fields the committed model does not declare.
                ModelStore.Save(writeTransaction, DbEnvironment, publish.Collection, publish.Version);
            }

            writeTransaction.Commit().ThrowOnError();
        }

        if (committedAs != null)
        {
            DbEnvironment.LastCommitId = committedAs.Value;
        }

        if (publish != null)
        {
            DbEnvironment.Publish(publish);
            Published = publish;
            _modelVersion++;
        }

        // The old store and cursor are disposed before ChangeSetArena is reset, because the old
        // changeset lives in that arena. The new store is always writable, since EnsureWritable
        // above has already ruled out a read-only store.
        Cursor.Dispose();
        Store.Dispose();

        ChangeSetArena.Reset();
        Store = new TransactionalKvStore(DbEnvironment.LightningEnvironment, DbEnvironment.ObjectDb, ChangeSetArena,
            false);
        Cursor = Store.CreateCursor();
    }

    private Guid GetTypIdInternal(Guid objId)
    {
        using var systraceScope = Systrace.BeginEvent("GetTypId");
        ReadOnlySpan<byte> idSpan = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objId, 1));

        // Store.Get reads through the changeset onto the base snapshot. A hit is read as an
        // ObjValue header without a length check.
        if (Store.Get(idSpan, out var value) == ResultCode.Success)
        {
            return MemoryMarshal.Read<ObjValue>(value).TypId;
        }

        return Guid.Empty;
    }

    /// <summary>
    /// Filled by SetErrors and cleared by DiscardChanges. ErrorsOf returns an empty array for
    /// objects with no entry.
    /// </summary>
    internal Dictionary<Guid, ObjectErrors> ErrorsByObject = new();

    /// <summary>
    /// Applies the access levels reported for objects. An object reported as revert that this session
    /// still holds is forgotten.
    /// </summary>
    internal void ApplyAccessReports(ReadOnlySpan<Guid> objIds, ReadOnlySpan<AccessLevel> levels)
    {
        for (int i = 0; i < objIds.Length; i++)
        {
            Guid objId = objIds[i];
            AccessLevel level = levels[i];
            if (level == AccessLevel.Revert && GetTypId(objId) != Guid.Empty)
            {
                Forget([objId]);
            }

            DbEnvironment.MarkAccess(objId, level);
        }
    }

    /// <summary>
    /// Applies the field-level access reports per object. A field reported as revert is forgotten for
    /// its object.
    /// </summary>
    internal void ApplyFieldReports(Dictionary<Guid, FieldLevel[]> reports)
    {
        // The levels are recorded first. Then every field whose access is None has its (object,
        // field) data forgotten.
        foreach (var (objId, levels) in reports)
        {
            DbEnvironment.MarkFields(objId, levels);
            foreach (var level in levels)
            {
                if (level.Access == FieldAccess.None)
                {
                    Forget([objId, level.FieldId]);
                }
            }
        }
    }

    /// <summary>
    /// Unknown ids and non-reference fields give false, so LinkAso clears nothing for them.
    /// </summary>
    private bool IsSingleAso(Guid fldId)
    {
        return ModelCollection.TryGetById<IField>(fldId, out var f) &&
               f is ReferenceField referenceField &&
               referenceField.RefType != RefType.Multiple;
    }

    private void CreateLink(Guid linkId, EntityDefinition linkEntity)
    {
        if (!_registeredLinks.TryGetValue(linkId, out var ends))
        {
            throw new InvalidOperationException(
                $"Link {linkId} was written without being registered, so its endpoints are unknown.");
        }

        // 81 bytes: the ObjValue header, then the 64-byte canonical endpoints starting at byte 17,
        // the same offset GetLinkEnds and IsAcceptableNewLink read.
        Span<byte> value = stackalloc byte[81];
        ObjValue objTyp = new()
        {
            TypId = linkEntity.Id,
            ValueTyp = ValueTyp.Obj
        };
        MemoryMarshal.Write(value, in objTyp);
        LinkIds.WriteCanonical(value[17..], ends.A, ends.FldA, ends.B, ends.FldB);

        Store.Put(MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref linkId, 1)), value);
        _l1Caching.MarkDataChanged();
    }

    /// <summary>The endpoints a link's row records, or null when this session holds no such row for it.</summary>
    internal LinkEnds? GetLinkEnds(Guid linkId)
    {
        // An absent row, or one shorter than 81 bytes, gives null.
        if (Store.Get(MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref linkId, 1)), out var value)
            != ResultCode.Success || value.Length < 81)
        {
            return null;
        }

        return ReadLinkEnds(value[17..]);
    }

    private static LinkEnds ReadLinkEnds(ReadOnlySpan<byte> key) => new(MemoryMarshal.Read<Guid>(key),
        MemoryMarshal.Read<Guid>(key[16..]), MemoryMarshal.Read<Guid>(key[32..]), MemoryMarshal.Read<Guid>(key[48..]));

    /// <summary>Whether a new link object's row is sound: its type is a link, its endpoints agree with its
    /// identity and name its reference's two fields in either order, and the association exists.</summary>
    private bool IsAcceptableNewLink(Guid linkId, ReadOnlySpan<byte> value)
    {
        // The type must resolve to an entity whose LinkOf is set. Length, identity, field order
        // and the association are checked after that, in this order.
        var type = ModelCollection.TryGetById<EntityDefinition>(MemoryMarshal.Read<ObjValue>(value).TypId,
            out var entity)
            ? entity.LinkOf
            : null;
        if (type == null)
        {
            return Drop($"object {linkId} carries a reference key but is not a link");
        }

        if (value.Length != 81)
        {
            return Drop($"link {linkId} has a malformed object row");
        }

        var ends = ReadLinkEnds(value[17..]);
        // The identity derived from the stored ends must equal linkId, and the field pair must be
        // (Source, Target) or (Target, Source). For example, ends naming Target then Source pass
        // the second test, while two Source fields fail both.
        if (LinkIds.Of(ends.A, ends.FldA, ends.B, ends.FldB) != linkId
            || (ends.FldA != type.Source.Id || ends.FldB != type.Target.Id)
            && (ends.FldA != type.Target.Id || ends.FldB != type.Source.Id))
        {
            return Drop($"link {linkId} does not match its stored reference");
        }

        return ReferenceExists(ends) || Drop($"link {linkId}, whose reference does not exist");
    }

    /// <summary>
    /// Returns null, and writes to the console, when TryGetObjFromGuid finds nothing.
    /// </summary>
    internal T? GetObjFromGuid<T>(Guid objId) where T : struct, ITransactionObject
    {
        if (TryGetObjFromGuid<T>(objId, out var tempObj))
        {
            return tempObj;
        }

        Console.WriteLine($"Did not find {objId}");
        return null;
    }

    /// <summary>
    /// A cache hit is copied into the caller's arena, so the result always lives where the caller
    /// expects. Computed fields are produced by ComputeFldValue and stored ones by
    /// GetFldValueInternal, and either result, empty included, is cached.
    /// </summary>
    internal ReadOnlySpan<byte> GetFldValue(Guid objId, Guid fldId, Arena arena)
    {
        if (_l1Caching.TryGetSpan(new L1FldKey { Kind = L1Kind.FldValue, ObjId = objId, FldId = fldId },
                out var cachedValue))
        {
            return arena.AllocateSlice(cachedValue);
        }

        var value = ModelCollection.ComputedFields.TryGetValue(fldId, out var computedField)
            ? ComputeFldValue(objId, computedField, arena)
            : GetFldValueInternal(objId, fldId, arena);

        _l1Caching.InsertSpan(new L1FldKey { Kind = L1Kind.FldValue, ObjId = objId, FldId = fldId }, value);
        return value;
    }

    private ReadOnlySpan<byte> ComputeFldValue(Guid objId, IComputedField computedField, Arena arena)
    {
        // Compute receives this session and may read other fields, which can start a nested
        // computation. Taking a buffer from the stack gives each nesting level its own writer.
        var scratch = _computedValueBuffers.TryPop(out var buffer) ? buffer : new ArrayBufferWriter<byte>();
        scratch.ResetWrittenCount();

        try
        {
            computedField.Compute(this, objId, scratch);
            // The bytes are copied into the arena before the buffer goes back to the pool, where
            // the next computation would overwrite it.
            return arena.AllocateSlice(scratch.WrittenSpan);
        }
        finally
        {
            // The arena copy stays valid while this frame is being read.
            _computedValueBuffers.Push(scratch);
        }
    }

    /// <summary>Enumerates the targets of a (field, object).</summary>
    internal AsoFldEnumerable EnumerateAso(Guid objId, Guid fldId)
    {
        return new AsoFldEnumerable(Store, objId, fldId, _l1Caching);
    }

    private int GetAsoCountInternal(Guid objId, Guid fldId)
    {
        Span<byte> prefix = stackalloc byte[32];
        MemoryMarshal.Write(prefix[..16], ref objId);
        MemoryMarshal.Write(prefix[16..32], ref fldId);

        if (Cursor.SetRange(prefix) != ResultCode.Success)
        {
            return 0;
        }

        int count = 0;

        var current = Cursor.GetCurrent();
        while (current.ResultCode == ResultCode.Success)
        {
            ReadOnlySpan<byte> key = current.Key;

            if (key.Length < 32 || !key[..32].SequenceEqual(prefix))
            {
                break;
            }

            // Only full association keys are counted.
            if (key.Length == 64)
            {
                count++;
            }

            current = Cursor.Next();
        }

        return count;
    }

    /// <summary>
    /// For each changed object still visible through Store, the commit id is written to
    /// LastChangedDb. For a deleted object the entry is removed.
    /// </summary>
    private void WriteLastChanged(LightningTransaction writeTransaction, CommitId commitId)
    {
        Span<byte> commitIdSpan = stackalloc byte[8];
        commitId.WriteKey(commitIdSpan);

        foreach (var changedObjId in EnumerateChangedObjs())
        {
            Guid objId = changedObjId;
            ReadOnlySpan<byte> objIdBytes = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objId, 1));

            if (Store.Get(objIdBytes, out _) == ResultCode.Success)
            {
                writeTransaction.Put(
                        DbEnvironment.LastChangedDb,
                        objIdBytes,
                        commitIdSpan)
                    .ThrowOnError();
            }
            else
            {
                writeTransaction.Delete(DbEnvironment.LastChangedDb, objIdBytes).ThrowOnReadError();
            }
        }
    }

    internal CommitId CommittedThrough
    {
        // Reads the session's read snapshot, so a commit made after that snapshot is not seen
        // until the store is rebuilt. Returns default when nothing has been committed.
        get
        {
            var (result, _, value) = Store.ReadTransaction.Get(DbEnvironment.MetadataDb, "LastCommitId"u8);
            if (result != MDBResultCode.Success)
            {
                return default;
            }

            return CommitId.ReadKey(value.AsSpan());
        }
    }

    /// <summary>
    /// Returns default for an object with no recorded commit, which is also what deleted objects
    /// end up with after WriteLastChanged.
    /// </summary>
    internal CommitId LastChanged(Guid objId)
    {
        var (result, _, value) =
            Store.ReadTransaction.Get(DbEnvironment.LastChangedDb,
                MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objId, 1)));
        if (result != MDBResultCode.Success)
        {
            return default;
        }

        return CommitId.ReadKey(value.AsSpan());
    }

    /// <summary>
    /// Reads serialized object rows from stream and replaces the objects they belong to. A key length of
    /// -1 marks the start of the next object.
    /// </summary>
    internal void ReplaceObjRows(MemoryStream stream)
    {
        _l1Caching.MarkDataChanged();

        using var reader = new BinaryReader(stream, Encoding.Unicode, leaveOpen: true);

        bool lastPairHadZeroLength = true;

        while (stream.Position < stream.Length)
        {
            int keyLength = reader.Read7BitEncodedInt();
            if (keyLength == -1)
            {
                lastPairHadZeroLength = true;
                continue;
            }

            byte[] key = new byte[keyLength];
            reader.Read(key);

            byte[] value = new byte[reader.Read7BitEncodedInt()];
            reader.Read(value);

            if (lastPairHadZeroLength)
            {
                // The first 16 bytes of the group's first key name the object whose existing data
                // is cleared before its rows are put back.
                Guid objId = MemoryMarshal.Read<Guid>(key);
                Forget([objId]);

                lastPairHadZeroLength = false;
            }

            AddRow(key, value);
        }
    }

    void IDisposable.Dispose() => Dispose();

    internal bool IsDisposed { get; private set; }

    /// <summary>
    /// Idempotent through IsDisposed. The cursor is disposed before its store, and the arenas last,
    /// after nothing reads from them.
    /// </summary>
    internal void Dispose()
    {
        if (IsDisposed)
        {
            return;
        }

        IsDisposed = true;

        Cursor.Dispose();
        Store.Dispose();

        Arena.Dispose();
        ChangeSetArena.Dispose();
        FrameArena.Dispose();
    }

    /// <summary>
    /// Invalidates every span earlier returned from FrameArena, so callers must not keep them
    /// across frames.
    /// </summary>
    internal void BeginFrame() => FrameArena.PopTo(0);

    private void EnsureWritable()
    {
        // Checks the store rather than IsReadOnly, and Commit swaps in a writable store.
        if (Store.IsReadOnly)
        {
            throw new InvalidOperationException("DbSession cannot edit its changeset");
        }
    }

    /// <summary>
    /// Uses its own cursor so the shared Cursor is not disturbed. SetRange([0]) starts at the first
    /// key. Only 16-byte keys whose value begins with ValueTyp.Obj and is long enough for ObjValue
    /// are yielded, as (id, type).
    /// </summary>
    internal IEnumerable<(Guid, Guid)> EnumerateObjs()
    {
        // The cursor lives as long as the iterator, so it is disposed when enumeration ends or the
        // enumerator is disposed.
        using var cursor = Store.CreateCursor();
        if (cursor.SetRange([0]) != ResultCode.Success)
        {
            yield break;
        }

        while (true)
        {
            var (result, tempKey, tempValue) = cursor.GetCurrent();

            if (tempKey.Length == 16 &&
                tempValue.Length > 0 &&
                (ValueTyp)tempValue[0] == ValueTyp.Obj &&
                tempValue.Length >= Unsafe.SizeOf<ObjValue>())
            {
                var typeId = MemoryMarshal.Read<ObjValue>(tempValue).TypId;
                yield return (MemoryMarshal.Read<Guid>(tempKey), typeId);
            }

            if (cursor.Next().ResultCode != ResultCode.Success)
            {
                break;
            }
        }
    }

    /// <summary>The access level reported for an object, with the fields that may be read. Without a report,
    /// an object this session holds gets full access and any other none.</summary>
    public ObjAccess ReportedAccess(Guid objId)
    {
        // A report from the environment wins. Otherwise presence decides, with full access and no
        // field list for an object this session sees and none for anything else.
        return DbEnvironment.Report(objId) is { } report
            ? new ObjAccess(report.Level, report.Fields)
            : new ObjAccess(GetTypId(objId) != Guid.Empty ? AccessLevel.Full : AccessLevel.None, null);
    }

    /// <summary>Whether the reported create targets allow creating an object of type `typId`.</summary>
    public bool ReportedCanCreate(Guid typId) => ModelCollection.IsCreatable(typId, DbEnvironment.CreateTargets);

    /// <summary>Whether the reported commands include `command`.</summary>
    public bool ReportedCanRun(string command) => Array.IndexOf(DbEnvironment.Commands, command) >= 0;

    internal string GetFldValueAsString(Guid objId, Guid fldId)
    {
        // The value is read into a scoped arena. The string is built before the scope releases it.
        using var scope = Arena.Scope();
        return ModelCollection.GetById<FieldDefinition>(fldId).FieldTypeInstance.ConvertToString(
            GetFldValue(objId, fldId, scope.Arena));
    }

    /// <summary>
    /// Writes the raw pair without marking the cache. ReplaceObjRows, its caller, marks it before
    /// reading any rows.
    /// </summary>
    private void AddRow(ReadOnlySpan<byte> key, ReadOnlySpan<byte> value)
    {
        Store.Put(key, value);
    }
}
