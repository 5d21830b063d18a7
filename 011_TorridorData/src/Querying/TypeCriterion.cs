using MessagePack;

namespace Torridor.Data.Querying;

/// <summary>
/// Matches objects of one type.
/// </summary>
[MessagePackObject]
internal sealed class TypeCriterion : ISearchCriterion
{
    [Key(0)]
    public Guid TypId;
}
