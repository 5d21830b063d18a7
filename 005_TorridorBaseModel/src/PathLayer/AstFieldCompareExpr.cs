/*
 * Represents a comparison of a named field against a literal, using a comparison operator and an
 * optional type guard. As a record, two instances are equal when all their properties, including
 * the inherited range, are equal.
 */
using System;

namespace Torridor.BaseModel.PathLayer;

public sealed record AstFieldCompareExpr : AstExpr
{
    public AstFieldCompareExpr(AstIdent? TypeGuard, AstIdent FieldName, Torridor.Data.Predicates.CompareOp Op, AstLiteral Value, Torridor.Data.Predicates.TextView Range) : base(Range)
    {
        this.TypeGuard = TypeGuard;
        this.FieldName = FieldName;
        this.Op = Op;
        this.Value = Value;
    }

    /// <summary>
    /// Null means the comparison carries no type guard; the constructor stores whatever it is given
    /// without checking.
    /// </summary>
    public AstIdent? TypeGuard { get; init; }

    public AstIdent FieldName { get; init; }

    public Torridor.Data.Predicates.CompareOp Op { get; init; }

    public AstLiteral Value { get; init; }

    /// <summary>
    /// Range comes last, after the four expression parts, matching the constructor's parameter
    /// order for positional patterns.
    /// </summary>
    public void Deconstruct(out AstIdent? TypeGuard, out AstIdent FieldName, out Torridor.Data.Predicates.CompareOp Op, out AstLiteral Value, out Torridor.Data.Predicates.TextView Range)
    {
        TypeGuard = this.TypeGuard;
        FieldName = this.FieldName;
        Op = this.Op;
        Value = this.Value;
        Range = this.Range;
    }
}
