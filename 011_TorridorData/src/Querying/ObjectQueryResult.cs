using MessagePack;

namespace Torridor.Data.Querying;

[MessagePackObject]
internal sealed class ObjectQueryResult
{
    [Key(0)]
    public string? Error;

    /// <summary>
    /// TotalCount covers the whole result, while Ids holds only the window; for example, Start 20
    /// with 10 ids covers positions 20 to 29.
    /// </summary>
    [Key(1)]
    public int TotalCount;

    // The offset of Ids below within the full result.
    [Key(2)]
    public int Start;

    // The matching ids for the requested window.
    [Key(3)]
    public Guid[] Ids = [];

    [Key(4)]
    public ObjectQueryGroup[] Groups = [];
}
