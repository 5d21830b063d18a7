/*
 * Entering a render target saves the frame's current target id and the GUI state, then switches
 * target. The returned scope restores the state first and then the previous target.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia;

public partial struct PgRenderTarget
{
    public unsafe RenderTargetScope Enter()
    {
        FrameResourceTable* frameResourceTable = Gui.CurrentUiMesh.UiMeshDataPtr->FrameResourceTablePtr;

        // The previous id must be read here, before SetRenderTargetId below overwrites it.
        var scope = new RenderTargetScope { Gui = Gui, PreviousId = frameResourceTable->Internal.CurrentRenderTargetId, StateIndex = Gui.State.GetState() };
        
        frameResourceTable->SetRenderTargetId(Id);
        
        return scope;
    }
}

public unsafe partial struct RenderTargetScope : IDisposable
{
    public void Dispose()
    {
        Gui.State.SetState(StateIndex);
        Gui.CurrentUiMesh.UiMeshDataPtr->FrameResourceTablePtr->SetRenderTargetId(PreviousId);
    }
}
