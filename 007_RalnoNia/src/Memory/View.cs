namespace RalnoNia;

/// <summary>
/// A pointer and a count: a window on unmanaged memory that this struct does not own.
/// </summary>
public readonly unsafe struct View<T> where T : unmanaged
{
    public readonly T* Ptr;
    public readonly int Count;

    public View(T* ptr, int count)
    {
        Ptr = ptr;
        Count = count;
    }

    public int Length => Count;

    public ref T this[int index]
    {
        get
        {
            if ((uint)index >= (uint)Count)
                throw new IndexOutOfRangeException($"Index {index} out of a view of {Count}.");
            return ref Ptr[index];
        }
    }

    public Span<T> AsSpan() => new Span<T>(Ptr, Count);

    public View<T> Slice(int start, int count) => new View<T>(Ptr + start, count);

    /// <summary>
    /// The same bytes seen as another type; the count is the number of whole U that fit.
    /// </summary>
    public View<U> Reinterpret<U>() where U : unmanaged => new View<U>((U*)Ptr, Count * sizeof(T) / sizeof(U));

    public static implicit operator Span<T>(View<T> view) => view.AsSpan();
    public static implicit operator ReadOnlySpan<T>(View<T> view) => view.AsSpan();

    public override string ToString() => typeof(T) == typeof(char) ? new string((char*)Ptr, 0, Count) : $"View<{typeof(T).Name}>[{Count}]";
}

/// <summary>
/// A typed pointer that can be stored where a T* cannot, such as a generic list.
/// </summary>
public readonly unsafe struct Ptr<T> : IEquatable<Ptr<T>> where T : unmanaged
{
    public readonly T* Value;

    public Ptr(T* value)
    {
        Value = value;
    }

    public bool IsNull => Value == null;
    public ref T Ref => ref *Value;

    public static implicit operator T*(Ptr<T> ptr) => ptr.Value;
    public static implicit operator Ptr<T>(T* ptr) => new Ptr<T>(ptr);
    public bool Equals(Ptr<T> other) => Value == other.Value;
    public override bool Equals(object obj) => obj is Ptr<T> other && Equals(other);
    public override int GetHashCode() => ((nint)Value).GetHashCode();
    public static bool operator ==(Ptr<T> a, Ptr<T> b) => a.Value == b.Value;
    public static bool operator !=(Ptr<T> a, Ptr<T> b) => a.Value != b.Value;
}
