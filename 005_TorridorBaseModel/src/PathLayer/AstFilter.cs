/*
 * Node pairing a condition expression with its source range; path steps may hold one.
 */
namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

public sealed record AstFilter(AstExpr Condition, TextView Range) : AstNode(Range);
