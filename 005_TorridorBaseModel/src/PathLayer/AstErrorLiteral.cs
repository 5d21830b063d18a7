/*
 * Literal node carrying only its source range and no value at all.
 */
namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

public sealed record AstErrorLiteral(TextView Range) : AstLiteral(Range);
