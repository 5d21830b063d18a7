/*
 * A MessagePack struct pairing a field Guid with bucket array and two flags.
 */
namespace Torridor.Data.Querying;

[MessagePack.MessagePackObject]
public struct GroupLevel
{
    [MessagePack.Key(0)]
    public Guid FieldId;

    [MessagePack.Key(1)]
    public GroupBucket[] Buckets;

    [MessagePack.Key(2)]
    public bool HideOther;

    [MessagePack.Key(3)]
    public bool IncludeEmpty;
}
