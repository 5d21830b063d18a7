/*
 * MessagePack criterion grouping child criteria under one AND or OR type; the list starts empty.
 */
using MessagePack;
using System.Collections.Generic;
using static Torridor.Data.DatabaseLayer.MultiCriterion;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
internal sealed class MultiCriterion : ISearchCriterion
{
    public enum MultiType
    {
        AND,
        OR,
    }
    [Key(0)]
    public List<ISearchCriterion> Criterions = [];

    [Key(1)]
    public MultiType Type;
}
