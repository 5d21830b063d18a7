/*
 * Represents the negation of a single operand expression, keeping the source range of the whole
 * negation.
 */
using System;

namespace Torridor.BaseModel.PathLayer;

public sealed record AstNotExpr : AstExpr
{
    public AstNotExpr(AstExpr Operand, Torridor.Data.Predicates.TextView Range) : base(Range) => this.Operand = Operand;

    public AstExpr Operand { get; init; }

    public void Deconstruct(out AstExpr Operand, out Torridor.Data.Predicates.TextView Range)
    {
        Operand = this.Operand;
        Range = this.Range;
    }
}
