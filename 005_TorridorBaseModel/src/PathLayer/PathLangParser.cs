using System;
using System.Collections.Generic;
using Torridor.Data.Predicates;

namespace Torridor.BaseModel.PathLayer;

/// <summary>
/// Parses path-language text into the AST that <see cref="PathLangBinder"/> binds. The grammar,
/// loosest first:
/// <code>
/// source     := definition (';' definition)* [';']
/// definition := name '(' name ')' '=' expr
/// expr       := and ('or' and)*
/// and        := unary ('and' unary)*
/// unary      := 'not' unary | '(' expr ')' | path | call | compare | '$(' name ')'
/// path       := 'this' [filter] step* ['.' name op literal]
/// step       := '->' name [filter] | '{' step* '}' [filter]
/// filter     := '[' expr ']'
/// call       := name '(' ('this' | '$') ')'
/// compare    := ['$' | '$(' name ')' | 'link'] '.' name op literal | name op literal
/// literal    := 'true' | 'false' | number | string | name
/// name       := identifier ['::' identifier]
/// </code>
/// A field after a path compares on the object the path reaches, so it joins the filter of the
/// last step, or of 'this' when there are no steps. Problems do not stop the parse: each is a
/// diagnostic of the predicate it stands in, and the node it leaves out is an error node, an
/// error literal or an empty name.
/// </summary>
public static class PathLangParser
{
    /// <summary>One predicate body, with no name and no input type of its own.</summary>
    public static AstPredicate ParseBody(string body)
    {
        var parser = new Parser(body);
        var empty = new AstIdent(new TextView(body, 0, 0));
        var expr = parser.ParseExpr();
        parser.ExpectEnd();
        return new AstPredicate(empty, empty, expr, new TextView(body, 0, body.Length), parser.TakeDiagnostics());
    }

    /// <summary>Every predicate a source defines.</summary>
    public static PathLangParseResult Parse(string source)
    {
        var parser = new Parser(source);
        var predicates = new List<AstPredicate>();
        while (!parser.AtEnd)
        {
            // A ';' with no definition before it ends nothing, and is passed over.
            if (!parser.SkipSemicolon())
                predicates.Add(parser.ParseDefinition());
        }
        return new PathLangParseResult(predicates);
    }

    /// <summary>One run of the parser over a text's tokens.</summary>
    private sealed class Parser
    {
        private readonly string _source;
        private readonly List<Token> _tokens;
        private int _position;
        /// <summary>The token consumed last; node ranges end with it.</summary>
        private Token _last;
        private List<PathLangDiagnostic> _diagnostics;

        public Parser(string source)
        {
            _source = source;
            _tokens = new List<Token>();
            var tokenizer = new PathLangTokenizer(source);
            // The list ends with the end-of-file token, which Current then keeps returning.
            Token token;
            do
            {
                token = tokenizer.GetNextToken();
                _tokens.Add(token);
            }
            while (token.Kind != TokenKind.EndOfFile);
            _last = new Token(TokenKind.EndOfFile, new TextView(source, 0, 0));
            _diagnostics = new List<PathLangDiagnostic>();
        }

        public bool AtEnd => Current.Kind == TokenKind.EndOfFile;

        private Token Current => _tokens[_position];

        /// <summary>The diagnostics found since the last call; later ones go to a new list.</summary>
        public List<PathLangDiagnostic> TakeDiagnostics()
        {
            var taken = _diagnostics;
            _diagnostics = new List<PathLangDiagnostic>();
            return taken;
        }

        public bool SkipSemicolon()
        {
            if (Current.Kind != TokenKind.Semicolon)
                return false;
            Advance();
            return true;
        }

