using Torridor.Data.Predicates;

namespace Torridor.BaseModel.PathLayer;

/// <summary>
/// One token of a path-language text; Text is where it stands in the source, quotes and all.
/// </summary>
public readonly record struct Token(TokenKind Kind, TextView Text);
