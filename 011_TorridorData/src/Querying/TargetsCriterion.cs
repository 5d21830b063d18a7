/*
 * MessagePack criterion on a field and a set of target ids, matched as Any or All.
 */
using MessagePack;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
internal sealed class TargetsCriterion : ISearchCriterion
{
    public enum MatchType { Any, All }
    [Key(0)]
    public Guid FieldId;

    [Key(1)]
    public Guid[] Targets = [];

    [Key(2)]
    public MatchType Match;
}
