using System;
using System.Collections.Generic;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.Predicates;

namespace Torridor.BaseModel.PathLayer;

/// <summary>A completion suggestion offered while writing a <c>path</c> expression.</summary>
/// <param name="Text">The text to insert, keyed name and all.</param>
/// <param name="Detail">A short description to show alongside.</param>
public readonly record struct PathCompletion(string Text, string Detail, PathCompletionKind Kind);

/// <summary>
/// The text a <c>path</c> expression needs replacing with, and the things to replace it with. The
/// caret sits in the middle of a token, when it does at all.
/// </summary>
public readonly record struct PathCompletionResult(int ReplaceStart, int ReplaceLength,
	PathCompletion[] Items);

/// <summary>What a completion is for, so a completer can offer a sensible word to finish.</summary>
public enum PathCompletionKind
{
	Reference,
	Field,

	/// <summary>A word the language supplies - <c>this</c>, <c>not</c>, <c>$</c>.</summary>
	Keyword,
}

/// <summary>
/// What to say about a position in a <c>path</c> expression - the type of the field it stands
/// on, or the entity a reference step reaches.
/// </summary>
public readonly record struct PathHover(int Start, int Length, string Text);

/// <summary>
/// The meaning of a <c>path</c> expression's words, as a completer and a hover card need it. The
/// tokenizer reads the words, the entity definitions know their names, and this works out which
/// definition a reference field is written against and what a field is worth. Pure, like the rest
/// of the layer, so nothing here needs a server.
/// </summary>
public static class PathLangCompletion
{
	/// <summary>
	/// What to offer at a caret in an editor for <paramref name="inputType"/> - its references when
	/// the caret follows an <c>-></c>, its fields when it follows a <c>.</c>, and the keywords for
	/// the rest. The names inserted are as future editable text resolves them; a same-name
	/// collision comes out qualified.
	/// </summary>
	public static PathCompletionResult Complete(EntityDefinition inputType, string body, int caret)
	{
		// A caret outside the body is clamped to its ends, so the slice below never throws.
		caret = Math.Clamp(caret, 0, body.Length);

		// Only the text before the caret is read, so whatever follows it never decides what is
		// offered.
		var tokens = Tokens(body[..caret]);

		// A word the caret is inside of is part of what is being asked for - typing from any point
		// in it should still offer the same things - so it is peeled off, and kept as a prefix to
		// narrow the answer by.
		var replaceStart = caret;
		var prefix = "";
		// Only a word ending exactly at the caret counts. A space between them leaves the prefix
		// empty and the replaced text zero-long.
		if (tokens.Count > 0 &&
		    tokens[^1].Kind is TokenKind.Identifier or TokenKind.Number or TokenKind.String &&
		    tokens[^1].Text.Start + tokens[^1].Text.Length == caret)
		{
			replaceStart = tokens[^1].Text.Start;
			prefix = tokens[^1].Text.ToString();
			tokens.RemoveAt(tokens.Count - 1);
		}

		// A `::` written against a word replaces the word too, so the colon joins the token it
		// anchors against rather than dangling behind it in the insertion.
		if (tokens.Count > 1 &&
		    tokens[^1].Kind == TokenKind.ColonColon &&
		    tokens[^2].Kind == TokenKind.Identifier)
		{
			replaceStart = tokens[^2].Text.Start;
			prefix = body[replaceStart..caret];
			// Both the word and its `::` are dropped, so the walk stops at the token before the
			// word, such as the `->` or `.` that chooses which names to list.
			tokens.RemoveRange(tokens.Count - 2, 2);
		}

		// A `Type::key` name already being written asks for qualified names in return.
		var qualified = prefix.Contains("::", StringComparison.Ordinal);
		// With no tokens left, the caret is at the start of an expression and gets the keywords.
		var lastKind = tokens.Count > 0 ? tokens[^1].Kind : TokenKind.EndOfFile;
		// The walk sees the tokens without the peeled-off word, so `from` is the definition the
		// word's name would be looked up in.
		var (from, inBrackets, _) = Walk(inputType, tokens);

		var items = new List<PathCompletion>();
		if (lastKind == TokenKind.Arrow && from is not null)
			foreach (var reference in from.GetAllReferenceFields())
				items.Add(new PathCompletion(
					qualified
						? QualifiedName.Of(reference.Model.Key, reference.Key)
						: ModelNames.KeyOf(from, reference),
					Describe(reference), PathCompletionKind.Reference));
		else if (lastKind == TokenKind.Dot && from is not null)
			foreach (var field in from.GetAllFieldDefinitions())
				items.Add(new PathCompletion(
					qualified
						? QualifiedName.Of(field.Model.Key, field.Key)
						: ModelNames.KeyOf(from, field),
					field.FieldType.Name, PathCompletionKind.Field));
		else if (lastKind is TokenKind.EndOfFile or TokenKind.KeywordAnd or TokenKind.KeywordOr or
			 TokenKind.KeywordNot or TokenKind.LParen or TokenKind.LBracket)
		{
			// Keywords are offered whether or not `from` resolved, since `this` always restarts
			// from the input type.
			items.Add(new PathCompletion("this", inputType.DefaultName, PathCompletionKind.Keyword));
			// `$` is offered only inside an open `[`, the one place the walk gives it a
			// definition.
			if (inBrackets)
				items.Add(new PathCompletion("$", "the object being filtered", PathCompletionKind.Keyword));
			items.Add(new PathCompletion("not", "", PathCompletionKind.Keyword));
		}

		// An exact match is dropped too, so a finished word offers nothing that would only insert
		// itself again. The comparison ignores case, so `ord` still keeps `Order`.
		items.RemoveAll(x => !x.Text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ||
			x.Text == prefix);
		// The length replaced always runs back to the caret. For a caret at 9 after a word
		// starting at 6, it is 3, and with no word it is 0.
		return new PathCompletionResult(replaceStart, caret - replaceStart, [.. items]);
	}

