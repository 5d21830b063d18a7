/*
 * String literal that keeps its raw text as a view separate from its range.
 */
namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

public sealed record AstStringLiteral(TextView Raw, TextView Range) : AstLiteral(Range);
