namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

/// <summary>
/// 'this' as a call argument: the predicate's input object.
/// </summary>
public sealed record AstThisExpr(TextView Range) : AstExpr(Range);
