/*
 * Wraps a pointer to a chain of SelectorData nodes, linked through PrevTest, that a style sheet
 * matches against an element. Nodes come from a shared slot allocator through Allocate, are built
 * by parsing text, and are released through Dispose. Copy and CopyWithoutModifiers return a second
 * selector with its own pointer, and that selector needs its own Dispose.
 */
using RalnoNia.Internal;
using RalnoNia.Memory;
using StyleSheet;
using static RalnoNia.Debugging.PgDebug;
using static RalnoNia.Internal.ContextStack;
using static RalnoNia.Internal.CoreStash;
using static RalnoNia.Internal.RequirementFlags;

namespace RalnoNia;

/// <summary>
/// A data structure representing a list of queries for an element to check it's attributes against and determine
/// if a rule in a style sheet should be applied to it.
/// </summary>
public unsafe struct Selector : IDisposable {
    public SelectorData* DataPtr;

    public override string ToString() {
        return "TODO: Selector ToString()";
    }

    /// <summary>
    /// Clearing DataPtr after freeing makes a second Dispose call do nothing.
    /// </summary>
    public void Dispose() {
        if (DataPtr != null) {
            SelectorData.FreeSelectorData(DataPtr);
            DataPtr = null;
        }
    }

    /// <summary>
    /// A selector with a null pointer copies to another empty selector.
    /// </summary>
    public Selector Copy() {
        Selector copy = new();
        if (DataPtr != null)
            copy.DataPtr = SelectorData.CopySelectorData(DataPtr);
        return copy;
    }
    public Selector CopyWithoutModifiers() {
        Selector copy = new();
        if (DataPtr != null)
            copy.DataPtr = SelectorData.CopySelectorDataWithoutModifiers(DataPtr);
        return copy;
    }
    
    /// <summary>
    /// Follows PrevTest until it is null and returns that final node. DataPtr must be non-null,
    /// because the loop reads through it before any check.
    /// </summary>
    public SelectorData* GetLastTest() {
        SelectorData* ptr = DataPtr;
        while (true) {
            SelectorData* prev = ptr->PrevTest;
            if (prev == null)
                break;
            ptr = prev;
        }
        return ptr;
    }
    
    public static Selector ParseFromStringAndAllocate(ReadOnlySpan<char> selectorStr) {
        Reader reader = new Reader {
            Text = selectorStr,
            Internal = {
                Pos = new() {
                    Index = 0,
                    IndexOfLastLineStart = 0,
                    Line = 1
                }
            },
            IssueContext = Debugging.IssueContext.GetGlobal()
        };
        if (Parser.ParseSelector(ref reader, out Selector selector) == false) 
            Panic($"Could not parse the string '{selectorStr}' to a selector.");
        return selector;
    }
    
    private static ArenaSlotAllocator<SelectorData> Allocator =
        ArenaSlotAllocator<SelectorData>.Create(AllocationContext.GlobalContext);
    public static SelectorData* Allocate(int id) => Allocate(id, RequirementFlags.None);
    /// <summary>
    /// The slot comes back zeroed, so every field not set here starts at zero, and the handle for
    /// that slot is kept in the node.
    /// </summary>
    public static SelectorData* Allocate(int id, RequirementFlags type) {
        SlotHandle handle;
        var ptr = Allocator.AssignSlotZeroed(out handle);
        ptr->TagId = id;
        ptr->Type = type;
        ptr->Handle = handle;
        return ptr;
    }

    /// <summary>
    /// Returns true as soon as any node in the chain has nonzero flags; an empty selector has none.
    /// </summary>
    public bool HasModifiers() {
        SelectorData* current = DataPtr;
        while(current != null) {
            if (current->Type != 0) return true;
            current = current->PrevTest;
        }
        return false;
    }
}
