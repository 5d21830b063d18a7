/*
 * MessagePack criterion naming a single type by its id.
 */
using MessagePack;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
internal sealed class TypeCriterion : ISearchCriterion
{
    [Key(0)]
    public Guid TypId;
}
