/*
 * Two growable containers over memory from an AllocationContext: ArenaList keeps a count of typed
 * items, and ArenaByteBuffer keeps a byte position that structs are pushed at and read back from
 * by offset. Both grow through Realloc, which zeroes the new tail, so unused capacity reads as
 * default. Growing may move the block, so raw pointers into either hold only until the next
 * growth, while indexes and positions stay valid. Clear keeps the memory, and Dispose frees it and
 * leaves an empty value.
 */
namespace RalnoNia.Memory;

/// <summary>
/// A growable list of unmanaged values in unmanaged memory. Growing moves the items, so pointers
/// from GetPtr hold only until the next Add.
/// </summary>
public unsafe struct ArenaList<T> where T : unmanaged
{
    public AllocationContext AllocationContext;
    public T* Data;
    public long Count;
    public long Capacity;

    public static ArenaList<T> Create(AllocationContext allocationContext, long capacity)
    {
        var list = new ArenaList<T> { AllocationContext = allocationContext };
        // With a capacity of zero, nothing is allocated until the first Add.
        if (capacity > 0)
            list.Reserve(capacity);
        return list;
    }

    public ref T this[long index]
    {
        get
        {
            // The unsigned cast turns a negative index into a huge one, so one compare rejects
            // both ends.
            if ((ulong)index >= (ulong)Count)
                throw new IndexOutOfRangeException($"Index {index} out of a list of {Count}.");
            return ref Data[index];
        }
    }

    /// <summary>
    /// No bounds check, unlike the indexer.
    /// </summary>
    public T* GetPtr(long index) => &Data[index];

    public void Reserve(long capacity)
    {
        if (capacity <= Capacity)
            return;
        // Doubling keeps adds amortized constant: an empty list asking for 1 gets 4 slots, and the
        // fifth Add asks for 5 and gets 8.
        long newCapacity = System.Math.Max(capacity, System.Math.Max(4, Capacity * 2));
        Data = (T*)AllocationContext.Realloc((byte*)Data, Capacity * sizeof(T), newCapacity * sizeof(T));
        Capacity = newCapacity;
    }

    public void Add(in T value)
    {
        Reserve(Count + 1);
        Data[Count++] = value;
    }

    /// <summary>
    /// Popping an empty list panics: a push and a pop have come apart.
    /// </summary>
    public T Pop()
    {
        if (Count == 0)
            RalnoNia.Debugging.PgDebug.Panic($"Pop on an empty ArenaList<{typeof(T).Name}>.");
        return Data[--Count];
    }

    public ref T Last => ref Data[Count - 1];

    public bool IsAllocated => Data != null;

    public void Clear() => Count = 0;

    public View<T> AsView() => new View<T>(Data, (int)Count);

    public Span<T> AsSpan() => new Span<T>(Data, (int)Count);

    public void Dispose()
    {
        AllocationContext.Free((byte*)Data);
        Data = null;
        Count = Capacity = 0;
    }
}

/// <summary>
/// A growable byte buffer that values are pushed into and read back from by their position.
/// </summary>
public unsafe struct ArenaByteBuffer
{
    public AllocationContext AllocationContext;
    public byte* Data;
    public long Position;
    public long Capacity;

    public static ArenaByteBuffer Create(AllocationContext allocationContext, uint capacity)
    {
        var buffer = new ArenaByteBuffer { AllocationContext = allocationContext };
        buffer.Reserve(capacity);
        return buffer;
    }

    void Reserve(long capacity)
    {
        if (capacity <= Capacity)
            return;
        // At least 64 bytes, then doubling.
        long newCapacity = System.Math.Max(capacity, System.Math.Max(64, Capacity * 2));
        Data = AllocationContext.Realloc(Data, Capacity, newCapacity);
        Capacity = newCapacity;
    }

    public T* PushStruct<T>(in T value) where T : unmanaged
    {
        Reserve(Position + sizeof(T));
        T* ptr = (T*)(Data + Position);
        *ptr = value;
        Position += sizeof(T);
        return ptr;
    }

    public void Align4()
    {
        // Rounds up to a multiple of four: 5 becomes 8, and 8 stays 8.
        long aligned = (Position + 3) & ~3L;
        Reserve(aligned);
        Position = aligned;
    }

    /// <summary>
    /// A position taken before a push stays valid across growth, unlike the pointer PushStruct
    /// returns.
    /// </summary>
    public T* ReadStruct<T>(uint position) where T : unmanaged => (T*)(Data + position);

    public void Clear() => Position = 0;

    public void Dispose()
    {
        AllocationContext.Free(Data);
        Data = null;
        Position = Capacity = 0;
    }
}
