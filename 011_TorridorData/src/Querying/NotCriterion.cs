/*
 * MessagePack criterion wrapping one nested criterion that may be null.
 */
using MessagePack;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
internal sealed class NotCriterion : ISearchCriterion
{
    [Key(0)]
    public ISearchCriterion? Criterion;
}
