using System.Collections.Generic;

namespace Torridor.BaseModel.PathLayer;

/// <summary>
/// The predicates a source defines, in source order, each carrying the diagnostics of its own text.
/// </summary>
public sealed record PathLangParseResult(List<AstPredicate> Predicates);
