/*
 * Represents a test that the current item is of the named type; it holds only that name and the
 * range.
 */
using System;

namespace Torridor.BaseModel.PathLayer;

public sealed record AstTypeTestExpr : AstExpr
{
    public AstTypeTestExpr(AstIdent TypeName, Torridor.Data.Predicates.TextView Range) : base(Range) => this.TypeName = TypeName;

    public AstIdent TypeName { get; init; }

    public void Deconstruct(out AstIdent TypeName, out Torridor.Data.Predicates.TextView Range)
    {
        TypeName = this.TypeName;
        Range = this.Range;
    }
}
