using MessagePack;

namespace Torridor.Data.Querying;

/// <summary>
/// Negates the wrapped criterion.
/// </summary>
[MessagePackObject]
internal sealed class NotCriterion : ISearchCriterion
{
    [Key(0)]
    public ISearchCriterion? Criterion;
}
