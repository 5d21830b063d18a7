using System.Runtime.InteropServices;
using Torridor.Data.Model;
using Torridor.Diagnostics;

namespace Torridor.Data.DatabaseLayer;

public sealed partial class DbSession
{
    public void SetFldValue(Guid objId, Guid fldId, ReadOnlySpan<byte> value)
    {
        using var systraceScope = Systrace.BeginEvent("SetFldValue");
        EnsureWritable();
        // The first value written to a registered link creates its object row.
        if (_registeredLinks.TryGetValue(objId, out var ends) && GetTypId(objId) == Guid.Empty
                                                             && ReferenceOf(ends.FldA)?.LinkEntity is { } linkEntity)
        {
            CreateLink(objId, linkEntity);
        }

        _l1Caching.MarkDataChanged();
        Span<byte> key = stackalloc byte[32];
        MemoryMarshal.Write(key, in objId);
        MemoryMarshal.Write(key[16..], in fldId);
        // An empty value is no value: the row is removed.
        if (value.IsEmpty)
        {
            Store.Delete(key);
            return;
        }

        // A stored field value starts with its value type tag.
        byte[] stored = new byte[value.Length + 1];
        stored[0] = (byte)ValueTyp.Fld;
        value.CopyTo(stored.AsSpan(1));
        Store.Put(key, stored);
    }

    private ReadOnlySpan<byte> GetFldValueInternal(Guid objId, Guid fldId, Arena arena)
    {
        Span<byte> key = stackalloc byte[32];
        MemoryMarshal.Write(key, in objId);
        MemoryMarshal.Write(key[16..], in fldId);
        if (Store.Get(key, out var value) != ResultCode.Success || value.Length == 0 || value[0] != (byte)ValueTyp.Fld)
        {
            return [];
        }

        return arena.AllocateSlice(value[1..]);
    }

    private Guid? GetSingleAsoValueInternal(Guid objId, Guid fldId)
    {
        foreach (var target in EnumerateAso(objId, fldId))
        {
            return target.ObjId;
        }

        return null;
    }

    internal ReadOnlySpan<Guid> GetAsoValues(Guid objId, Guid fldId, Arena arena)
    {
        List<Guid> targets = [];
        foreach (var target in EnumerateAso(objId, fldId))
        {
            targets.Add(target.ObjId);
        }

        return arena.AllocateSlice<Guid>(CollectionsMarshal.AsSpan(targets));
    }

    /// <summary>
    /// Drops the rows under a prefix of ids — an object, or one field of it — from this session's
    /// copy, as a client does with what it may no longer read.
    /// </summary>
    internal void Forget(ReadOnlySpan<Guid> ids)
    {
        EnsureWritable();
        _l1Caching.MarkDataChanged();
        ReadOnlySpan<byte> prefix = MemoryMarshal.AsBytes(ids);
        if (Cursor.SetRange(prefix) != ResultCode.Success)
        {
            return;
        }

        for (var current = Cursor.GetCurrent(); current.ResultCode == ResultCode.Success && current.Key.StartsWith(prefix);
             current = Cursor.Next())
        {
            Cursor.Delete();
        }
    }

    /// <summary>The object as <typeparamref name="T"/>, when it exists and its type is T's or a subtype.</summary>
    internal bool TryGetObjFromGuid<T>(Guid objId, out T obj) where T : struct, ITransactionObject
    {
        obj = default;
        Guid typId = GetTypId(objId);
        if (typId == Guid.Empty || !GeneratedCodeHelper.IsAssignableFrom(this, T.TypId, typId))
        {
            return false;
        }

        obj = new T { DbSession = this, ObjId = objId };
        return true;
    }

    /// <summary>The object as <typeparamref name="T"/>, or why it is not there.</summary>
    public ObjLookup<T> LookupObj<T>(Guid objId) where T : struct, ITransactionObject
    {
        if (TryGetObjFromGuid<T>(objId, out var obj))
        {
            return new(ObjPresence.Found, obj);
        }

        // An object of another type is, to a reader of this one, not there.
        return new(GetTypId(objId) != Guid.Empty ? ObjPresence.NotFound : AbsentPresence(objId), default);
    }

    /// <summary>The objects of <typeparamref name="T"/>'s type or a subtype.</summary>
    public T[] Search<T>(ISearchCriterion? criterion = null) where T : struct, ITransactionObject =>
        Searcher.Search<T>(this, criterion);
}
