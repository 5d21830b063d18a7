using System.Numerics;
using RalnoNia.Memory;

namespace RalnoNia;

/// <summary>
/// The draw list of a pass and the state that draw commands are recorded under: the clip area,
/// blend colour and transform that GuiState keeps it in step with.
/// </summary>
public unsafe struct PgUiMeshData
{
    public AllocationContext AllocationContext;
    public GuiClipArea ClipArea;
    public PgColor BlendColor;
    public Matrix4x4 Transform;
    public ArenaList<DrawCommand> Commands;
    public ArenaList<DrawEffect> Effects;
}

public unsafe partial struct PgUiMesh
{
    public PgUiMeshData* UiMeshDataPtr;

    public static PgUiMesh Create(AllocationContext allocationContext)
    {
        var data = allocationContext.Alloc<PgUiMeshData>();
        data->AllocationContext = allocationContext;
        data->Transform = Matrix4x4.Identity;
        data->BlendColor = PgColor.White;
        return new PgUiMesh { UiMeshDataPtr = data };
    }

    public ref ArenaList<DrawCommand> Commands => ref UiMeshDataPtr->Commands;

    internal void BeginPass()
    {
        UiMeshDataPtr->Commands.Clear();
        UiMeshDataPtr->Effects.Clear();
    }

    /// <summary>
    /// Records a command under the mesh's current clip, blend colour and transform.
    /// </summary>
    public int Add(DrawCommand command, int zIndex)
    {
        ref var data = ref *UiMeshDataPtr;
        command.Transform = data.Transform;
        command.ClipRect = data.ClipArea.ClipRect;
        command.ClipShape = data.ClipArea.ClipShape;
        command.BlendColor = data.BlendColor;
        command.ZIndex = zIndex;
        command.FirstEffect = command.LastEffect = -1;
        data.Commands.Add(command);
        return (int)data.Commands.Count - 1;
    }

    public void SetClipArea(in GuiClipArea clipArea) => UiMeshDataPtr->ClipArea = clipArea;

    public void SetBlendColor(in PgColor color) => UiMeshDataPtr->BlendColor = color;

    public void SetTransform(in Matrix4x4 transform) => UiMeshDataPtr->Transform = transform;

    internal void Dispose()
    {
        if (UiMeshDataPtr == null) return;
        UiMeshDataPtr->Commands.Dispose();
        UiMeshDataPtr->Effects.Dispose();
        UiMeshDataPtr->AllocationContext.Free((byte*)UiMeshDataPtr);
        UiMeshDataPtr = null;
    }
}
