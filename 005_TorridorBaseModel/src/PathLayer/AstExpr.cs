namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

/// <summary>
/// Base for the conditions: what a predicate body, a filter and a call argument hold.
/// </summary>
public abstract record AstExpr(TextView Range) : AstNode(Range);
