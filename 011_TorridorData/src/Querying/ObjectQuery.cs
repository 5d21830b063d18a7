/*
 * A MessagePack query holding required sources, an optional filter, sorts, groups and tree Guid.
 */
using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.Querying;

[MessagePack.MessagePackObject]
public class ObjectQuery
{
    [MessagePack.Key(0)]
    public required QuerySource[] Sources;

    [MessagePack.Key(1)]
    public ISearchCriterion? Filter;

    /// <summary>
    /// Sorts and Groups start as empty arrays, not null, when an initializer omits them.
    /// </summary>
    [MessagePack.Key(2)]
    public QuerySort[] Sorts = [];

    [MessagePack.Key(3)]
    public GroupLevel[] Groups = [];

    [MessagePack.Key(4)]
    public Guid? TreeId;
}
