/*
 * MessagePack criterion on an association field: a nested subquery, or a null or not-null test
 * chosen by Type.
 */
using MessagePack;

namespace Torridor.Data.DatabaseLayer;

[MessagePackObject]
internal sealed class AssocCriterion : ISearchCriterion
{
    public enum AssocCriterionType
    {
        Subquery,
        Null,
        NotNull,
    }
    [Key(0)]
    public Guid FieldId { get; set; }

    /// <summary>
    /// Set for the Subquery type and may stay null for the other two.
    /// </summary>
    [Key(1)]
    public ISearchCriterion? SearchCriterion;

    [Key(2)]
    public AssocCriterionType Type;
}
