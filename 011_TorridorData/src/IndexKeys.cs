using System.Buffers.Binary;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using LightningDB;

namespace Torridor.Data;

/// <summary>
/// Fixed-width index key encodings for the searchable primitives whose order matters.
/// </summary>
public interface IRangeIndexedFieldType<T> : IRangeSearchableFieldType<T>, IIndexedFieldType
    where T : unmanaged, IComparable<T>
{
    // The fixed width of every key written by WriteIndexKey
    int IndexKeyLength { get; }

    // IndexKeyLength bytes of `destination`
    void WriteIndexKey(T value, Span<byte> destination);

    /// <summary>
    /// An empty stored value indexes as default(T), so missing values sort with the type's default.
    /// </summary>
    void IIndexedFieldType.GetIndexKeys(ReadOnlySpan<byte> value, FieldIndexKeys keys)
    {
        Span<byte> key = stackalloc byte[IndexKeyLength];
        WriteIndexKey(value.Length > 0 ? MemoryMarshal.Read<T>(value) : default, key);
        keys.Add(key);
    }

    bool IIndexedFieldType.CanSearchIndex(object filter) => true;

    bool IIndexedFieldType.SearchIndex(object filter, FieldIndexReader index, Func<Guid, bool> addResult)
    {
        var search = (RangeSearchFilter<T>)filter;

        Span<byte> from = stackalloc byte[IndexKeyLength], to = stackalloc byte[IndexKeyLength];

        switch (search.Operator)
        {
            case RangeOperator.Equal:
                WriteIndexKey(search.From, from);
                return index.Exact(from, addResult);

            case RangeOperator.Between:
                WriteIndexKey(search.From, from);
                WriteIndexKey(search.To, to);
                return index.Range(from, to, addResult);

            case RangeOperator.AtLeast:
                WriteIndexKey(search.From, from);
                // All 0xFF bytes is the largest key of this width, giving an open upper bound.
                to.Fill(0xFF);
                return index.Range(from, to, addResult);

            case RangeOperator.AtMost:
                // All zero bytes is the smallest key, giving an open lower bound; AtMost reads its
                // bound from From.
                from.Clear();
                WriteIndexKey(search.From, to);
                return index.Range(from, to, addResult);

            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}

/// <summary>
/// Order-preserving fixed-width encodings of numeric values, for indexing the fields that are range-searched.
/// </summary>
public static class SortableKey
{
    public const int Int64Length = 8;
    public const int DecimalLength = 24;

    /// <summary>
    /// Flipping the sign bit and writing big-endian makes bytes sort as signed values: -1 becomes
    /// 7F FF..FF and 0 becomes 80 00..00.
    /// </summary>
    public static void Write(long value, Span<byte> destination) =>
        BinaryPrimitives.WriteUInt64BigEndian(destination, (ulong)value ^ 0x8000000000000000);

    // A decimal is a 96-bit magnitude with a sign and a scale of at most 28. Every value is scaled to a
    // fixed point over 28 places and biased by 2^191, which fits 24 big-endian bytes that order as the
    // values do.
    public static void Write(decimal value, Span<byte> destination)
    {
        Span<int> raw = stackalloc int[4];
        decimal.GetBits(value, raw);

        BigInteger magnitude = (uint)raw[0] | ((BigInteger)(uint)raw[1] << 32) | ((BigInteger)(uint)raw[2] << 64);
        int scale = (raw[3] >> 16) & 0xFF;

        // Scaling to 28 places makes equal values with different scales, such as 1.0 and 1.00,
        // encode identically.
        magnitude *= BigInteger.Pow(10, 28 - scale);
        if (raw[3] < 0)
            magnitude = -magnitude;

        // The bias lifts every signed value to a non-negative one, so byte order follows numeric
        // order across the sign.
        magnitude += BigInteger.One << 191;

        // Leading bytes stay zero so shorter magnitudes are right-aligned and compare correctly.
        destination[..DecimalLength].Clear();
        int length = magnitude.GetByteCount(true);
        magnitude.TryWriteBytes(destination.Slice(DecimalLength - length, length), out _, true, true);
    }
}

/// <summary>
/// Output for <see cref="IIndexedFieldType.GetIndexKeys"/>. Each key is either prefixed with the field's id and
/// written into, or removed from, the field index of the transaction it was opened on, or collected as it is.
/// </summary>
public sealed class FieldIndexKeys
{
    /// <summary>
    /// Keys are prefixed with a 16-byte field id; 495 plus 16 is 511, which matches the key size
    /// limit of LightningDB.
    /// </summary>
    public const int MaxKeyLength = 495;

    private readonly LightningTransaction? _transaction;
    private readonly LightningDatabase? _database;
    private readonly List<byte[]>? _collected;

    private Guid _fieldId;
    private Guid _objId;
    private bool _remove;

    /// <param name="key">Order-preserving, so that the logical operators compare bytes. At most 495 bytes.</param>
    public void Add(ReadOnlySpan<byte> key)
    {
        if (key.Length > MaxKeyLength)
            throw new ArgumentException($"An index key is at most {MaxKeyLength} bytes, got {key.Length}.", nameof(key));

        // A collecting instance only gathers raw keys, with no field prefix and no store write.
        if (_collected is not null)
        {
            _collected.Add(key.ToArray());
            return;
        }

        // Entry layout is field id then key, so each field's keys form one contiguous,
        // value-ordered run.
        Span<byte> entry = stackalloc byte[16 + key.Length];
        MemoryMarshal.Write(entry, ref _fieldId);
        key.CopyTo(entry[16..]);

        // Deleting the exact key and object id pair removes just this object's entry among
        // duplicates.
        if (_remove)
            _transaction!.Delete(_database!, entry, _objId.AsSpan()).ThrowOnReadError();
        else
            _transaction!.Put(_database!, entry, _objId.AsSpan()).ThrowOnError();
    }

    internal FieldIndexKeys(LightningTransaction transaction, LightningDatabase database)
    {
        _transaction = transaction;
        _database = database;
    }

    internal FieldIndexKeys(List<byte[]> collected) => _collected = collected;

    /// <summary>
    /// Must be called before Add, because Add prefixes and stores with the current field and object
    /// ids.
    /// </summary>
    internal void Target(Guid fieldId, Guid objId, bool remove)
    {
        _fieldId = fieldId;
        _objId = objId;
        _remove = remove;
    }
}

/// <summary>A searchable field's slice of the field index -- the ids its pairs were keyed under.</summary>
public readonly struct FieldIndexReader
{
    private readonly LightningTransaction _transaction;
    private readonly DbEnvironment _environment;
    private readonly Guid _fieldId;

    /// <summary>An equality search: the ids of every object with a pair whose key equals the given key --
    /// the field's keys encoded to sort the way the field's values do.
    /// <paramref name="addResult"/> returns whether the search should go on.</summary>
    public bool Exact(ReadOnlySpan<byte> key, Func<Guid, bool> addResult)
    {
        Span<byte> search = stackalloc byte[16 + key.Length];
        WriteFullKey(key, search);

        using var cursor = _transaction.CreateCursor(_environment.FieldIndex);

        // No exact match means no results, and the search may go on, so it returns true.
        if (cursor.SetKey(search).resultCode != MDBResultCode.Success)
            return true;

        // Ids sharing one key are duplicates of that key, so NextDuplicate walks all of them.
        do
        {
            var (_, _, value) = cursor.GetCurrent();
            if (!addResult(MemoryMarshal.Read<Guid>(value.AsSpan())))
                return false;
        } while (cursor.NextDuplicate().resultCode == MDBResultCode.Success);

        return true;
    }

    /// <summary>A prefix search: the ids of every object with a pair whose key begins with the given prefix.</summary>
    public bool Prefix(ReadOnlySpan<byte> prefix, Func<Guid, bool> addResult)
    {
        Span<byte> search = stackalloc byte[16 + prefix.Length];
        WriteFullKey(prefix, search);

        using var cursor = _transaction.CreateCursor(_environment.FieldIndex);

        // SetRange positions at the first key at or above the prefix; the loop stops at the first
        // key that no longer starts with it.
        if (cursor.SetRange(search) != MDBResultCode.Success)
            return true;

        do
        {
            var (_, key, value) = cursor.GetCurrent();

            if (!key.AsSpan().StartsWith(search))
                break;

            if (!addResult(MemoryMarshal.Read<Guid>(value.AsSpan())))
                return false;
        } while (cursor.Next().resultCode == MDBResultCode.Success);

        return true;
    }

    /// <summary>A range search: the ids of every object with a pair whose key falls in the inclusive byte
    /// range from <paramref name="from"/> to <paramref name="to"/>.</summary>
    public bool Range(ReadOnlySpan<byte> from, ReadOnlySpan<byte> to, Func<Guid, bool> addResult)
    {
        // The search key is built from `from` only; `to` is compared without the field prefix.
        Span<byte> search = stackalloc byte[16 + from.Length];
        WriteFullKey(from, search);

        using var cursor = _transaction.CreateCursor(_environment.FieldIndex);

        if (cursor.SetRange(search) != MDBResultCode.Success)
            return true;

        do
        {
            var (_, key, value) = cursor.GetCurrent();

            var stored = key.AsSpan();

            // Leaving the field's id prefix or passing `to` ends the scan; `to` is inclusive.
            if (!stored.StartsWith(search[..16]) || stored[16..].SequenceCompareTo(to) > 0)
                break;

            if (!addResult(MemoryMarshal.Read<Guid>(value.AsSpan())))
                return false;
        } while (cursor.Next().resultCode == MDBResultCode.Success);

        return true;
    }

    /// <summary>The stored value of the given object's pair of this field, without its leading byte; empty
    /// if the object has no pair of the field.</summary>
    public ReadOnlySpan<byte> GetValue(Guid objId)
    {
        // Object store keys are the object id followed by the field id.
        Span<byte> key = stackalloc byte[32];
        MemoryMarshal.Write(key, ref objId);
        MemoryMarshal.Write(key[16..], in _fieldId);

        var (resultCode, _, value) = _transaction.Get(_environment.ObjectDb, key);

        return resultCode is MDBResultCode.Success
            ? value.AsSpan()[1..]
            : ReadOnlySpan<byte>.Empty;
    }

    internal FieldIndexReader(LightningTransaction transaction, DbEnvironment environment, Guid fieldId)
    {
        _transaction = transaction;
        _environment = environment;
        _fieldId = fieldId;
    }

    // The keyed form of a search key
    private void WriteFullKey(ReadOnlySpan<byte> key, Span<byte> destination)
    {
        MemoryMarshal.Write(destination, in _fieldId);
        key.CopyTo(destination[16..]);
    }
}
