namespace RalnoNia.Memory;

/// <summary>
/// Memory that lives until the arena is reset, for the data of one pass. Copies of the struct share
/// one arena. Blocks are chained, never moved, so what it hands out stays put until Reset.
/// </summary>
public unsafe struct ScratchArena
{
    const long BlockSize = 64 * 1024;

    internal struct Block
    {
        public Block* Next;
        public long Size;
    }

    internal struct ArenaData
    {
        public AllocationContext AllocationContext;
        internal Block* First;
        internal Block* Current;
        internal long Used;
    }

    internal ArenaData* Data;

    public static ScratchArena Create(AllocationContext allocationContext)
    {
        var data = allocationContext.Alloc<ArenaData>();
        data->AllocationContext = allocationContext;
        return new ScratchArena { Data = data };
    }

    public byte* Push(long size)
    {
        long aligned = (Data->Used + 15) & ~15L;
        Block* block = Data->Current;
        while (block == null || aligned + size > block->Size)
        {
            // Moves on to the next kept block, or chains a new one big enough.
            Block* next = block != null ? block->Next : Data->First;
            if (next == null || size > next->Size)
            {
                long blockSize = System.Math.Max(BlockSize, size + sizeof(Block) + 16);
                Block* fresh = (Block*)Data->AllocationContext.Alloc(blockSize);
                fresh->Size = blockSize - sizeof(Block) - 16;
                fresh->Next = next;
                if (block != null) block->Next = fresh; else Data->First = fresh;
                next = fresh;
            }
            block = next;
            Data->Current = block;
            aligned = 0;
        }
        Data->Used = aligned + size;
        byte* start = (byte*)(((nint)(block + 1) + 15) & ~(nint)15);
        return start + aligned;
    }

    /// <summary>
    /// The items are not cleared: a reused block holds what an earlier pass left there.
    /// </summary>
    public View<T> PushArray<T>(int count) where T : unmanaged => new View<T>((T*)Push((long)count * sizeof(T)), count);

    public View<T> PushArrayZeroed<T>(int count) where T : unmanaged
    {
        var view = PushArray<T>(count);
        view.AsSpan().Clear();
        return view;
    }

    public View<T> PushArray<T>(ReadOnlySpan<T> items) where T : unmanaged
    {
        var view = PushArray<T>(items.Length);
        items.CopyTo(view.AsSpan());
        return view;
    }

    public T* PushStruct<T>(in T value) where T : unmanaged
    {
        T* ptr = (T*)Push(sizeof(T));
        *ptr = value;
        return ptr;
    }

    /// <summary>
    /// Starts over from the first block; the blocks are kept for reuse.
    /// </summary>
    public void Reset()
    {
        Data->Current = Data->First;
        Data->Used = 0;
    }

    public void Dispose()
    {
        if (Data == null) return;
        for (Block* block = Data->First; block != null;)
        {
            Block* next = block->Next;
            Data->AllocationContext.Free((byte*)block);
            block = next;
        }
        Data->AllocationContext.Free((byte*)Data);
        Data = null;
    }
}
