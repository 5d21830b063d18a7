/*
 * Reads the en text JSON and emits C# source for one domain: a static class whose `_keys` table
 * lists the domain's keys in file order, then one member per key that points at its key by
 * position. The result is either source or a problem message, and the first bad entry ends
 * generation with no source. `Alias` gives a `T` shorthand for the class.
 */
#nullable enable

using System.Text;
using Torridor.Data.Localization;

namespace Torridor.Data.CodeGen;

/// <summary>
/// Turns a domain's <c>en</c> text into the class of typed members that backs it at run time. Every key becomes a
/// member, and a counted message a method over its count.
/// </summary>
internal static class TextClass
{
    private const string TextType = "global::Torridor.Data.Localization.Text";

    public static string Name(string domain) => domain + "Text";

    public static string Alias(string ns, string domain) => $"global using T = global::{ns}.{Name(domain)};\n";

    /// <returns>
    /// The class, or <c>null</c> and why not.
    /// </returns>
    public static (string? Source, string? Problem) Source(string domain, string ns, string? baseJson)
    {
        var className = Name(domain);

        Dictionary<string, List<TextEntry>>? read;
        string? readProblem;
        if (baseJson is not null)
            (read, readProblem) = TextFile.Read(baseJson, skipInvalid: true);
        else
            (read, readProblem) = (null, null);
        if (readProblem is not null)
            return (null, $"Text/en.json is not valid: {readProblem}");
        // A null JSON or a domain missing from it gives a class with an empty key table and no
        // members.
        var entries = (read is not null ? read.GetValueOrDefault(domain) : null) ?? [];

        var source = new StringBuilder();
        source.Append(
            $$"""
              #nullable enable

              namespace {{ns}};

              public static class {{className}}
              {
                  private static readonly global::Torridor.Data.Localization.TextKeys _keys = new("{{domain}}",
                  [

              """);
        foreach (var entry in entries)
            source.Append($"        \"{entry.Key}\",\n");
        source.Append(
            """
                ]);


            """);

        var members = new HashSet<string>(StringComparer.Ordinal);
        // The index written into each member is the entry's position in `_keys`, so this loop must
        // walk the same list, in the same order, as the key table above.
        for (var index = 0; index < entries.Count; index++)
        {
            var entry = entries[index];
            // An upper case first letter keeps keys from colliding with `_keys`; C# forbids a
            // member named like its class, and object's members would be hidden.
            if (!LocalText.IsIdentifier(entry.Key) ||
                !char.IsUpper(entry.Key[0]) ||
                entry.Key == className ||
                entry.Key is nameof(Equals) or nameof(ReferenceEquals) or nameof(ToString) or nameof(GetHashCode)
                    or nameof(GetType) or nameof(MemberwiseClone))
                return (null,
                    $"'{entry.Key}' in Text/en.json is not a valid key: a key starts " +
                    $"with an upper case letter, has only letters, digits and '_', and is not '{className}' or a " +
                    "member of object.");
            if (!members.Add(entry.Key))
                return (null, $"'{entry.Key}' is in Text/en.json twice.");

            var (names, counting) = LocalText.PlaceholdersOf(entry);
            if (names is null)
                return (null, counting);
            // Placeholders become parameters, and a parameter named `_keys` would shadow the
            // static field the member body reads.
            if (names.Contains("_keys"))
                return (null,
                    $"'{entry.Key}' in Text/en.json has a placeholder named '" +
                    "_keys', which the generated class uses itself.");

            // For a counted entry the first placeholder becomes the `int` count and is left out of
            // the values: placeholders [count, name] give "int @count, object? @name" and values
            // "@name".
            var parameters = string.Join(", ",
                names.Select((x, at) => at == 0 && entry.Other is not null ? "int @" + x : "object? @" + x));
            var values = string.Join(", ", names.Skip(entry.Other is not null ? 1 : 0).Select(x => "@" + x));
            var arguments = values.Length == 0 ? "" : ", new object?[] { " + values + " }";

            // Four shapes: no placeholders gives a property; a counted entry calls `OfCount` with
            // the rest in an array; up to three placeholders pass inline, as [a, b] gives
            // new(_keys, 5, 2, @a, @b); more go in an array.
            if (names.Count == 0)
                source.Append($"    public static {TextType} {entry.Key} => new(_keys, {index});\n");
            else if (entry.Other is not null)
                source.Append($"    public static {TextType} {entry.Key}({parameters}) => {TextType}.OfCount(_keys, {index}, @count{arguments});\n");
            else if (names.Count <= 3)
                source.Append($"    public static {TextType} {entry.Key}({parameters}) => new(_keys, {index}, {names.Count}, {values});\n");
            else
                source.Append($"    public static {TextType} {entry.Key}({parameters}) => new(_keys, {index}{arguments});\n");
        }

        source.Append("}\n");
        return (source.ToString(), null);
    }
}
