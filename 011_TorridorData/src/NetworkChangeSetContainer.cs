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
}
