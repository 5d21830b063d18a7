using Torridor.Data.DatabaseLayer;

namespace Torridor.Data;

/// <summary>
///     Orders guids the way B+ tree keys are ordered; see <see cref="BPlusTree.CompareLexicographic"/>.
/// </summary>
internal sealed class GuidComparer : IComparer<Guid>
{
    public int Compare(Guid x, Guid y)
    {
        // Delegating keeps in-memory sorting consistent with the order of the tree's keys.
        return BPlusTree.CompareLexicographic(x.AsSpan(), y.AsSpan());
    }
}
