/*
 * Wraps a pointer to SVG mesh data that carries a version counter and a hash. Factory methods read
 * SVG text from a string or a file and build the mesh through PgSvg. Disposal frees the data
 * through the allocator stored inside it.
 */
using System.Runtime.Versioning;
using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia;

public unsafe partial struct PgSvgMesh : IDisposable
{
    public uint GetVersion() => DataPtr->Version;

    public void MarkChanged()
    {
        DataPtr->Version++;
        DataPtr->ContentHash = ComputeContentHash(DataPtr);
    }

    public static ulong ComputeContentHash(PgSvgMeshData* data)
    {
        // Mixes the data's address with its Version. A zero result is turned into 1, so the method
        // never returns zero.
        ulong h = (ulong)data ^ 14695981039346656037;
        h ^= data->Version;
        h *= 1099511628211;
        h ^= h >> 29;
        return h == 0 ? 1 : h;
    }

    public static PgSvgMesh FromString(AllocationContext allocator, string svg)
        => FromString(allocator, svg, new PgSvgOptions());

    public static PgSvgMesh FromString(AllocationContext allocator, string svg, PgSvgOptions options)
        => PgSvg.BuildMesh(allocator, svg, options);

    public static PgSvgMesh FromFile(AllocationContext allocator, string path)
        => FromString(allocator, File.ReadAllText(path));

    public static PgSvgMesh FromFile(AllocationContext allocator, string path, PgSvgOptions options)
        => FromString(allocator, File.ReadAllText(path), options);

    public void Dispose()
    {
        if (DataPtr != null)
        {
            // The allocator is read out before the block that holds it is freed.
            var allocator = DataPtr->AllocationContext;
            allocator.Free((byte*)DataPtr);
        }
        // Resetting this copy nulls DataPtr, so disposing it again does nothing.
        this = default;
    }
}
