using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Torridor.Data.Localization;

/// <summary>
/// A program's texts: <see cref="Find(ReadOnlySpan{char})"/> by id in the current
/// language's table. <see cref="Use"/> establishes the table and advances
/// <see cref="Loc.Version"/>.
/// </summary>
public static class Loc
{
	/// <summary>
	/// The text files embedded in <paramref name="assembly"/>: each resource under
	/// <c>Text/</c> whose name gives a language.
	/// </summary>
	public static IEnumerable<TextSourceFile> ResourcesOf(Assembly assembly)
	{
		foreach (var resource in assembly.GetManifestResourceNames())
		{
			if (!resource.StartsWith("Text/", StringComparison.Ordinal))
			{
				continue;
			}

			var language = TextFile.LanguageOf(resource["Text/".Length..]);
			if (language is null)
			{
				continue;
			}

			using var reader = new StreamReader(assembly.GetManifestResourceStream(resource)!);
			yield return new TextSourceFile(language, reader.ReadToEnd());
		}
	}

	/// <summary>
	/// The distinct languages of <paramref name="files"/>, ignoring case, in order.
	/// </summary>
	public static IEnumerable<string> Languages(IEnumerable<TextSourceFile> files)
	{
		return files.Select(x => x.Language).Distinct(StringComparer.OrdinalIgnoreCase)
			.Order(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The pseudolanguage's key.
	/// </summary>
	public const string PseudoLanguage = "qps-ploc";

	/// <summary>
	/// The current language's key, established by <see cref="Use"/>.
	/// </summary>
	public static string Language { get; private set; } = "";

	/// <summary>
	/// The culture texts are formatted with: the current culture when this class was
	/// first used.
	/// </summary>
	public static CultureInfo Culture { get; } = CultureInfo.CurrentCulture;

	/// <summary>
	/// The current language's texts.
	/// </summary>
	static TextTable _table = TextTable.Build("", []);

	/// <summary>
	/// Incremented by <see cref="Use"/> on each new table.
	/// </summary>
	public static int Version { get; private set; }

	/// <summary>
	/// Whether the current language is the pseudolanguage.
	/// </summary>
	public static bool IsPseudo { get; private set; }

	/// <summary>
	/// Makes <paramref name="language"/>'s table, built from <paramref name="files"/>,
	/// the current one.
	/// </summary>
	public static void Use(string language, IEnumerable<TextSourceFile> files)
	{
		Language = language;
		// The pseudolanguage key is matched ignoring case.
		IsPseudo = string.Equals(language, PseudoLanguage, StringComparison.OrdinalIgnoreCase);
		// Renderings are cached per Use, so the cache does not outlive a language switch.
		PseudoTexts.Clear();
		_table = TextTable.Build(language, files);
		// Version rises on every Use, even when the language is the same one.
		Version++;
	}

	/// <summary>
	/// <see cref="Pseudo"/>'s renderings, cleared when the language changes.
	/// </summary>
	static readonly Dictionary<string, string> PseudoTexts = new(StringComparer.Ordinal);

	/// <summary>
	/// A pseudolocalised rendering of <paramref name="source"/>: accented letters, the
	/// placeholders in braces as they are, padded with tildes and bracketed.
	/// </summary>
	internal static string Pseudo(string source)
	{
		// Each distinct source is rendered once per language switch.
		if (PseudoTexts.TryGetValue(source, out var pseudo))
		{
			return pseudo;
		}

		var builder = new StringBuilder(source.Length * 2).Append('[');
		var braces = 0;
		foreach (var c in source)
		{
			if (c == '{')
			{
				braces++;
			}
			else if (c == '}')
			{
				braces--;
			}

			// Characters inside braces, and each closing brace, are copied unchanged, so format
			// placeholders still work. For example, "Hi {n}" becomes "[Hî {n} ~~]": the length is
			// 6, and 6/3 gives 2 tildes.
			builder.Append(braces > 0 || c == '}' ? c : PseudoChar(c));
		}

		// One space, then tildes for a third of the text's length, at least two.
		builder.Append(' ', 1).Append('~', Math.Max(2, source.Length / 3)).Append(']');

		pseudo = builder.ToString();
		PseudoTexts[source] = pseudo;
		return pseudo;
	}

	static char PseudoChar(char c) => c switch
	{
		'a' => 'à',
		'c' => 'ç',
		'e' => 'é',
		'i' => 'î',
		'n' => 'ñ',
		'o' => 'ô',
		's' => 'š',
		'u' => 'û',
		'y' => 'ý',
		'z' => 'ž',
		'A' => 'Å',
		'C' => 'Ç',
		'E' => 'É',
		'I' => 'Î',
		'N' => 'Ñ',
		'O' => 'Ö',
		'S' => 'Š',
		'U' => 'Ü',
		'Y' => 'Ý',
		'Z' => 'Ž',
		_ => c,
	};

	/// <summary>
	/// The text with that id in the current table.
	/// </summary>
	public static LocalText? Find(ReadOnlySpan<char> id) => _table.Find(id);

	/// <summary>
	/// By domain and key: the text with the id <c>domain.key</c>, built without
	/// allocating where it is short.
	/// </summary>
	public static LocalText? Find(ReadOnlySpan<char> domain, ReadOnlySpan<char> key)
	{
		var length = domain.Length + 1 + key.Length;
		// Ids of up to 256 characters are built on the stack. Longer ones use a heap array.
		Span<char> span = length <= 256 ? stackalloc char[length] : new char[length];
		domain.CopyTo(span);
		// For example, domain "Menu" and key "Open" give the id "Menu.Open".
		span[domain.Length] = '.';
		key.CopyTo(span[(domain.Length + 1)..]);

		return Find(span);
	}

	/// <summary>
	/// The plain text for <paramref name="name"/> in <paramref name="domain"/>; the name
	/// itself where there is none.
	/// </summary>
	public static string Named(ReadOnlySpan<char> domain, string name) =>
		Loc.Find(domain, name.AsSpan())?.Plain[0] ?? name;

	/// <summary>
	/// The text of one of <paramref name="item"/>'s labels in the current language chain;
	/// <paramref name="fallback"/> when there is none, pseudolocalised under the
	/// pseudolanguage.
	/// </summary>
	public static string Label(Torridor.Data.Model.ILabeled item, string subKey, string fallback)
	{
		if (IsPseudo)
		{
			// Under the pseudolanguage, labels are ignored and the fallback is always shown
			// pseudolocalised.
			return Pseudo(fallback);
		}

		// Languages are tried in the table's chain order, and the first that has the label wins.
		return Find(item.Labels, subKey, _table.Chain) is { } named ? named : fallback;
	}

	/// <summary>
	/// The text of <paramref name="item"/>'s label in exactly <paramref name="language"/>,
	/// else null.
	/// </summary>
	public static string? LabelIn(Torridor.Data.Model.ILabeled item, string language, string? subKey = null) =>
		Find(item.Labels, subKey, [language]);

	/// <summary>
	/// The last label with <paramref name="subKey"/> in the first of
	/// <paramref name="languages"/> that has one, else null.
	/// </summary>
	static string? Find(ImmutableArray<Torridor.Data.Model.ModelLabel> labels, string? subKey, ReadOnlySpan<string> languages)
	{
		// A default or empty label array answers null without indexing.
		if (labels.IsDefaultOrEmpty)
			return null;

		foreach (var lang in languages)
			for (var i = labels.Length - 1; i >= 0; i--)
			{
				var label = labels[i];
				// Subkeys must match exactly, and a null subkey matches only labels without one.
				// Languages are compared ignoring case.
				if (label.SubKey == subKey && string.Equals(label.Language, lang, StringComparison.OrdinalIgnoreCase))
					return label.Text;
			}

		return null;
	}
}
