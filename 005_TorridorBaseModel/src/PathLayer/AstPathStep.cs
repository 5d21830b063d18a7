/*
 * Base for the steps of a path: each step carries a filter and a source range.
 */
using System;

namespace Torridor.BaseModel.PathLayer;

public abstract record AstPathStep : AstNode
{
    protected AstPathStep(Torridor.Data.Predicates.TextView Range, AstFilter Filter) : base(Range) => this.Filter = Filter;

    public AstFilter Filter { get; init; }

    /// <summary>
    /// Unlike the expression records, Range comes first here.
    /// </summary>
    public void Deconstruct(out Torridor.Data.Predicates.TextView Range, out AstFilter Filter)
    {
        Range = this.Range;
        Filter = this.Filter;
    }
}