        /// <summary>A definition; a broken head skips its body up to the next ';'.</summary>
        public AstPredicate ParseDefinition()
        {
            var start = Current;
            var name = Name("Expected a predicate name");
            var type = new AstIdent(Here());
            var ok = Expect(TokenKind.LParen, "Expected '(' and the input type after the predicate name");
            if (ok)
            {
                type = Name("Expected the input type");
                ok = Expect(TokenKind.RParen, "Expected ')' after the input type")
                     && Expect(TokenKind.Equals, "Expected '=' before the predicate body");
            }
            var body = ok ? ParseExpr() : new AstErrorExpr(Here());
            if (Current.Kind is not (TokenKind.Semicolon or TokenKind.EndOfFile))
            {
                if (ok)
                    Error($"Expected ';' after the predicate body, not '{Current.Text}'", Current.Text);
                while (Current.Kind is not (TokenKind.Semicolon or TokenKind.EndOfFile))
                    Advance();
            }
            var range = TextView.From(start.Text, _last.Text);
            if (Current.Kind == TokenKind.Semicolon)
                Advance();
            return new AstPredicate(name, type, body, range, TakeDiagnostics());
        }

        /// <summary>Reports the first token left over after a body; the rest is not read.</summary>
        public void ExpectEnd()
        {
            if (!AtEnd)
                Error($"Expected 'and', 'or' or the end, not '{Current.Text}'", Current.Text);
        }

        public AstExpr ParseExpr()
        {
            var left = ParseAnd();
            while (Current.Kind == TokenKind.KeywordOr)
            {
                Advance();
                var right = ParseAnd();
                left = new AstLogicalExpr(AstLogicalOp.Or, left, right, TextView.From(left.Range, right.Range));
            }
            return left;
        }

        private AstExpr ParseAnd()
        {
            var left = ParseUnary();
            while (Current.Kind == TokenKind.KeywordAnd)
            {
                Advance();
                var right = ParseUnary();
                left = new AstLogicalExpr(AstLogicalOp.And, left, right, TextView.From(left.Range, right.Range));
            }
            return left;
        }

        private AstExpr ParseUnary()
        {
            var token = Current;
            switch (token.Kind)
            {
                case TokenKind.KeywordNot:
                    {
                        Advance();
                        var operand = ParseUnary();
                        return new AstNotExpr(operand, TextView.From(token.Text, operand.Range));
                    }
                case TokenKind.LParen:
                    {
                        Advance();
                        var inner = ParseExpr();
                        Expect(TokenKind.RParen, "Expected ')' to close the group");
                        return inner;
                    }
                case TokenKind.KeywordThis:
                    return ParsePath();
                case TokenKind.Dollar:
                    return ParseDollar();
                case TokenKind.KeywordLink:
                    {
                        Advance();
                        if (!Expect(TokenKind.Dot, "Expected '.' and a field of the link after 'link'"))
                            return new AstErrorExpr(token.Text);
                        var field = Name("Expected a field name after 'link.'");
                        var (op, value) = Comparison(field);
                        return new AstLinkCompareExpr(field, op, value, TextView.From(token.Text, value.Range));
                    }
                case TokenKind.Identifier:
                    {
                        var name = Name("");
                        if (Current.Kind == TokenKind.LParen)
                            return ParseCall(name);
                        var (op, value) = Comparison(name);
                        return new AstFieldCompareExpr(null, name, op, value, TextView.From(name.Text, value.Range));
                    }
                default:
                    // A token that closes or joins conditions is left for the caller, which expects
                    // it; any other is taken, so the parse moves on past it.
                    if (IsStop(token.Kind))
                    {
                        Error(token.Kind == TokenKind.EndOfFile ? "Expected a condition" : $"Expected a condition before '{token.Text}'", token.Text);
                        return new AstErrorExpr(Here());
                    }
                    Advance();
                    Error($"Expected a condition, not '{token.Text}'", token.Text);
                    return new AstErrorExpr(token.Text);
            }
        }

        /// <summary>A path from 'this'; a field after it joins the last filter.</summary>
        private AstExpr ParsePath()
        {
            var start = Advance();
            var filter = Current.Kind == TokenKind.LBracket ? ParseFilter() : null;
            var steps = ParseSteps();
            if (Current.Kind == TokenKind.Dot)
            {
                Advance();
                var field = Name("Expected a field name after '.'");
                var (op, value) = Comparison(field);
                var compare = new AstFieldCompareExpr(null, field, op, value, TextView.From(field.Text, value.Range));
                if (steps.Length == 0)
                    filter = Join(filter, compare);
                else
                    steps[^1] = steps[^1] with { Filter = Join(steps[^1].Filter, compare) };
            }
            return new AstPathExpr(filter, steps, TextView.From(start.Text, _last.Text));
        }

