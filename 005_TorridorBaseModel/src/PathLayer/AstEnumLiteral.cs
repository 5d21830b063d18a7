/*
 * Literal node whose value is an option identifier, plus its source range.
 */
namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

public sealed record AstEnumLiteral(AstIdent Option, TextView Range) : AstLiteral(Range);
