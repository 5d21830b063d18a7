/*
 * MessagePack criterion naming a single object by its Guid.
 */
using MessagePack;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
internal sealed class IdCriterion : ISearchCriterion
{
    [Key(0)]
    public Guid Guid;
}
