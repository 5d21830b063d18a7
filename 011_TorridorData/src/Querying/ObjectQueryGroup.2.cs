using MessagePack;

namespace Torridor.Data.Querying;

/// <summary>
/// One group entry of a streamed query response.
/// </summary>
[MessagePackObject]
internal struct ObjectQueryGroup
{
    /// <summary>
    /// Keys are positional in MessagePack, so renumbering would break readers of the stream.
    /// </summary>
    [Key(0)]
    public ObjectQueryGroupKind Kind;

    /// <summary>
    /// How many groupings deep the group is.
    /// </summary>
    [Key(1)]
    public int Depth;

    /// <summary>
    /// The group's position among its siblings.
    /// </summary>
    [Key(2)]
    public int Index;

    /// <summary>
    /// The serialized key of the group.
    /// </summary>
    [Key(3)]
    public byte[] Key;

    /// <summary>
    /// The first object position this group covers.
    /// </summary>
    [Key(4)]
    public int Start;

    /// <summary>
    /// The group covers the objects from Start up to Start + Count - 1.
    /// </summary>
    [Key(5)]
    public int Count;
}