        /// <summary>A filter with a comparison added to it under 'and', or the comparison alone.</summary>
        private static AstFilter Join(AstFilter? filter, AstExpr compare) =>
            filter is null
                ? new AstFilter(compare, compare.Range)
                : new AstFilter(
                    new AstLogicalExpr(AstLogicalOp.And, filter.Condition, compare, TextView.From(filter.Condition.Range, compare.Range)),
                    TextView.From(filter.Range, compare.Range));

        /// <summary>The steps from here, up to the first token that starts none.</summary>
        private AstPathStep[] ParseSteps()
        {
            var steps = new List<AstPathStep>();
            while (true)
            {
                var start = Current;
                if (start.Kind == TokenKind.Arrow)
                {
                    Advance();
                    var name = Name("Expected a reference name after '->'");
                    var filter = Current.Kind == TokenKind.LBracket ? ParseFilter() : null;
                    steps.Add(new AstAsoStep(name, TextView.From(start.Text, _last.Text), filter));
                }
                else if (start.Kind == TokenKind.LBrace)
                {
                    // An empty body is left for the binder, which reports it.
                    Advance();
                    var body = ParseSteps();
                    Expect(TokenKind.RBrace, "Expected '}' to close the repeat");
                    var filter = Current.Kind == TokenKind.LBracket ? ParseFilter() : null;
                    steps.Add(new AstRepeatStep(body, TextView.From(start.Text, _last.Text), filter));
                }
                else
                {
                    return steps.ToArray();
                }
            }
        }

        private AstFilter ParseFilter()
        {
            var open = Advance();
            var condition = ParseExpr();
            Expect(TokenKind.RBracket, "Expected ']' to close the filter");
            return new AstFilter(condition, TextView.From(open.Text, _last.Text));
        }

        /// <summary>What follows a '$': a field comparison, a type guard, or a guarded field comparison.</summary>
        private AstExpr ParseDollar()
        {
            var dollar = Advance();
            AstIdent? guard = null;
            if (Current.Kind == TokenKind.LParen)
            {
                Advance();
                guard = Name("Expected a type name after '$('");
                Expect(TokenKind.RParen, "Expected ')' after the type name");
                if (Current.Kind != TokenKind.Dot)
                    return new AstTypeTestExpr(guard, TextView.From(dollar.Text, _last.Text));
            }
            if (!Expect(TokenKind.Dot, "Expected '.' and a field, or '(' and a type, after '$'"))
                return new AstErrorExpr(dollar.Text);
            var field = Name("Expected a field name after '.'");
            var (op, value) = Comparison(field);
            return new AstFieldCompareExpr(guard, field, op, value, TextView.From(dollar.Text, value.Range));
        }

        /// <summary>A call of a predicate on 'this' or on '$'.</summary>
        private AstExpr ParseCall(AstIdent name)
        {
            Advance();
            var token = Current;
            AstExpr argument;
            if (token.Kind == TokenKind.KeywordThis)
                argument = new AstThisExpr(Advance().Text);
            else if (token.Kind == TokenKind.Dollar)
                argument = new AstDollarExpr(Advance().Text);
            else
            {
                Error($"A call of '{name}' takes 'this' or '$'", token.Text);
                argument = new AstErrorExpr(token.Text);
                if (!IsStop(token.Kind))
                    Advance();
            }
            Expect(TokenKind.RParen, "Expected ')' to close the call");
            return new AstCallExpr(name, argument, TextView.From(name.Text, _last.Text));
        }

