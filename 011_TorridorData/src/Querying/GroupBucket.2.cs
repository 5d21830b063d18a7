using MessagePack;

namespace Torridor.Data.Querying;

/// <summary>
/// One group's label and the serialized values it covers.
/// </summary>
[MessagePackObject]
internal struct GroupBucket
{
    /// <summary>
    /// The text shown for the group.
    /// </summary>
    [Key(0)]
    public string Label;

    /// <summary>
    /// Each value is one serialized field value the bucket covers.
    /// </summary>
    [Key(1)]
    public byte[][] Values;
}
