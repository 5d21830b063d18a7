using System;
using System.Collections.Generic;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Data.Querying;

/// <summary>
///     One test that an object either satisfies or does not.  The value wraps the
///     representation the criteria are serialized as, so that a query chain can show no
///     part of it.
/// </summary>
public sealed class Criterion
{
    /// <summary>
    /// The serialized criterion, which a query takes in through Where.
    /// </summary>
    internal ISearchCriterion Value { get; }

    /// <summary>
    /// Only the factories below make a criterion, so every value is a criterion they built.
    /// </summary>
    private Criterion(ISearchCriterion value) => this.Value = value;

    /// <summary>
    ///     The objects whose field passes the filter.
    /// </summary>
    public static Criterion Field(Guid fldId, ISearchFilter filter) =>
        new(new FieldCriterion { FieldId = fldId, Filter = filter });

    /// <summary>
    ///     The objects that contain the text.
    /// </summary>
    public static Criterion Text(string text) =>
        new(new FullTextCriterion { Value = text });

    /// <summary>
    ///     The objects whose reference leads to an object that satisfies the criterion.
    /// </summary>
    public static Criterion Linked(Guid fldId, Criterion target) =>
        new(new AssocCriterion
            { FieldId = fldId, SearchCriterion = target.Value, Type = AssocCriterion.AssocCriterionType.Subquery });

    /// <summary>
    ///     The objects with some link in the reference.
    /// </summary>
    public static Criterion HasLink(Guid fldId) =>
        new(new AssocCriterion { FieldId = fldId, Type = AssocCriterion.AssocCriterionType.NotNull });

    /// <summary>
    ///     The objects with no link in the reference.
    /// </summary>
    public static Criterion HasNoLink(Guid fldId) =>
        new(new AssocCriterion { FieldId = fldId, Type = AssocCriterion.AssocCriterionType.Null });

    /// <summary>
    ///     Inverts the criterion.
    /// </summary>
    public static Criterion Not(Criterion criterion) =>
        new(new NotCriterion { Criterion = criterion.Value });

    /// <summary>
    ///     Whether the object is the one the session is acting as.
    /// </summary>
    public static Criterion IsCurrentUser() =>
        new(new CurrentUserCriterion());

    /// <summary>
    ///     Whether the object's type is the given type.
    /// </summary>
    public static Criterion OfType(Guid typId) =>
        new(new TypeCriterion { TypId = typId });

    /// <summary>
    ///     Whether some object reached by following the reference repeatedly satisfies the
    ///     criterion.
    /// </summary>
    public static Criterion Repeated(Guid fldId, Criterion target) =>
        new(new RepeatCriterion { FieldId = fldId, SearchCriterion = target.Value });

    /// <summary>
    ///     Whether every one of the criteria holds.
    /// </summary>
    public static Criterion And(params ReadOnlySpan<Criterion> criteria) =>
        Multi(MultiCriterion.MultiType.AND, criteria);

    /// <summary>
    ///     Whether any one of the criteria holds.
    /// </summary>
    public static Criterion Or(params ReadOnlySpan<Criterion> criteria) =>
        Multi(MultiCriterion.MultiType.OR, criteria);

    /// <summary>
    /// The wrapped values are copied into a fresh list, so the caller's span is not kept. With no
    /// criteria, 'and' holds for every object and 'or' for none, as the compiler reads an empty
    /// list.
    /// </summary>
    private static Criterion Multi(MultiCriterion.MultiType type, ReadOnlySpan<Criterion> criteria)
    {
        var list = new List<ISearchCriterion>(criteria.Length);
        foreach (var criterion in criteria) list.Add(criterion.Value);
        return new Criterion(new MultiCriterion { Type = type, Criterions = list });
    }
}