        /// <summary>The operator and the literal after a field name.</summary>
        private (CompareOp Op, AstLiteral Value) Comparison(AstIdent field)
        {
            CompareOp? op = Current.Kind switch
            {
                TokenKind.Equals => CompareOp.Equals,
                TokenKind.NotEquals => CompareOp.NotEquals,
                TokenKind.Less => CompareOp.Less,
                TokenKind.LessOrEqual => CompareOp.LessOrEqual,
                TokenKind.Greater => CompareOp.Greater,
                TokenKind.GreaterOrEqual => CompareOp.GreaterOrEqual,
                _ => null,
            };
            if (op is null)
            {
                Error($"Expected a comparison such as '=' after '{field}'", Current.Text);
                return (CompareOp.Equals, new AstErrorLiteral(Here()));
            }
            Advance();
            return (op.Value, Literal());
        }

        private AstLiteral Literal()
        {
            var token = Current;
            switch (token.Kind)
            {
                case TokenKind.TrueLiteral:
                case TokenKind.FalseLiteral:
                    Advance();
                    return new AstBoolLiteral(token.Kind == TokenKind.TrueLiteral, token.Text);
                case TokenKind.Number:
                    Advance();
                    return new AstNumberLiteral(token.Text, token.Text);
                case TokenKind.String:
                    Advance();
                    if (!PathLangTokenizer.IsClosed(token.Text))
                    {
                        Error("The text has no closing '\"'", token.Text);
                        return new AstErrorLiteral(token.Text);
                    }
                    // Raw is what stands between the quotes, escapes as written.
                    return new AstStringLiteral(new TextView(_source, token.Text.Start + 1, token.Text.Length - 2), token.Text);
                case TokenKind.Identifier:
                    {
                        var option = Name("");
                        return new AstEnumLiteral(option, option.Text);
                    }
                default:
                    Error("Expected a value: true, false, a number, a quoted text or an option", token.Text);
                    if (IsStop(token.Kind))
                        return new AstErrorLiteral(Here());
                    Advance();
                    return new AstErrorLiteral(token.Text);
            }
        }

        /// <summary>A name, '<c>model::key</c>' taken whole; an empty one, after the message, where none stands.</summary>
        private AstIdent Name(string message)
        {
            if (Current.Kind != TokenKind.Identifier)
            {
                Error(message, Current.Text);
                return new AstIdent(Here());
            }
            var first = Advance();
            if (Current.Kind == TokenKind.ColonColon && _tokens[_position + 1].Kind == TokenKind.Identifier)
            {
                Advance();
                return new AstIdent(TextView.From(first.Text, Advance().Text));
            }
            return new AstIdent(first.Text);
        }

        /// <summary>Whether a token ends or joins conditions, and so belongs to an enclosing rule.</summary>
        private static bool IsStop(TokenKind kind) =>
            kind is TokenKind.EndOfFile or TokenKind.RParen or TokenKind.RBracket or TokenKind.RBrace
                or TokenKind.Semicolon or TokenKind.KeywordAnd or TokenKind.KeywordOr;

        /// <summary>Takes the token of a kind, or reports the message and takes nothing.</summary>
        private bool Expect(TokenKind kind, string message)
        {
            if (Current.Kind == kind)
            {
                Advance();
                return true;
            }
            Error(message, Current.Text);
            return false;
        }

        private Token Advance()
        {
            _last = Current;
            // The end-of-file token is never passed.
            if (_position < _tokens.Count - 1)
                _position++;
            return _last;
        }

        /// <summary>An empty range where the current token starts.</summary>
        private TextView Here() => new(_source, Current.Text.Start, 0);

        /// <summary>
        /// Adds an error with its line and column, both from 1. A second error where the last one
        /// stands is dropped: it is the same problem, met again by an enclosing rule.
        /// </summary>
        private void Error(string message, TextView span)
        {
            if (_diagnostics.Count > 0 && _diagnostics[^1].Span.Start == span.Start)
                return;
            var line = 1;
            var column = 1;
            for (var i = 0; i < span.Start; i++)
            {
                if (_source[i] == '\n')
                {
                    line++;
                    column = 1;
                }
                else
                {
                    column++;
                }
            }
            _diagnostics.Add(new PathLangDiagnostic(PathLangDiagnosticSeverity.Error, message, line, column, span));
        }
    }
}
