namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

/// <summary>
/// A path from 'this': Filter, when set, narrows 'this' itself; Steps follow from there.
/// </summary>
public sealed record AstPathExpr(AstFilter? Filter, AstPathStep[] Steps, TextView Range) : AstExpr(Range);
