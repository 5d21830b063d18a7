/*
 * MessagePack criterion pairing a field id with one required nested criterion.
 */
using MessagePack;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
internal sealed class RepeatCriterion : ISearchCriterion
{
    [Key(0)]
    public Guid FieldId;

    [Key(1)]
    public ISearchCriterion SearchCriterion = null!;
}
