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

    internal void BeginPass() => UiMeshDataPtr->Commands.Clear();

    public void SetClipArea(in GuiClipArea clipArea) => UiMeshDataPtr->ClipArea = clipArea;

    public void SetBlendColor(in PgColor color) => UiMeshDataPtr->BlendColor = color;

    public void SetTransform(in Matrix4x4 transform) => UiMeshDataPtr->Transform = transform;

    internal void Dispose()
    {
        if (UiMeshDataPtr == null) return;
        UiMeshDataPtr->Commands.Dispose();
        UiMeshDataPtr->AllocationContext.Free((byte*)UiMeshDataPtr);
        UiMeshDataPtr = null;
    }
}
