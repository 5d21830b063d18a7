/*
 * Represents a binary logical expression that joins two subexpressions with a logical operator.
 * Nesting these nodes forms a tree of conditions whose leaves are the comparison, call and type
 * test nodes.
 */
using System;

namespace Torridor.BaseModel.PathLayer;

public sealed record AstLogicalExpr : AstExpr
{
    public AstLogicalExpr(AstLogicalOp Op, AstExpr Left, AstExpr Right, Torridor.Data.Predicates.TextView Range) : base(Range)
    {
        this.Op = Op;
        this.Left = Left;
        this.Right = Right;
    }

    public AstLogicalOp Op { get; init; }

    /// <summary>
    /// The constructor stores both operands as given and does not check them for null.
    /// </summary>
    public AstExpr Left { get; init; }

    public AstExpr Right { get; init; }

    public void Deconstruct(out AstLogicalOp Op, out AstExpr Left, out AstExpr Right, out Torridor.Data.Predicates.TextView Range)
    {
        Op = this.Op;
        Left = this.Left;
        Right = this.Right;
        Range = this.Range;
    }
}
