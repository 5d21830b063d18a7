/*
 * Path step holding an identifier, its source range and an optional filter.
 */
namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

public sealed record AstAsoStep(
    AstIdent AssocName,
    TextView Range,
    AstFilter? Filter = null) : AstPathStep(Range, Filter);
