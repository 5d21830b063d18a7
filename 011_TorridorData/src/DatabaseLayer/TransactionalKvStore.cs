using System.Runtime.InteropServices;
using LightningDB;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// A session's view of the object database: the rows of an LMDB read transaction with the
/// session's change set over them. Writes go to the change set (a delete as an entry whose flag
/// byte is 1); reads merge both in key order, with change-set entries hiding the base rows they
/// replace or delete. <see cref="Commit"/> writes the change set in a write transaction.
/// </summary>
internal sealed class TransactionalKvStore : IDisposable
{
    private readonly LightningEnvironment _environment;
    private readonly LightningDatabase _database;

    public TransactionalKvStore(LightningEnvironment environment, LightningDatabase database, Arena arena, bool readOnly)
    {
        _environment = environment;
        _database = database;
        IsReadOnly = readOnly;
        ReadTransaction = environment.BeginTransaction(TransactionBeginFlags.ReadOnly);
        ChangeSet = readOnly ? null : new BPlusTree(arena);
    }

    public LightningTransaction ReadTransaction { get; private set; }

    /// <summary>The session's changes; null for a read-only store.</summary>
    public BPlusTree? ChangeSet { get; }

    public bool IsReadOnly { get; }

    public ResultCode Get(ReadOnlySpan<byte> key, out ReadOnlySpan<byte> value)
    {
        if (TryGetChange(key, out var change))
        {
            value = change.IsDelete ? default : change.Value;
            return change.IsDelete ? ResultCode.NotFound : ResultCode.Success;
        }

        return TryReadBase(key, out value) ? ResultCode.Success : ResultCode.NotFound;
    }

    public ResultCode Put(ReadOnlySpan<byte> key, ReadOnlySpan<byte> value) => Write(key, value, delete: false);

    /// <summary>
    /// Deletes a row; NotFound when the session does not hold it. The entry keeps
    /// <paramref name="value"/>, so a change set can tell what a deleted row held.
    /// </summary>
    public ResultCode Delete(ReadOnlySpan<byte> key, ReadOnlySpan<byte> value = default)
    {
        ResultCode existed = Get(key, out _);
        if (!ExistsInBase(key))
        {
            // A row the base never held needs no delete entry: dropping its write is enough.
            Span<byte> keyWithFlag = stackalloc byte[key.Length + 1];
            key.CopyTo(keyWithFlag);
            EnsureChangeSet().Delete(keyWithFlag);
            return existed;
        }

        Write(key, value, delete: true);
        return existed;
    }

    /// <summary>Writes a change-set entry as received, its flag byte included.</summary>
    public void PutRaw(ReadOnlySpan<byte> keyWithFlag, ReadOnlySpan<byte> value) => EnsureChangeSet().Put(keyWithFlag, value);

    public Cursor CreateCursor() => new(this);

    public bool ExistsInBase(ReadOnlySpan<byte> key) => ReadTransaction.ContainsKey(_database, key);

    public bool TryReadBase(ReadOnlySpan<byte> key, out ReadOnlySpan<byte> value)
    {
        var (result, _, found) = ReadTransaction.Get(_database, key);
        value = result == MDBResultCode.Success ? found.AsSpan() : default;
        return result == MDBResultCode.Success;
    }

    /// <summary>
    /// The targets of the base rows under a 32-byte (object, field) prefix, copied into
    /// <paramref name="arena"/>. The change set is not read, so added and removed targets are not
    /// reflected.
    /// </summary>
    public ReadOnlySpan<Guid> ReadBaseTargets(scoped ReadOnlySpan<byte> prefix, Arena arena)
    {
        List<Guid> targets = [];
        using var cursor = ReadTransaction.CreateCursor(_database);
        if (cursor.SetRange(prefix) == MDBResultCode.Success)
        {
            do
            {
                var (result, key, _) = cursor.GetCurrent();
                ReadOnlySpan<byte> bytes = key.AsSpan();
                if (result != MDBResultCode.Success || !bytes.StartsWith(prefix))
                    break;
                if (bytes.Length == 64)
                    targets.Add(MemoryMarshal.Read<Guid>(bytes[32..]));
            } while (cursor.Next().Item1 == MDBResultCode.Success);
        }

        return arena.AllocateSlice<Guid>(CollectionsMarshal.AsSpan(targets));
    }

    /// <summary>Whether the session wrote this row and the base does not hold it.</summary>
    public bool IsNew(ReadOnlySpan<byte> key) =>
        TryGetChange(key, out var change) && !change.IsDelete && !ExistsInBase(key);

    public bool HasChangeWithPrefix(ReadOnlySpan<byte> prefix)
    {
        if (ChangeSet is null)
            return false;
        int index = ChangeSet.Find(prefix, out _);
        return index < ChangeSet.Count && ChangeSet[index].KeyWithFlag.Span[..^1].StartsWith(prefix);
    }

    /// <summary>
    /// Moves the base to the latest committed data, keeping the change set; true when the base
    /// changed.
    /// </summary>
    public bool UpdateFromBase()
    {
        nuint before = ReadTransaction.Id;
        ReadTransaction.Reset();
        ReadTransaction.Renew().ThrowOnError();
        _renewals++;
        return ReadTransaction.Id != before;
    }

    // Counts the renewals of the read transaction, so cursors opened on it before know to renew.
    private int _renewals;

