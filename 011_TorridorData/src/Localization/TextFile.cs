using System.Text.Json;

namespace Torridor.Data.Localization;

public readonly record struct TextEntry(string Key, string Text, string? Other = null);

/// <summary>The raw contents of one text file.</summary>
public readonly record struct TextSourceFile(string Language, string Json);

/// <summary>A language's text files.</summary>
public static class TextFile
{
    /// <summary>The folder of the text files, beside the program.</summary>
    public const string Folder = "Text";

    /// <summary>The language the program's own texts are written in.</summary>
    public const string BaseLanguage = "en";

    /// <summary>The language a text file is for, taken from its name, if it is a text file.</summary>
    public static string? LanguageOf(string fileName) => fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? fileName[..^".json".Length] : null;

    /// <summary>The domains of a text file and their texts, in the order the file has them, or the mistake in them.</summary>
    public static (Dictionary<string, List<TextEntry>>? Domains, string? Problem) Read(string json, bool skipInvalid = false)
    {
        var domains = new Dictionary<string, List<TextEntry>>(StringComparer.Ordinal);
        // Comments and trailing commas are allowed so translators can annotate and edit files by
        // hand.
        var (document, problem) = SafeJson.ParseDocument(json, new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        if (document is null)
            return (null, problem!);

        using (document)
        {
            // A file that is not an object, or has no "text" property, reads as no domains rather
            // than as a mistake.
            if (document.RootElement.ValueKind is not JsonValueKind.Object || !document.RootElement.TryGetProperty("text", out var domain))
                return (domains, null);

            if (domain.ValueKind is not JsonValueKind.Object)
                return (null, "\"text\" must be an object of domains.");

            foreach (var property in domain.EnumerateObject())
            {
                if (property.Value.ValueKind is not JsonValueKind.Object)
                    return (null, "The domain '" + property.Name + "' must be an object of texts.");

                var texts = new List<TextEntry>();
                // A text is a string, or an object with string "one" and "other"; an object
                // missing either is invalid.
                foreach (var text in property.Value.EnumerateObject())
                    if (text.Value.ValueKind is JsonValueKind.String)
                        texts.Add(new(text.Name, text.Value.GetString()!));
                    else if (text.Value is { ValueKind: JsonValueKind.Object } && text.Value.TryGetProperty("one", out var one) && one.ValueKind is JsonValueKind.String
                             && text.Value.TryGetProperty("other", out var other) && other.ValueKind is JsonValueKind.String)
                        texts.Add(new(text.Name, one.GetString()!, other.GetString()));
                    else if (!skipInvalid)
                        return (null, $"'{text.Name}' in '{property.Name}' must be a text or an object with the texts \"one\" and \"other\".");

                // A repeated domain name keeps only the last one read.
                domains[property.Name] = texts;
            }

            return (domains, null);
        }
    }

    /// <summary>The contents of the base language's file among the given ones.</summary>
    public static string? BaseOf(IEnumerable<(string Name, string Json)> files) => files.Where(x => string.Equals(LanguageOf(x.Name), BaseLanguage, StringComparison.OrdinalIgnoreCase)).Select(x => x.Json).FirstOrDefault();

    /// <summary>The keys in the language of a domain's base file the language's file leaves out, and the ones it has that the base file does not, or why a file cannot be read.</summary>
    public static (string[] Untranslated, string[] Unknown, string? Problem) Compare(string? baseJson, string json, string domain)
    {
        // Without a base file every key of the language's file counts as unknown.
        var (baseDomains, baseProblem) = baseJson is null ? ((Dictionary<string, List<TextEntry>>?)null, (string?)null) : Read(baseJson);
        var (texts, problem) = Read(json);

        // A problem in the base file is reported ahead of one in the language's file.
        if (baseProblem is not null || problem is not null)
            return ([], [], baseProblem ?? problem);

        var keys = baseDomains is not null && baseDomains.GetValueOrDefault(domain) is { } baseTexts ? baseTexts.Select(x => x.Key).ToHashSet(StringComparer.Ordinal) : [];
        var translated = texts!.GetValueOrDefault(domain) is { } translatedTexts ? translatedTexts.Select(x => x.Key).ToHashSet(StringComparer.Ordinal) : [];
        // Both lists are sorted ordinally so the output is the same whatever order the files list
        // their keys in.
        return (keys.Where(x => !translated.Contains(x)).Order(StringComparer.Ordinal).ToArray(), translated.Where(x => !keys.Contains(x)).Order(StringComparer.Ordinal).ToArray(), null);
    }
}
