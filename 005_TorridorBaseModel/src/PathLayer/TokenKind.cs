namespace Torridor.BaseModel.PathLayer;

/// <summary>
/// What a <see cref="Token"/> of the path language is.
/// </summary>
public enum TokenKind
{
    /// <summary>
    /// The end of the text; also what a caller holds as "no token yet".
    /// </summary>
    EndOfFile,
    /// <summary>A name: a reference, a field, a type, a predicate or an enumeration option.</summary>
    Identifier,
    Number,
    /// <summary>A quoted text, quotes included.</summary>
    String,
    TrueLiteral,
    FalseLiteral,
    KeywordThis,
    KeywordAnd,
    KeywordOr,
    KeywordNot,
    KeywordLink,
    /// <summary><c>$</c>, the object a filter is hung off.</summary>
    Dollar,
    /// <summary><c>-&gt;</c>, before the reference a step follows.</summary>
    Arrow,
    Dot,
    ColonColon,
    LParen,
    RParen,
    LBracket,
    RBracket,
    /// <summary><c>{</c> and <c>}</c> enclose the steps of a repeat.</summary>
    LBrace,
    RBrace,
    Equals,
    NotEquals,
    Less,
    LessOrEqual,
    Greater,
    GreaterOrEqual,
    /// <summary><c>;</c>, between the definitions of a source.</summary>
    Semicolon,
    /// <summary>A character the language has no use for.</summary>
    Unknown,

    // Other names callers give the same values.
    EndOfText = EndOfFile, EOF = EndOfFile, SimpleIdentifierOrFunctionName = Identifier,
    NumberLiteral = Number, StringLiteral = String, CloseParen = RParen, CloseBrace = RBrace,
    At = Arrow, ReadField = KeywordThis, WriteField = Dollar,
}
