using System.Text;

namespace Torridor.Data.Localization;

/// <summary>The in-language text of one key that is ready to be formatted: the composite strings a <see cref="string.Format(IFormatProvider?, string, object?[])"/> handles, baked once.</summary>
/// <remarks>
/// <para>Formatting a <see cref="Text"/> only has to pick the text for the count and apply the arguments. So the text file's syntax is parsed once, when the table is read, into the strings the format needs: the placeholders' names are replaced by the zero-based references the format uses, literal braces by themselves, and what is left is checked against the arguments the call passes.</para>
/// <para>A text whose braces are not placeholders is rejected with the reason. A translation that does not format with the key's placeholders falls back to the base text.</para>
/// </remarks>
public sealed class LocalText
{
    /// <summary>The placeholders as the arguments pass their values, in the order they appear in the texts.</summary>
    public readonly string[] Placeholders;

    /// <summary>The composite strings, one for the exact count (or the only text) and one for the other count; the second is null for an uncounted key.</summary>
    internal readonly string[] Texts;

    /// <summary>The single text formatted without values, for the calls that pass no arguments.</summary>
    internal readonly string[] Plain;

    /// <summary>The number of placeholders.</summary>
    internal readonly int[] PlaceholderCount;

    /// <summary>The text for an exact count, or the only text of an uncounted key.</summary>
    public string One => Texts[0];

    /// <summary>The text for every other count; null for an uncounted key.</summary>
    public string Other => Texts[1];

    internal static (LocalText? Usable, string? Problem) Create(TextEntry entry, TextEntry? translation, bool pseudo)
    {
        var (placeholders, problem) = PlaceholdersOf(entry);
        if (placeholders is null)
            return (null, problem);

        return (new LocalText(entry, translation, placeholders, pseudo), null);
    }

    private LocalText(TextEntry entry, TextEntry? translation, List<string> placeholders, bool pseudo)
    {
        // A translation is used only when it is counted exactly when the base text is; a counted
        // translation of an uncounted key, or the reverse, falls back to the whole base entry.
        var text = translation is { } given && (given.Other is null) == (entry.Other is null) ? given : entry;

        Placeholders = placeholders.ToArray();
        PlaceholderCount = [placeholders.Count];
        Texts = [Resolved(text.Text, entry.Text, placeholders, canBePlain: entry.Other is null, pseudo),
                 entry.Other is null ? null! : Resolved(text.Other, entry.Other, placeholders, canBePlain: false, pseudo)];
        // Formatting with an array of nulls turns each placeholder into an empty string, so a key
        // with placeholders shown without arguments reads as its text with the gaps left blank.
        Plain = [placeholders.Count is 0 ? Texts[0] : string.Format(null, Texts[0], new object?[placeholders.Count])];
    }

    /// <summary>The placeholders, in order of first appearance, or the reason a text is not a translation when a brace is not a placeholder.</summary>
    /// <remarks>A text of a counted key states its own count, so it is written with <c>"{count} …"</c> but may leave it out when it does not want the number.</remarks>
    public static (List<string>? Placeholders, string? Problem) PlaceholdersOf(TextEntry entry)
    {
        // A counted key reserves index 0 for "count", so the count always binds to {0} even when
        // the text never names it.
        var placeholders = entry.Other is null ? new List<string>() : ["count"];

        // Only the base entry collects names; the other text and translations must use names
        // already found, or Composite rejects them.
        return (Composite(entry.Text, placeholders, collect: true) is not null
                && (entry.Other is null || Composite(entry.Other, placeholders, collect: true) is not null)
                && Formats(Composite(entry.Text, placeholders, collect: true)!, placeholders.Count, counted: entry.Other is not null)
                && (entry.Other is null || Formats(Composite(entry.Other, placeholders, collect: false)!, placeholders.Count, counted: true)))
            ? (placeholders, null)
            : (null, "'" + entry.Key + "' has a brace that is not a placeholder: write {name} for a placeholder and {{ or }} for a literal brace, and check the format after ':' or ','.");
    }

    /// <summary>Whether the composite string can be formatted with the given number of arguments.</summary>
    private static bool Formats(string composite, int placeholders, bool counted)
    {
        var arguments = new object?[placeholders];
        // The count slot gets a number so that a numeric format such as {0:N0} is tried against a
        // number, not against null.
        if (counted)
            arguments[0] = 0;

        try
        {
            string.Format(null, composite, arguments);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>The composite of the text, or of the fallback when the text does not format with the key's placeholders.</summary>
    /// <remarks>A plain text without placeholders has its doubled braces turned back into single ones.</remarks>
    private static string Resolved(string text, string fallback, List<string> placeholders, bool canBePlain, bool pseudo)
    {
        // A translation that names a placeholder the base text lacks, or whose format throws, is
        // replaced by the base text's composite.
        var resolved = Composite(text, placeholders, false) is { } composite && Formats(composite, placeholders.Count, counted: !canBePlain)
            ? composite : Composite(fallback, placeholders, false)!;
        if (pseudo)
            resolved = Loc.Pseudo(resolved);

        // An uncounted text with no placeholders is shown without string.Format, so its escaped
        // braces must be undone here; e.g. "a {{b}}" becomes "a {b}".
        return canBePlain && placeholders.Count is 0 ? resolved.Replace("{{", "{", StringComparison.Ordinal).Replace("}}", "}", StringComparison.Ordinal) : resolved;
    }

    /// <summary>The text with every known placeholder replaced by a reference the format can bind, every literal brace escaped, and the placeholders it finds collected in order when asked.</summary>
    /// <remarks>Null if a brace is neither a placeholder nor part of a doubled one.</remarks>
    private static string? Composite(string text, List<string> placeholders, bool collect)
    {
        var composite = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            var brace = text[i];
            // A doubled brace is kept doubled so string.Format turns it back into one literal
            // brace.
            if (brace is '{' or '}' && i + 1 < text.Length && text[i + 1] == brace)
            {
                composite.Append(brace, 2);
                i++;
                continue;
            }

            // A lone closing brace never closes a placeholder here, since placeholders are
            // consumed up to their own '}'.
            if (brace is '}')
                return null;

            if (brace != '{')
            {
                composite.Append(brace);
                continue;
            }

            var close = text.IndexOf('}', i);
            if (close < 0)
                return null;

            var placeholder = text.AsSpan(i + 1, close - i - 1);
            var split = placeholder.IndexOfAny(',', ':');
            if (split is < 0)
                split = placeholder.Length;

            var name = placeholder[..split].ToString();
            // The name ends at the first ',' or ':', so "{n,5:N0}" keeps ",5:N0" as its alignment
            // and format; a '{' inside is rejected.
            if (!IsIdentifier(name) || placeholder.Contains('{'))
                return null;

            var index = placeholders.IndexOf(name);
            if (index is < 0)
            {
                if (!collect)
                    return null;

                index = placeholders.Count;
                placeholders.Add(name);
            }

            // The name becomes its position in the list, e.g. "{name}" as the second placeholder
            // becomes "{1}".
            composite.Append('{').Append(index).Append(placeholder[split..]).Append('}');
            i = close;
        }

        return composite.ToString();
    }

    /// <summary>Whether the name is a placeholder name the text can name.</summary>
    public static bool IsIdentifier(string name) => name.Length != 0 && (char.IsLetter(name[0]) || name[0] is '_') && name.All(c => char.IsLetterOrDigit(c) || c is '_');
}
