/*
 * Literal node that stores an already-parsed boolean alongside its source range.
 */
namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

public sealed record AstBoolLiteral(bool Value, TextView Range) : AstLiteral(Range);
