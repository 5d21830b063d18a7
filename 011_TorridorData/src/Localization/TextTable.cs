using System.Collections.Frozen;

namespace Torridor.Data.Localization {
    /// <summary>One loaded text version, the texts in its texts files merged chain link by chain link.</summary>
    public sealed class TextTable {
        /// <summary>
        /// Lets Find look up a span without allocating a string.
        /// </summary>
        private readonly FrozenDictionary<string, LocalText>.AlternateLookup<ReadOnlySpan<char>> _texts;

        private TextTable(string[] chain, FrozenDictionary<string, LocalText> texts) {
            Chain = chain;
            _texts = texts.GetAlternateLookup<ReadOnlySpan<char>>();
        }

        /// <summary>The IETF BCP 47 chain of the version, from the full tag down to its primary subtag, each link dropping
        /// the part after the last hyphen-minus of the one before.</summary>
        public string[] Chain { get; }

        /// <summary>Merges <paramref name="files"/> over the <paramref name="language"/> chain, nearer link over its
        /// ancestors, with English filling what those leave out, and validates each merged text against the
        /// text of its context in English.</summary>
        /// <remarks>A text file of a link the <paramref name="files"/> do not have is taken to be empty.</remarks>
        public static TextTable Build(string language, IEnumerable<TextSourceFile> files) {
            // "de-CH-1901" gives de-CH-1901, de-CH, de; an empty tag gives an empty chain.
            var chain = ChainOf(language);
            // The pseudo-locale is told apart for the validation of its texts.
            bool pseudo = string.Equals(language, "qps-ploc", StringComparison.OrdinalIgnoreCase);
            var sources = new List<(string Language, Dictionary<string, List<TextEntry>> Texts)>();
            foreach (var file in files) {
                // A file that fails to read is logged and skipped, so its link counts as empty.
                var (texts, problem) = TextFile.Read(file.Json, true);
                if (texts != null)
                    sources.Add((file.Language, texts));
                else
                    Torridor.Diagnostics.Logging.Log(Torridor.Diagnostics.LogFlags.Error, $"A {file.Language} text file is not valid: {problem}");
            }
            // Reversed so that the primary subtag merges first and each nearer link overwrites it.
            var merged = Merge(sources, chain.Reverse());
            var base_ = new Dictionary<string, LocalText>(StringComparer.Ordinal);
            // Only keys that English has reach the table. A key found only in the chain is
            // dropped, and an English key the chain lacks is validated against null.
            foreach (var (context, english) in Merge(sources, new[] { "en" })) {
                var others = merged.GetValueOrDefault(context);
                foreach (var source in english.Values) {
                    // A text that fails validation is logged and left out, so Find returns null
                    // for its id.
                    var (text, problem) = LocalText.Create(source, others != null && others.TryGetValue(source.Key, out var other) ? other : null, pseudo);
                    if (text != null)
                        base_[context + '.' + source.Key] = text;
                    else
                        Torridor.Diagnostics.Logging.Log(Torridor.Diagnostics.LogFlags.Error, $"A base text of {context} is not valid: {problem}");
                }
            }
            return new TextTable(chain, base_.ToFrozenDictionary(StringComparer.Ordinal));
        }

        /// <summary>
        /// Later languages overwrite earlier ones per context and key. Files of one language,
        /// matched ignoring case, apply in list order, and within one list the last entry of a key
        /// wins.
        /// </summary>
        private static Dictionary<string, Dictionary<string, TextEntry>> Merge(List<(string Language, Dictionary<string, List<TextEntry>> Texts)> files, IEnumerable<string> languages) {
            var merged = new Dictionary<string, Dictionary<string, TextEntry>>(StringComparer.Ordinal);
            foreach (string language in languages)
                foreach (var (name, texts) in files)
                    if (string.Equals(name, language, StringComparison.OrdinalIgnoreCase))
                        foreach (var (context, entries) in texts) {
                            if (!merged.TryGetValue(context, out var byKey))
                                merged[context] = byKey = new Dictionary<string, TextEntry>(StringComparer.Ordinal);
                            foreach (var entry in entries)
                                byKey[entry.Key] = entry;
                        }
            return merged;
        }

        private static string[] ChainOf(string language) {
            var chain = new List<string>();
            // Each step cuts at the last hyphen-minus before the current end; a hyphen-minus at
            // position 0, or none at all, ends the chain.
            for (int index = language.Length; index > 0; index = language.LastIndexOf('-', index - 1))
                chain.Add(language[..index]);
            return chain.ToArray();
        }

        /// <summary>The <see cref="LocalText"/> of the text of id <paramref name="id"/>, the English one if this version does
        /// not have it.</summary>
        internal LocalText Find(ReadOnlySpan<char> id) => _texts.TryGetValue(id, out var text) ? text : null;
    }
}
