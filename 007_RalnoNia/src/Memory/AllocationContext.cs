using System.Runtime.InteropServices;

namespace RalnoNia.Memory;

/// <summary>
/// Where unmanaged memory comes from. The global context hands out native heap blocks; every list
/// and buffer remembers the context it was created in and frees through it.
/// </summary>
public unsafe struct AllocationContext
{
    public static AllocationContext GlobalContext = new AllocationContext { Id = 1 };

    public int Id;

    public byte* Alloc(long size)
    {
        // Zeroed, so a fresh struct reads as default.
        return (byte*)NativeMemory.AllocZeroed((nuint)System.Math.Max(1L, size));
    }

    public T* Alloc<T>() where T : unmanaged => (T*)Alloc(sizeof(T));

    public byte* Realloc(byte* ptr, long oldSize, long newSize)
    {
        byte* result = (byte*)NativeMemory.Realloc(ptr, (nuint)System.Math.Max(1L, newSize));
        // The grown tail is zeroed like a fresh allocation.
        if (newSize > oldSize)
            NativeMemory.Clear(result + oldSize, (nuint)(newSize - oldSize));
        return result;
    }

    public void Free(byte* ptr)
    {
        if (ptr != null)
            NativeMemory.Free(ptr);
    }
}
