/*
 * Represents a comparison of a named link field against a literal through a comparison operator.
 * It has the same shape as the field comparison, minus the optional type guard, so the two stay
 * distinct node types.
 */
using System;

namespace Torridor.BaseModel.PathLayer;

public sealed record AstLinkCompareExpr : AstExpr
{
    public AstLinkCompareExpr(AstIdent FieldName, Torridor.Data.Predicates.CompareOp Op, AstLiteral Value, Torridor.Data.Predicates.TextView Range) : base(Range)
    {
        this.FieldName = FieldName;
        this.Op = Op;
        this.Value = Value;
    }

    public AstIdent FieldName { get; init; }

    public Torridor.Data.Predicates.CompareOp Op { get; init; }

    public AstLiteral Value { get; init; }

    /// <summary>
    /// The outputs follow the constructor's order, so a positional pattern reads field, operator,
    /// value, then range.
    /// </summary>
    public void Deconstruct(out AstIdent FieldName, out Torridor.Data.Predicates.CompareOp Op, out AstLiteral Value, out Torridor.Data.Predicates.TextView Range)
    {
        FieldName = this.FieldName;
        Op = this.Op;
        Value = this.Value;
        Range = this.Range;
    }
}
