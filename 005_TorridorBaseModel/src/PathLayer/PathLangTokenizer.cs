using System;
using Torridor.Data.Predicates;

namespace Torridor.BaseModel.PathLayer;

/// <summary>
/// Reads the tokens of a path-language text one at a time. Whitespace separates tokens and is
/// dropped; a character the language has no use for comes back as one <see cref="TokenKind.Unknown"/>
/// token, so every character outside whitespace is covered by exactly one token.
/// </summary>
public sealed class PathLangTokenizer
{
    private readonly string _source;
    private int _position;

    public PathLangTokenizer(string source)
    {
        _source = source;
    }

    /// <summary>
    /// The next token; at the end of the text, an empty <see cref="TokenKind.EndOfFile"/> token as
    /// often as it is asked for.
    /// </summary>
    public Token GetNextToken()
    {
        while (_position < _source.Length && char.IsWhiteSpace(_source[_position]))
            _position++;
        var start = _position;
        if (start >= _source.Length)
            return new Token(TokenKind.EndOfFile, new TextView(_source, _source.Length, 0));

        var c = _source[start];
        TokenKind kind;
        if (char.IsLetter(c) || c == '_')
        {
            while (_position < _source.Length && (char.IsLetterOrDigit(_source[_position]) || _source[_position] == '_'))
                _position++;
            kind = Keyword(_source.AsSpan(start, _position - start));
        }
        // A minus sign joins the digits after it; before a '>' it starts an arrow instead.
        else if (char.IsAsciiDigit(c) || (c == '-' && char.IsAsciiDigit(At(1))))
        {
            kind = TokenKind.Number;
            _position++;
            SkipDigits();
            if (At(0) == '.' && char.IsAsciiDigit(At(1)))
            {
                _position++;
                SkipDigits();
            }
            if ((At(0) == 'e' || At(0) == 'E') &&
                (char.IsAsciiDigit(At(1)) || ((At(1) == '+' || At(1) == '-') && char.IsAsciiDigit(At(2)))))
            {
                _position += 2;
                SkipDigits();
            }
        }
        else if (c == '"')
        {
            // A backslash takes the character after it along, so an escaped quote does not end
            // the string. An unclosed string runs to the end of the text.
            kind = TokenKind.String;
            _position++;
            while (_position < _source.Length && _source[_position] != '"')
                _position += _source[_position] == '\\' ? 2 : 1;
            _position = Math.Min(_position + 1, _source.Length);
        }
        else
        {
            var next = At(1);
            (kind, var length) = c switch
            {
                '-' when next == '>' => (TokenKind.Arrow, 2),
                ':' when next == ':' => (TokenKind.ColonColon, 2),
                '!' when next == '=' => (TokenKind.NotEquals, 2),
                '<' when next == '=' => (TokenKind.LessOrEqual, 2),
                '>' when next == '=' => (TokenKind.GreaterOrEqual, 2),
                '<' => (TokenKind.Less, 1),
                '>' => (TokenKind.Greater, 1),
                '=' => (TokenKind.Equals, 1),
                '.' => (TokenKind.Dot, 1),
                '$' => (TokenKind.Dollar, 1),
                '(' => (TokenKind.LParen, 1),
                ')' => (TokenKind.RParen, 1),
                '[' => (TokenKind.LBracket, 1),
                ']' => (TokenKind.RBracket, 1),
                '{' => (TokenKind.LBrace, 1),
                '}' => (TokenKind.RBrace, 1),
                ';' => (TokenKind.Semicolon, 1),
                _ => (TokenKind.Unknown, 1),
            };
            _position += length;
        }
        return new Token(kind, new TextView(_source, start, _position - start));
    }

    /// <summary>Whether a token kind is a word or sign the language itself supplies.</summary>
    public static bool IsKeyword(TokenKind kind) =>
        kind is TokenKind.KeywordThis or TokenKind.KeywordAnd or TokenKind.KeywordOr or TokenKind.KeywordNot
            or TokenKind.KeywordLink or TokenKind.TrueLiteral or TokenKind.FalseLiteral or TokenKind.Dollar;

    /// <summary>
    /// Whether a string token has its closing quote: the first quote after the opening one that no
    /// backslash escapes is its last character.
    /// </summary>
    internal static bool IsClosed(TextView text)
    {
        var span = text.Span;
        for (var i = 1; i < span.Length; i++)
        {
            if (span[i] == '\\')
                i++;
            else if (span[i] == '"')
                return i == span.Length - 1;
        }
        return false;
    }

    /// <summary>The kind of a word: a keyword when it is spelled as one, in lower case, else a name.</summary>
    private static TokenKind Keyword(ReadOnlySpan<char> word) => word switch
    {
        "this" => TokenKind.KeywordThis,
        "and" => TokenKind.KeywordAnd,
        "or" => TokenKind.KeywordOr,
        "not" => TokenKind.KeywordNot,
        "link" => TokenKind.KeywordLink,
        "true" => TokenKind.TrueLiteral,
        "false" => TokenKind.FalseLiteral,
        _ => TokenKind.Identifier,
    };

    /// <summary>The character <paramref name="offset"/> places on, or a NUL past the end.</summary>
    private char At(int offset) =>
        _position + offset < _source.Length ? _source[_position + offset] : '\0';

    private void SkipDigits()
    {
        while (char.IsAsciiDigit(At(0)))
            _position++;
    }
}
