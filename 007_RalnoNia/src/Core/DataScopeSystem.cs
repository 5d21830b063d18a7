using RalnoNia.Memory;

namespace RalnoNia.Internal;

/// <summary>
/// When a data scope that goes unused is freed: once it has been unused for SecondsUnused at the
/// end of a frame. With RetainContent the scope and its storage are kept for good.
/// </summary>
public struct ScopeCleanup
{
    public float SecondsUnused;
    public bool RetainContent;

    public static ScopeCleanup AfterSecondsUnused(float seconds) => new() { SecondsUnused = seconds };

    public static ScopeCleanup RetainContentOnCleanup(float secondsUnused, bool retainContent) =>
        new() { SecondsUnused = secondsUnused, RetainContent = retainContent };
}

/// <summary>
/// One slot of a data scope's storage: a block that stays at its address while the scope lives.
/// </summary>
public unsafe struct StorageSlot
{
    public byte* Ptr;
    public int Size;
    public int TypeKey;
}

/// <summary>
/// A node of the data-scope tree. Storage slots are handed out in call order within a pass, so the
/// same code path gets the same slots each pass.
/// </summary>
public unsafe struct DataScope
{
    public TagId Id;
    public DataScope* Parent;
    public ArenaList<Ptr<DataScope>> Children;
    public ArenaList<StorageSlot> Slots;
    public int SlotCursor;
    public int ChildHint;
    public ulong LastPass;
    public float LastUsedTime;
    public ScopeCleanup Cleanup;
    /// <summary>Entered by SetDataScope: a later SetDataScope replaces it rather than nesting.</summary>
    public bool EnteredBySet;
}

public unsafe struct DataScopeSystem
{
    public AllocationContext AllocationContext;
    public DataScope* Root;
    public DataScope* CurrentScope;
    public ScopeCleanup DefaultScopeCleanup;
    public ulong PassIndex;
    float now;

    internal void Init(AllocationContext allocationContext)
    {
        AllocationContext = allocationContext;
        Root = allocationContext.Alloc<DataScope>();
        Root->Cleanup.RetainContent = true;
        CurrentScope = Root;
    }

    internal void BeginPass(float time)
    {
        PassIndex++;
        now = time;
        CurrentScope = Root;
        Touch(Root);
    }

    void Touch(DataScope* scope)
    {
        // The first entry of a pass starts the slots over.
        if (scope->LastPass != PassIndex)
        {
            scope->LastPass = PassIndex;
            scope->SlotCursor = 0;
            scope->ChildHint = 0;
        }
        scope->LastUsedTime = now;
    }

    /// <summary>
    /// Finds or creates the child of parent with the id and makes it current. Children are
    /// usually entered in the same order each pass, so the search starts after the last one found.
    /// </summary>
    public DataScope* EnterScope(DataScope* parent, TagId id, ScopeCleanup cleanup, bool enteredBySet = true)
    {
        if (parent == null) parent = Root;
        Touch(parent);
        DataScope* found = null;
        long count = parent->Children.Count;
        for (long n = 0; n < count; n++)
        {
            long i = (parent->ChildHint + n) % count;
            DataScope* child = parent->Children[i];
            if (child->Id == id)
            {
                found = child;
                parent->ChildHint = (int)((i + 1) % count);
                break;
            }
        }
        if (found == null)
        {
            found = AllocationContext.Alloc<DataScope>();
            found->Id = id;
            found->Parent = parent;
            found->Cleanup = cleanup;
            parent->Children.Add(found);
        }
        found->EnteredBySet = enteredBySet;
        Touch(found);
        CurrentScope = found;
        return found;
    }

    public void JumpScope(DataScope* scope)
    {
        CurrentScope = scope;
    }

    /// <summary>
    /// The next storage slot of the current scope, sized for count items of T. A slot that held
    /// something else is replaced by a zeroed one; isNew tells which.
    /// </summary>
    public T* GetSlot<T>(int count, out bool isNew) where T : unmanaged
    {
        DataScope* scope = CurrentScope;
        Touch(scope);
        int size = count * sizeof(T);
        int typeKey = typeof(T).GetHashCode();
        int index = scope->SlotCursor++;
        if (index < scope->Slots.Count)
        {
            ref StorageSlot slot = ref scope->Slots[index];
            if (slot.Size == size && slot.TypeKey == typeKey)
            {
                isNew = false;
                return (T*)slot.Ptr;
            }
            AllocationContext.Free(slot.Ptr);
            slot = new StorageSlot { Ptr = AllocationContext.Alloc(size), Size = size, TypeKey = typeKey };
            isNew = true;
            return (T*)slot.Ptr;
        }
        var fresh = new StorageSlot { Ptr = AllocationContext.Alloc(size), Size = size, TypeKey = typeKey };
        scope->Slots.Add(fresh);
        isNew = true;
        return (T*)fresh.Ptr;
    }

    /// <summary>
    /// Frees the scopes left unused longer than their cleanup allows, with everything below them.
    /// </summary>
    internal void Cleanup(float time)
    {
        CleanupChildren(Root, time);
    }

    void CleanupChildren(DataScope* scope, float time)
    {
        for (long i = scope->Children.Count - 1; i >= 0; i--)
        {
            DataScope* child = scope->Children[i];
            if (child->LastPass != PassIndex && !child->Cleanup.RetainContent && time - child->LastUsedTime >= child->Cleanup.SecondsUnused)
            {
                Free(child);
                scope->Children[i] = scope->Children[scope->Children.Count - 1];
                scope->Children.Count--;
                scope->ChildHint = 0;
            }
            else
            {
                CleanupChildren(child, time);
            }
        }
    }

    void Free(DataScope* scope)
    {
        for (long i = 0; i < scope->Children.Count; i++)
            Free(scope->Children[i]);
        for (long i = 0; i < scope->Slots.Count; i++)
            AllocationContext.Free(scope->Slots[i].Ptr);
        scope->Children.Dispose();
        scope->Slots.Dispose();
        if (CurrentScope == scope) CurrentScope = Root;
        AllocationContext.Free((byte*)scope);
    }

    internal void Dispose()
    {
        if (Root != null) Free(Root);
        Root = CurrentScope = null;
    }
}
