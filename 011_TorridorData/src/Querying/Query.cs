using System;
using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.Querying;

/// <summary>
///     A query over the objects: where they came from, what they must satisfy, and how they
///     are ordered.  Every combinator returns the query itself, so a query reads as the
///     chain it is.
/// </summary>
public sealed class Query
{
    /// <summary>
    /// The serialized form the query is built into; only the combinators below change it.
    /// </summary>
    internal ObjectQuery Value { get; }

    /// <summary>
    /// Every query starts from exactly one source, and none of the combinators adds another.
    /// </summary>
    private Query(QuerySource source) =>
        this.Value = new ObjectQuery { Sources = [source] };

    /// <summary>
    ///     The objects of the given type.
    /// </summary>
    public static Query OfType(Guid typId) =>
        new(new TypeSource { TypId = typId });

    /// <summary>
    ///     The objects that are linked, in the given association field, from the owner.
    /// </summary>
    public static Query InAssoc(Guid ownerId, Guid fldId) =>
        new(new AssocSource { OwnerId = ownerId, FieldId = fldId });

    /// <summary>
    ///     The objects with the given identifiers.
    /// </summary>
    public static Query OfIds(ReadOnlySpan<Guid> ids) =>
        new(new IdsSource { Ids = ids.ToArray() });

    /// <summary>
    ///     Keeps the objects that satisfy the criterion, in addition to everything already
    ///     required.
    /// </summary>
    public Query Where(Criterion criterion)
    {
        // A second filter wraps the first in an 'and' rather than replacing it, so repeated calls
        // keep narrowing the result.
        Value.Filter = Value.Filter is null
            ? criterion.Value
            : new MultiCriterion { Type = MultiCriterion.MultiType.AND, Criterions = [Value.Filter, criterion.Value] };
        return this;
    }

    /// <summary>
    ///     Orders the result by the value of a field, after the orders already given.
    /// </summary>
    public Query OrderBy(Guid fldId, bool descending = false)
    {
        // A new array is built each time, so the sorts keep the order they were given in and the
        // first one given ranks highest.
        Value.Sorts = [.. Value.Sorts, new QuerySort { FieldId = fldId, Descending = descending }];
        return this;
    }
}
