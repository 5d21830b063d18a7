using LightningDB;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// A session's change set: an ordered in-memory map from a row key with a trailing delete flag byte
/// to the row's value. Entries are ordered by the key without its flag, so a row has one entry,
/// whether it is written or deleted. Keys and values are copied into the session's change-set arena;
/// the entries stay sorted, and lookups are binary searches. Its cursor follows LMDB's.
/// </summary>
internal sealed class BPlusTree(Arena arena)
{
    private readonly List<(Slice<byte> KeyWithFlag, Slice<byte> Value)> _entries = [];

    /// <summary>Bumped by every change, so readers can tell whether the set changed since they looked.</summary>
    public int Version { get; private set; }

    public bool IsEmpty => _entries.Count == 0;

    public static int CompareLexicographic(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => a.SequenceCompareTo(b);

    public static int CompareIgnoreLastByte(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) =>
        CompareLexicographic(a[..^1], b[..^1]);

    public void Clear()
    {
        _entries.Clear();
        Version++;
    }

    /// <summary>Writes the entry of the row <paramref name="keyWithFlag"/> names, replacing the row's earlier entry.</summary>
    public unsafe void Put(ReadOnlySpan<byte> keyWithFlag, ReadOnlySpan<byte> value)
    {
        Span<byte> key = arena.AllocateSlice(keyWithFlag), copy = arena.AllocateSlice(value);
        (Slice<byte>, Slice<byte>) entry;
        fixed (byte* k = key, v = copy)
            entry = (new Slice<byte>(k, key.Length), new Slice<byte>(v, copy.Length));
        int index = Find(keyWithFlag[..^1], out bool found);
        if (found)
            _entries[index] = entry;
        else
            _entries.Insert(index, entry);
        Version++;
    }

    /// <summary>The entry of the row <paramref name="keyWithFlag"/> names, whatever its flag.</summary>
    public TransactionalKvStore.Cursor.CursorResult Get(ReadOnlySpan<byte> keyWithFlag)
    {
        int index = Find(keyWithFlag[..^1], out bool found);
        return found
            ? new(ResultCode.Success, _entries[index].KeyWithFlag, _entries[index].Value)
            : new(ResultCode.NotFound, default, default);
    }

    /// <summary>Removes the entry of the row <paramref name="keyWithFlag"/> names, whatever its flag.</summary>
    public bool Delete(ReadOnlySpan<byte> keyWithFlag)
    {
        int index = Find(keyWithFlag[..^1], out bool found);
        if (found)
        {
            _entries.RemoveAt(index);
            Version++;
        }

        return found;
    }

    public Cursor CreateCursor() => new(this);

    /// <summary>The index of the first entry whose key is not below <paramref name="key"/> (a key without flag).</summary>
    internal int Find(ReadOnlySpan<byte> key, out bool found)
    {
        int low = 0, high = _entries.Count;
        while (low < high)
        {
            int middle = (low + high) / 2;
            if (CompareLexicographic(_entries[middle].KeyWithFlag.Span[..^1], key) < 0)
                low = middle + 1;
            else
                high = middle;
        }

        found = low < _entries.Count && _entries[low].KeyWithFlag.Span[..^1].SequenceEqual(key);
        return low;
    }

    internal int Count => _entries.Count;

    internal (Slice<byte> KeyWithFlag, Slice<byte> Value) this[int index] => _entries[index];

    /// <summary>A position in the change set, moved as an LMDB cursor is.</summary>
    public sealed class Cursor(BPlusTree tree)
    {
        private int _index = -1;

        public readonly ref struct Entry(MDBResultCode resultCode, ReadOnlySpan<byte> key, ReadOnlySpan<byte> value)
        {
            public readonly MDBResultCode ResultCode = resultCode;
            public readonly ReadOnlySpan<byte> Key = key;
            public readonly ReadOnlySpan<byte> Value = value;
        }

        /// <summary>Moves to the first entry whose key without flag is not below <paramref name="key"/>.</summary>
        public MDBResultCode SetRange(ReadOnlySpan<byte> key)
        {
            _index = tree.Find(key, out _);
            return GetCurrent().ResultCode;
        }

        public Entry GetCurrent() => _index >= 0 && _index < tree.Count
            ? new(MDBResultCode.Success, tree[_index].KeyWithFlag, tree[_index].Value)
            : new(MDBResultCode.NotFound, default, default);

        public Entry Next()
        {
            _index = Math.Min(_index + 1, tree.Count);
            return GetCurrent();
        }
    }
}
