using System.Collections.Frozen;

namespace Torridor.Data.Localization {
    /// <summary>One exporting component's keys from one text domain, bound once and resolved to the loaded text only when the
    /// loaded texts change.</summary>
    public sealed class TextKeys {
        // Counts up to this many have a per-count format cache.
        private const int SmallCounts = 128;
        // Larger counts are cached per key in this many slots, chosen by the low bits of the number.
        private const int LargeCounts = 16;
        /// <summary>
        /// Placeholder count of an id-bound text that is not found; -1 stays outside the 1 to 3
        /// that Formats fills.
        /// </summary>
        private static readonly int[] Unknown = [-1];
        /// <summary>
        /// One null row, so CountOnly at index 0 of an id-bound text finds no per-count cache and
        /// returns null.
        /// </summary>
        private static readonly string[][] NoSmallCounts = new string[1][];
        private static readonly LargeCount[][] NoLargeCounts = new LargeCount[1][];

        private readonly string _domain;
        private readonly string[] _keys;
        private readonly string _id;
        private readonly bool _literal;
        private readonly TextTable _table;
        private string[] _plain = [];
        private string[] _formats = [];
        private string[] _texts = [];
        private int[] _placeholders = [];
        private string[][] _smallCounts = [];
        private LargeCount[][] _largeCounts = [];
        /// <summary>
        /// Starts at -1 so that the first read of a table-bound text, whose version is 0, resolves.
        /// </summary>
        private int _version = -1;

        public TextKeys(string domain, string[] keys) {
            _domain = domain;
            _keys = keys;
        }

        /// <summary>Binds one id, shown as it is when <paramref name="literal"/> is set, else looked up in the loaded texts.</summary>
        internal TextKeys(string id, bool literal) {
            _domain = "";
            _keys = [];
            _id = id;
            _literal = literal;
        }

        /// <summary>Binds one existing text by id in the given table.</summary>
        internal TextKeys(string id, TextTable table) {
            _domain = "";
            _keys = [];
            _id = id;
            _table = table;
        }

        // A text bound to its own table never goes stale, so its version stays 0.
        private int Version => _table != null ? 0 : Loc.Version;

        /// <summary>The id of the key at <paramref name="index"/>.</summary>
        public string IdOf(int index) => _id ?? _domain + '.' + _keys[index];

        /// <summary>The text of the key at <paramref name="index"/>, or null if there is none.</summary>
        internal LocalText Find(int index) {
            if (_id != null) {
                if (_literal)
                    return null;
                return _table == null ? Loc.Find(_id) : _table.Find(_id);
            }
            return Loc.Find(_domain, _keys[index]);
        }

        internal string Plain(int index) {
            if (_version != Version)
                Resolve();
            return _plain[index];
        }

        internal string One(int index) {
            if (_version != Version)
                Resolve();
            // Two slots per key: the one form at index * 2, then the other form, which is null
            // when the text is not a count. Key 3 uses slots 6 and 7.
            return _texts[index * 2];
        }

        internal string Composite(int index, int placeholders) {
            if (_version != Version)
                Resolve();
            // Four slots per key, indexed by placeholder count; key 2 with two placeholders reads
            // slot 10. Any other count finds null.
            return _formats[index * 4 + placeholders];
        }

        /// <summary>
        /// Does not resolve, nor do Placeholders and IsCount: call them only after a resolving read
        /// at the current version.
        /// </summary>
        internal string Other(int index) => _texts[index * 2 + 1];

        internal int Placeholders(int index) => _placeholders[index];

        internal bool IsCount(int index) => _texts[index * 2 + 1] != null;

        /// <summary>
        /// Returns null unless the key is a count text with exactly one placeholder. A negative
        /// number turns into a large unsigned value, so it takes the large path.
        /// </summary>
        internal string CountOnly(int index, int number) {
            if (_version != Version)
                Resolve();
            var small = _smallCounts[index];
            if (small == null)
                return null;
            if ((uint)number < (uint)SmallCounts) {
                // Number 1 takes the one form and all others up to 127 the other form; each is
                // formatted once and kept until Resolve swaps the arrays.
                ref string slot = ref small[number];
                return slot ??= string.Format(Loc.Culture, _texts[number == 1 ? index * 2 : index * 2 + 1], number);
            }
            var large = _largeCounts[index] ??= new LargeCount[LargeCounts];
            // The low four bits pick the slot: 300 and 316 both go to slot 12 and evict each
            // other. Negative numbers also land in 0 to 15.
            int position = number & (LargeCounts - 1);
            var cached = large[position];
            // The slot is shared by many numbers, so the stored number must match.
            if (cached != null && cached.Number == number)
                return cached.Text;
            var text = string.Format(Loc.Culture, _texts[index * 2 + 1], number);
            // Number and text go in one immutable record, so a reader never pairs one number with
            // another number's text.
            large[position] = new LargeCount(number, text);
            return text;
        }

        private void Resolve() {
            // Taken before the texts are read, so a change during Resolve leaves the stored
            // version behind and the next read resolves again.
            int version = Version;
            if (_id != null) {
                var text = Find(0);
                _placeholders = text?.PlaceholderCount ?? Unknown;
                _smallCounts = NoSmallCounts;
                _largeCounts = NoLargeCounts;
                // A missing text shows its id, with no other form.
                _texts = text?.Texts ?? [_id, null];
                _plain = text?.Plain ?? [_id];
                _formats = Formats(1, _texts, _placeholders);
            }
            else {
                var plain = new string[_keys.Length];
                var texts = new string[_keys.Length * 2];
                var placeholders = new int[_keys.Length];
                var smallCounts = new string[_keys.Length][];
                for (int index = 0; index < _keys.Length; index++) {
                    var text = Find(index);
                    if (text == null) {
                        // A missing key shows its id, with no other form and placeholder count -1,
                        // so it gets no format and no per-count cache.
                        plain[index] = IdOf(index);
                        texts[index * 2] = plain[index];
                        placeholders[index] = -1;
                        continue;
                    }
                    plain[index] = text.Plain[0];
                    texts[index * 2] = text.One;
                    texts[index * 2 + 1] = text.Other;
                    placeholders[index] = text.Placeholders.Length;
                    // Only a count text whose single placeholder is the number gets the per-count
                    // cache.
                    if (text.Other != null && placeholders[index] == 1)
                        smallCounts[index] = new string[SmallCounts];
                }
                _placeholders = placeholders;
                _smallCounts = smallCounts;
                _largeCounts = new LargeCount[_keys.Length][];
                _texts = texts;
                _formats = Formats(_keys.Length, texts, placeholders);
                _plain = plain;
            }
            // Written last with release semantics, so a reader that sees the new version also sees
            // the arrays set above.
            Volatile.Write(ref _version, version);
        }

        // Holds, per key, its format for each number of placeholders, such that the components that bind this key need not
        // check what number of placeholders its text has at the time they are run.
        private static string[] Formats(int count, string[] texts, int[] placeholders) {
            var formats = new string[count * 4];
            for (int index = 0; index < count; index++) {
                int number = placeholders[index];
                // Count texts, and texts with a placeholder count outside one to three, leave all
                // four slots null.
                if (number is >= 1 and <= 3 && texts[index * 2 + 1] == null)
                    formats[index * 4 + placeholders[index]] = texts[index * 2];
            }
            return formats;
        }

        private sealed record LargeCount(int Number, string Text);
    }
}
