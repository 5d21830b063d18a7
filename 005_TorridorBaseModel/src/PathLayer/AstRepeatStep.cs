/*
 * Path step wrapping a nested array of steps, which may include further repeat steps.
 */
namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

public sealed record AstRepeatStep(
    AstPathStep[] Steps,
    TextView Range,
    AstFilter? Filter = null) : AstPathStep(Range, Filter);
