using MessagePack;

namespace Torridor.Data.Querying;

/// <summary>
/// One level of a sort.
/// </summary>
[MessagePackObject]
internal struct QuerySort
{
    /// <summary>
    /// The order of the list entries sets the sort priority.
    /// </summary>
    [Key(0)]
    public Guid FieldId;

    /// <summary>
    /// False means ascending.
    /// </summary>
    [Key(1)]
    public bool Descending;
}
