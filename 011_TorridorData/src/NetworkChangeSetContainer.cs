using System.Diagnostics.CodeAnalysis;

using MessagePack;

namespace Torridor.Data;

[MessagePackObject]
internal struct NetworkChangeSetContainer
{
    [Key(0)]
#pragma warning disable CA1819 // MessagePack serialization requires arrays
    public byte[] Data;
#pragma warning restore CA1819

    /// <summary>
    /// Data is a zero-length array, not null, and every copy of Empty shares that one array.
    /// </summary>
    public static readonly NetworkChangeSetContainer Empty = new()
    {
        Data = []
    };

    /// <summary>
    /// A change set's entries in key order, framed as <see cref="ChangeSetFormat"/> reads them:
    /// each key (with its flag byte) and value after its 7-bit encoded length.
    /// </summary>
    internal static NetworkChangeSetContainer FromChangeSet(DatabaseLayer.BPlusTree changeSet)
    {
        using MemoryStream stream = new();
        using BinaryWriter writer = new(stream);
        foreach (DatabaseLayer.ChangeEntry entry in new DatabaseLayer.ChangeSetEntries(changeSet))
        {
            writer.Write7BitEncodedInt(entry.KeyWithFlag.Length);
            writer.Write(entry.KeyWithFlag);
            writer.Write7BitEncodedInt(entry.Value.Length);
            writer.Write(entry.Value);
        }

        writer.Flush();
        return new() { Data = stream.ToArray() };
    }
}
