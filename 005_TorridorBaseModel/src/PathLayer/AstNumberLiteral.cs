/*
 * Number literal that keeps its raw text, not a numeric value, beside its range.
 */
namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

public sealed record AstNumberLiteral(TextView Raw, TextView Range) : AstLiteral(Range);
