using MessagePack;

namespace Torridor.Data.Localization;

/// <summary>A piece of the program's language, set with its values the way a string formatting call does: by number.</summary>
[MessagePackObject]
public readonly struct Text
{
    private const int Plain = 0;
    private const int InArray = 4;
    private const int Counted = 5;
    private const int CountedInArray = 6;

    private readonly TextKeys? _keys;
    private readonly int _index;
    private readonly int _shape;
    private readonly int _count;
    private readonly object? _a0, _a1, _a2;

    public Text(TextKeys keys, int index, int length = Plain, object? a0 = null, object? a1 = null, object? a2 = null)
    {
        _keys = keys;
        _index = index;
        _shape = length;
        _a0 = a0;
        _a1 = a1;
        _a2 = a2;
    }

    public Text(TextKeys keys, int index, object?[] arguments)
    {
        _keys = keys;
        _index = index;
        _shape = arguments.Length is 0 ? Plain : InArray;
        _a0 = arguments;
    }

    private Text(TextKeys keys, int index, int count, object?[]? others)
    {
        _keys = keys;
        _index = index;
        _shape = others is { Length: > 0 } ? CountedInArray : Counted;
        _count = count;
        _a0 = others;
    }

    /// <summary>A text as it comes over the wire: its identity, looked up in the loaded texts, and its arguments.</summary>
    public Text(string id, string[] arguments) : this(new TextKeys(id, false), 0, arguments)
    {
    }

    /// <summary>A text counted by the given number, with its other arguments.</summary>
    public static Text OfCount(TextKeys keys, int index, int count, object?[]? others = null) => new(keys, index, count, others);

    /// <summary>Text the program has already worked out in its own language, shown verbatim in every language.</summary>
    public static Text Literal(string text) => new(new(text, true), 0);

    /// <summary>The text's identity, for the translation tool and for locating a text to change, or the empty identity when the text has none.</summary>
    [Key(0)]
    public string Id => _keys?.IdOf(_index) ?? "";

    /// <summary>The arguments as invariant strings, a counted text's count first: the form they take on the wire.</summary>
    [Key(1)]
    public string[] Arguments =>
        [.. (_shape >= Counted ? [_count, .. Others()] : Others()).Select(x => Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture) ?? "")];

    /// <summary>This text with the placeholder set to the value; unchanged when the text does not use the name.</summary>
    public Text With(string placeholder, object value)
    {
        var text = _keys?.Find(_index);
        if (text is null)
            return this;

        // A counted text holds the count apart from its other arguments, so the placeholder's
        // position is shifted down by one to index into those others.
        var at = Array.IndexOf(text.Placeholders, placeholder) - (_shape >= Counted ? 1 : 0);
        if (at < 0)
            return this;

        var others = Others();
        // The array grows to the placeholder's position, leaving any gaps before it null.
        var arguments = new object?[Math.Max(others.Length, at + 1)];
        others.CopyTo(arguments, 0);
        arguments[at] = value;
        return _shape < Counted ? new(_keys!, _index, arguments) : new(_keys!, _index, _count, arguments);
    }

    /// <summary>The text of a key it names from a table that is not the program's own.</summary>
    public Text In(TextTable table) => _keys is null ? this : _shape >= Counted ? new(new(Id, table), 0, _count, [.. Others()]) : new(new(Id, table), 0, [.. Others()]);

    public override string ToString()
    {
        if (_keys is null)
            return "";

        // The shapes 1 to 3 are the argument counts of the first constructor; 0 means no
        // arguments.
        if (_shape is Plain)
            return _keys.Plain(_index);

        // Up to three arguments are formatted directly when the keys give a composite for that
        // count; otherwise the general path below is taken.
        if (_shape <= 3 && _keys.Composite(_index, _shape) is { } composite)
            return _shape switch
            {
                1 => string.Format(Loc.Culture, composite, _a0),
                2 => string.Format(Loc.Culture, composite, _a0, _a1),
                _ => string.Format(Loc.Culture, composite, _a0, _a1, _a2),
            };

        // A counted text without other arguments may already have a result for its count.
        if (_shape is Counted && _keys.CountOnly(_index, _count) is { } counted)
            return counted;

        return FormattedOrTemplate(_keys);
    }

    private string Formatted(TextKeys keys)
    {
        var text = keys.One(_index);
        var placeholders = keys.Placeholders(_index);
        if (placeholders <= 0 && !keys.IsCount(_index))
            return Unformatted(text);

        if (keys.IsCount(_index))
        {
            var others = Others();
            var count = _count;
            // An uncounted shape passed to a counted key takes its count from the first argument,
            // read as an invariant integer string; anything else counts as 0.
            if (_shape < Counted)
            {
                count = others.Length is not 0 && int.TryParse(others[0] as string, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : 0;
                others = others.Length is 0 ? others : others[1..];
            }

            // Only a count of exactly 1 uses the "one" text; 0 and every other number use "other".
            return string.Format(Loc.Culture, count is 1 ? text : keys.Other(_index), Padded([count, .. others], placeholders));
        }

        // Missing arguments are padded with nulls so a short argument list formats with empty gaps
        // instead of throwing.
        return string.Format(Loc.Culture, text, Padded(_shape >= Counted ? [_count, .. Others()] : Others(), placeholders));
    }

    /// <summary>What the arguments make of the text, or the text with its arguments listed when they do not fit what it takes.</summary>
    private string FormattedOrTemplate(TextKeys keys)
    {
        try
        {
            return Formatted(keys);
        }
        catch (FormatException)
        {
            // A format that still throws shows the raw text with its arguments listed, so the text
            // is never lost.
            return Unformatted(keys.One(_index));
        }
    }

    /// <summary>The text followed by its arguments in parentheses.</summary>
    private string Unformatted(string text) => text + "(" + string.Join(", ", Others()) + ")";

    /// <summary>The arguments besides the count.</summary>
    private object?[] Others() => _shape switch
    {
        InArray or CountedInArray => (object?[])_a0!,
        1 => [_a0],
        2 => [_a0, _a1],
        3 => [_a0, _a1, _a2],
        _ => [],
    };

    /// <summary>The arguments, padded with nulls up to the given count.</summary>
    private static object?[] Padded(object?[] arguments, int count) => arguments.Length >= count ? arguments : arguments.Concat(new object?[count - arguments.Length]).ToArray();

    public static implicit operator string(Text text) => text.ToString();
}