	/// <summary>
	/// Tokenizes <paramref name="text"/>, keeping every token along with the words and numbers it
	/// was built from.
	/// </summary>
	private static List<Token> Tokens(string text)
	{
		var tokenizer = new PathLangTokenizer(text);
		var tokens = new List<Token>();
		var token = tokenizer.GetNextToken();
		while (token.Kind != TokenKind.EndOfFile)
		{
			tokens.Add(token);
			token = tokenizer.GetNextToken();
		}
		return tokens;
	}

	/// <summary>What to say about each word in <paramref name="body"/> against a root entity.</summary>
	public static PathHover[] Hovers(EntityDefinition inputType, string body) =>
		Walk(inputType, Tokens(body)).Hovers.ToArray();

	/// <summary>
	/// The definition a set of tokens (a whole expression, or the text before a caret) is built up
	/// to - the last step a reference or a field was reached along. A field stops the walk there
	/// rather than stepping into whatever its type names, a token in a place the grammar doesn't
	/// allow does the same, and a <c>$</c> borrows the definition of the object the enclosing
	/// <c>[</c> filter is hung off.
	/// </summary>
	private static (EntityDefinition? From, bool InBrackets, List<PathHover> Hovers) Walk(EntityDefinition inputType,
		List<Token> tokens)
	{
		var brackets = new Stack<EntityDefinition?>();
		var current = (EntityDefinition?)inputType;
		var hovers = new List<PathHover>();

		for (var i = 0; i < tokens.Count; i++)
		{
			var token = tokens[i];
			switch (token.Kind)
			{
				case TokenKind.KeywordThis:
					current = inputType;
					hovers.Add(new PathHover(token.Text.Start, token.Text.Length, inputType.DefaultName));
					continue;

				case TokenKind.Dollar:
					// A `$` outside any brackets has no object to stand for, so the walk loses its
					// place.
					current = brackets.Count > 0 ? brackets.Peek() : null;
					if (current is not null)
						hovers.Add(new PathHover(token.Text.Start, token.Text.Length, current.DefaultName));
					continue;

				case TokenKind.Arrow:
				{
					// An arrow with no name after it leaves `current` as it is, so completion
					// after a trailing `->` still knows which entity to list references of.
					if (i + 1 >= tokens.Count || tokens[i + 1].Kind != TokenKind.Identifier)
						continue;
					var name = Name(tokens, ref i);
					var reference = current is null
						? null
						: ModelNames.ResolveMember<ReferenceField>(current, name.ToString(), "reference",
							out _);
					// An unknown reference name sets `current` to null, and every step after it
					// then resolves to nothing and gets no hover.
					current = reference?.OtherEntity;
					if (reference is not null)
						hovers.Add(new PathHover(name.Start, name.Length, Describe(reference)));
					continue;
				}

				case TokenKind.Dot:
				{
					if (i + 1 >= tokens.Count || tokens[i + 1].Kind != TokenKind.Identifier)
						continue;
					var name = Name(tokens, ref i);
					var field = current is null
						? null
						: ModelNames.ResolveMember<FieldDefinition>(current, name.ToString(), "field",
							out _);
					// A field ends the walk even when it resolves. Its hover is still added.
					current = null;
					if (field is not null)
						hovers.Add(new PathHover(name.Start, name.Length, field.FieldType.Name));
					continue;
				}

				case TokenKind.LBracket:
					// The object a filter is hung off is what a `$` inside it stands for.
					brackets.Push(current);
					continue;

				case TokenKind.RBracket:
					// An unmatched `]` has nothing to pop, and it loses the walk's place rather
					// than throwing.
					current = brackets.Count > 0 ? brackets.Pop() : null;
					continue;

				default:
					// Any other token, an operator or a literal, ends what the walk can follow
					// until a `this`, `$` or `]` sets it again.
					current = null;
					continue;
			}
		}

		// `InBrackets` holds when a `[` before the caret is still open.
		return (current, brackets.Count > 0, hovers);
	}

	private static string Describe(ReferenceField reference) =>
		reference.RefType == RefType.Multiple
			? reference.OtherEntity.DefaultName + ", many"
			: reference.OtherEntity.DefaultName;

	/// <summary>
	/// The name following the token at <paramref name="i"/>, a <c>Type::key</c> name taken whole;
	/// <paramref name="i"/> is moved onto its last token.
	/// </summary>
	private static TextView Name(List<Token> tokens, ref int i)
	{
		i++;
		var name = tokens[i].Text;
		// The `::` is joined only when a name follows it. Otherwise `i` stays on the first word
		// and the colons are met by the walk's default case.
		if (i + 2 < tokens.Count &&
		    tokens[i + 1].Kind == TokenKind.ColonColon &&
		    tokens[i + 2].Kind == TokenKind.Identifier)
		{
			i += 2;
			return TextView.From(name, tokens[i].Text);
		}
		return name;
	}
}
