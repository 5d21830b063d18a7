namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

/// <summary>
/// '$' as a call argument: the object at the point of the call, the one a filter is hung off.
/// </summary>
public sealed record AstDollarExpr(TextView Range) : AstExpr(Range);
