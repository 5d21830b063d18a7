using System.Collections.Generic;

namespace Torridor.BaseModel.PathLayer;

using Torridor.Data.Predicates;

/// <summary>
/// One predicate: its name, the type named as its input, its body and the problems the parser
/// found in its text. A body parsed on its own has an empty name and input type.
/// </summary>
public sealed record AstPredicate(
    AstIdent Name,
    AstIdent InputType,
    AstExpr Body,
    TextView Range,
    IReadOnlyList<PathLangDiagnostic> Diagnostics) : AstNode(Range);