    /// <summary>Writes the change set into the object database in <paramref name="writeTransaction"/>.</summary>
    public void Commit(LightningTransaction writeTransaction)
    {
        if (ChangeSet is null)
            return;
        for (int i = 0; i < ChangeSet.Count; i++)
        {
            ReadOnlySpan<byte> keyWithFlag = ChangeSet[i].KeyWithFlag;
            if (keyWithFlag[^1] == 1)
                writeTransaction.Delete(_database, keyWithFlag[..^1]).ThrowOnReadError();
            else
                writeTransaction.Put(_database, keyWithFlag[..^1], ChangeSet[i].Value).ThrowOnError();
        }
    }

    public void Dispose() => ReadTransaction.Dispose();

    private BPlusTree EnsureChangeSet() =>
        ChangeSet ?? throw new InvalidOperationException("A read-only store has no change set.");

    private ResultCode Write(ReadOnlySpan<byte> key, ReadOnlySpan<byte> value, bool delete)
    {
        Span<byte> keyWithFlag = stackalloc byte[key.Length + 1];
        key.CopyTo(keyWithFlag);
        keyWithFlag[^1] = delete ? (byte)1 : (byte)0;
        EnsureChangeSet().Put(keyWithFlag, value);
        return ResultCode.Success;
    }

    private bool TryGetChange(ReadOnlySpan<byte> key, out ChangeEntry change)
    {
        change = default;
        if (ChangeSet is null)
            return false;
        int index = ChangeSet.Find(key, out bool found);
        if (found)
            change = new ChangeEntry(ChangeSet[index].KeyWithFlag, ChangeSet[index].Value);
        return found;
    }

    /// <summary>
    /// Walks the merged rows in key order. It keeps a copy of the current key, so the rows may be
    /// written and deleted while it walks: <see cref="Next"/> moves to the first row after that key.
    /// </summary>
    public sealed class Cursor : IDisposable
    {
        private readonly TransactionalKvStore _store;
        private readonly LightningCursor _base;
        private byte[] _key = [];
        private bool _positioned;
        private int _renewals;

        internal Cursor(TransactionalKvStore store)
        {
            _store = store;
            _base = store.ReadTransaction.CreateCursor(store._database);
            _renewals = store._renewals;
        }

        public readonly ref struct CursorResult(ResultCode resultCode, ReadOnlySpan<byte> key, ReadOnlySpan<byte> value)
        {
            public readonly ResultCode ResultCode = resultCode;
            public readonly ReadOnlySpan<byte> Key = key;
            public readonly ReadOnlySpan<byte> Value = value;

            public void Deconstruct(out ResultCode resultCode, out ReadOnlySpan<byte> key, out ReadOnlySpan<byte> value)
            {
                resultCode = ResultCode;
                key = Key;
                value = Value;
            }
        }

        public ResultCode SetRange(ReadOnlySpan<byte> key) => Seek(key, inclusive: true);

        public CursorResult GetCurrent()
        {
            if (!_positioned || _store.Get(_key, out var value) != ResultCode.Success)
                return new(ResultCode.NotFound, default, default);
            return new(ResultCode.Success, _key, value);
        }

        public CursorResult Next()
        {
            if (!_positioned || Seek(_key, inclusive: false) != ResultCode.Success)
                return new(ResultCode.NotFound, default, default);
            return GetCurrent();
        }

        /// <summary>Deletes the current row; the cursor stays on its key until moved.</summary>
        public ResultCode Delete() => _positioned ? _store.Delete(_key) : ResultCode.NotFound;

        public void Dispose() => _base.Dispose();

        private ResultCode Seek(ReadOnlySpan<byte> from, bool inclusive)
        {
            // A cursor outlives a renewal of the read transaction it reads through.
            if (_renewals != _store._renewals)
            {
                _base.Renew(_store.ReadTransaction).ThrowOnError();
                _renewals = _store._renewals;
            }

            byte[] key = from.ToArray();
            while (true)
            {
                ReadOnlySpan<byte> baseKey = default, changeKey = default;
                bool hasBase = false, hasChange = false, changeDeletes = false;

                if (_base.SetRange(key) == MDBResultCode.Success)
                {
                    var (_, found, _) = _base.GetCurrent();
                    if (!inclusive && found.AsSpan().SequenceEqual(key))
                        hasBase = _base.Next().Item1 == MDBResultCode.Success;
                    else
                        hasBase = true;
                    if (hasBase)
                        baseKey = _base.GetCurrent().Item2.AsSpan();
                }

                if (_store.ChangeSet is { } changeSet)
                {
                    int index = changeSet.Find(key, out bool found);
                    if (found && !inclusive)
                        index++;
                    if (index < changeSet.Count)
                    {
                        hasChange = true;
                        ReadOnlySpan<byte> keyWithFlag = changeSet[index].KeyWithFlag;
                        changeKey = keyWithFlag[..^1];
                        changeDeletes = keyWithFlag[^1] == 1;
                    }
                }

                if (!hasBase && !hasChange)
                {
                    _positioned = false;
                    return ResultCode.NotFound;
                }

                // The change set's entry wins over a base row with the same key.
                bool takeChange = hasChange && (!hasBase || BPlusTree.CompareLexicographic(changeKey, baseKey) <= 0);
                key = (takeChange ? changeKey : baseKey).ToArray();
                if (takeChange && changeDeletes)
                {
                    inclusive = false;
                    continue;
                }

                _key = key;
                _positioned = true;
                return ResultCode.Success;
            }
        }
    }
}
