using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia;

/// <summary>
/// Values kept across passes and frames in the current data scope, one slot per call in call
/// order. Scratch is memory for the current pass only.
/// </summary>
public unsafe partial struct GuiStorage
{
    public ScratchArena Scratch;
    internal Gui gui;

    ref DataScopeSystem Scopes => ref gui.InternalData.DataScopeSystem;

    T* Get<T>(in T initial) where T : unmanaged
    {
        T* ptr = Scopes.GetSlot<T>(1, out bool isNew);
        if (isNew) *ptr = initial;
        return ptr;
    }

    public ref float GetFloat(float initial) => ref *Get(initial);
    public ref float GetFloat(ref float initial) => ref *Get(initial);
    public ref int GetInt(int initial) => ref *Get(initial);
    public ref int GetInt(ref int initial) => ref *Get(initial);
    public ref bool GetBool(bool initial) => ref *Get(initial);
    public ref bool GetBool(ref bool initial) => ref *Get(initial);
    public ref T GetStruct<T>() where T : unmanaged => ref *Get(default(T));
    public ref T GetStruct<T>(T initial) where T : unmanaged => ref *Get(initial);

    /// <summary>
    /// A zeroed array on first use; the same memory on later calls while the count stays.
    /// </summary>
    public View<T> GetArray<T>(int count) where T : unmanaged => new View<T>(Scopes.GetSlot<T>(count, out _), count);

    public T* GetArrayPtr<T>(int count) where T : unmanaged => Scopes.GetSlot<T>(count, out _);
}
