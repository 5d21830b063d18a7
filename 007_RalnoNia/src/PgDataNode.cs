/*
 * Scope handles that restore position on disposal: the data scope jumps back to its previous
 * scope, and the combined scope restores data first, then state.
 */
using System.Numerics;
using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia;

public unsafe partial struct DataScopeScope : IDisposable
{
    public void Dispose()
    {
        Gui.InternalData.DataScopeSystem.JumpScope(PrevScope);
        // Flags the scope node pointer as changed so state snapshots pick up the jump.
        Gui.State.DirtySnapshotFlags |= GuiState.StateProp.ScopeNodePointer;
    }

    public void Exit() => Dispose();
}

public partial struct DataAndStateScope : IDisposable
{
    public void Dispose()
    {
        DataScope.Dispose();
        StateScope.Dispose();
    }
}
