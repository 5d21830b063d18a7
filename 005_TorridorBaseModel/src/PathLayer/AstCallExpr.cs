/*
 * Represents a call in the path filter language: a named predicate applied to one argument
 * expression, with the source text range handed to the base node.
 */
using System;

namespace Torridor.BaseModel.PathLayer;

public sealed record AstCallExpr : AstExpr
{
    public AstCallExpr(AstIdent PredicateName, AstExpr Argument, Torridor.Data.Predicates.TextView Range) : base(Range)
    {
        this.PredicateName = PredicateName;
        this.Argument = Argument;
    }

    public AstIdent PredicateName { get; init; }

    public AstExpr Argument { get; init; }

    /// <summary>
    /// The outputs follow the constructor's order, so a positional pattern reads name, argument,
    /// then range.
    /// </summary>
    public void Deconstruct(out AstIdent PredicateName, out AstExpr Argument, out Torridor.Data.Predicates.TextView Range)
    {
        PredicateName = this.PredicateName;
        Argument = this.Argument;
        Range = this.Range;
    }
}
