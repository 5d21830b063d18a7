using System.Runtime.InteropServices;

namespace Torridor.Data;

/// <summary>
/// A stack of native memory: allocations are pushed at <see cref="Pos"/> and released wholesale by
/// moving it back (<see cref="PopTo"/>, <see cref="Scope"/>). Memory never moves, so spans handed
/// out stay valid until their position is popped. Positions run on across chunks: an allocation
/// that does not fit the rest of a chunk starts at the next one, and reads from a position take the
/// same path, so what was written at a position is read back from it.
/// </summary>
internal sealed unsafe class Arena : IDisposable
{
    private const int FirstChunkSize = 64 * 1024;

    private readonly List<Chunk> _chunks = [];

    private readonly record struct Chunk(nint Memory, int Start, int Length)
    {
        public int End => Start + Length;
    }

    /// <summary>The position the next allocation starts from.</summary>
    public int Pos { get; set; }

    public ArenaScope Scope() => new() { Arena = this, Pos = Pos };

    public void PopTo(int pos) => Pos = pos;

    public void Reset() => Pos = 0;

    /// <summary>Pushes a copy of <paramref name="value"/> and returns a reference to it.</summary>
    public ref T Allocate<T>(T value) where T : unmanaged
    {
        T* target = (T*)Push(sizeof(T), allocate: true);
        *target = value;
        return ref *target;
    }

    /// <summary>Pushes a copy of <paramref name="values"/> and returns the copy.</summary>
    public Span<T> AllocateSlice<T>(scoped ReadOnlySpan<T> values) where T : unmanaged
    {
        Span<T> copy = AllocateSlice<T>(values.Length);
        values.CopyTo(copy);
        return copy;
    }

    /// <summary>Pushes <paramref name="count"/> zeroed items.</summary>
    public Span<T> AllocateSlice<T>(int count) where T : unmanaged
    {
        Span<T> slice = new(Push(count * sizeof(T), allocate: true), count);
        slice.Clear();
        return slice;
    }

    /// <summary>Reads a value written at <see cref="Pos"/> and moves past it.</summary>
    public bool TryReadFromPos<T>(out T value) where T : unmanaged
    {
        byte* source = Push(sizeof(T), allocate: false);
        value = source == null ? default : *(T*)source;
        return source != null;
    }

    /// <summary>Reads <paramref name="length"/> bytes written at <see cref="Pos"/> and moves past them.</summary>
    public bool TryReadFromPos(int length, out ReadOnlySpan<byte> bytes)
    {
        byte* source = Push(length, allocate: false);
        bytes = source == null ? default : new ReadOnlySpan<byte>(source, length);
        return source != null;
    }

    /// <summary>The position of a pointer into this arena's memory.</summary>
    public int PosOf(void* pointer)
    {
        foreach (Chunk chunk in _chunks)
        {
            nint offset = (nint)pointer - chunk.Memory;
            if (offset >= 0 && offset <= chunk.Length)
                return chunk.Start + (int)offset;
        }

        throw new ArgumentException("The pointer is not in this arena.", nameof(pointer));
    }

    /// <summary>
    /// Moves <see cref="Pos"/> past <paramref name="size"/> bytes, 8-byte aligned, and returns their
    /// memory. Without <paramref name="allocate"/>, memory that was never made reads as null.
    /// </summary>
    private byte* Push(int size, bool allocate)
    {
        int pos = (Pos + 7) & ~7;
        int index = 0;
        while (true)
        {
            if (index == _chunks.Count)
            {
                if (!allocate)
                    return null;
                int start = _chunks.Count == 0 ? 0 : _chunks[^1].End;
                int length = Math.Max(_chunks.Count == 0 ? FirstChunkSize : _chunks[^1].Length * 2, size);
                _chunks.Add(new Chunk((nint)NativeMemory.Alloc((nuint)length), start, length));
            }

            Chunk chunk = _chunks[index++];
            if (pos >= chunk.End)
                continue;
            // What does not fit the rest of a chunk starts at the next one.
            pos = Math.Max(pos, chunk.Start);
            if (pos + size > chunk.End)
                continue;
            Pos = pos + size;
            return (byte*)chunk.Memory + (pos - chunk.Start);
        }
    }

    public void Dispose()
    {
        foreach (Chunk chunk in _chunks)
            NativeMemory.Free((void*)chunk.Memory);
        _chunks.Clear();
        Pos = 0;
    }
}

/// <summary>A pointer and a length: memory owned by someone else, such as LMDB's map.</summary>
internal readonly unsafe struct Slice<T>(T* pointer, int length) where T : unmanaged
{
    public readonly T* Pointer = pointer;
    public readonly int Length = length;

    public ReadOnlySpan<T> Span => new(Pointer, Length);

    public static implicit operator ReadOnlySpan<T>(Slice<T> slice) => slice.Span;
}
