namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

/// <summary>
/// Stands where the parser found no condition; a diagnostic of the predicate says why.
/// </summary>
public sealed record AstErrorExpr(TextView Range) : AstExpr(Range);
