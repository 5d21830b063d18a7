using System;

namespace Torridor.BaseModel;

/// <summary>
/// Gives an order to things that have none of their own — a tree of objects, whose children are to be shown in a stable order, and ideally in
/// one somebody chose.
/// </summary>
/// <remarks>
/// <para>
/// Each thing is given a <see cref="string"/> that orders before the strings of the things it goes between and after those it goes after. The
/// strings are base-26 over the lowercase letters, so string order is that alphabetical order, which the database compares as raw bytes — and a
/// string is only ASCII.
/// </para>
/// <para>
/// Between any two strings another can fall, and past either end of any one, so adding or moving a thing only ever writes the one thing.
/// </para>
/// </remarks>
internal static class TreePositions
{
    private const char Zero = 'a';
    private const int Base = 26;

    /// <summary>
    /// Assigns <paramref name="count"/> positions ordering in the order given.
    /// </summary>
    public static string[] Sequence(int count)
    {
        // Each position goes after the previous with nothing above it, so the first is "n", then
        // "t", "w", "y", "z", "zn".
        var result = new string[count];
        string? before = null;
        for (var i = 0; i < count; i++)
        {
            result[i] = before = Between(before, null);
        }

        return result;
    }

    /// <summary>
    /// A position after <paramref name="before"/> and before <paramref name="after"/>; either <see langword="null"/> means nothing at that end.
    /// </summary>
    public static string Between(string? before, string? after)
    {
        // A null start is treated as the empty string, which orders before any position.
        before ??= "";
        if (string.IsNullOrEmpty(after))
        {
            after = null;
        }
        else if (string.CompareOrdinal(before, after) >= 0)
        {
            // Equal or reversed ends have no position between them.
            throw new ArgumentException($"'{before}' is not before '{after}'.");
        }

        return Midpoint(before, after);
    }

    /// <summary>
    /// A position after <paramref name="a"/> and, when given, before <paramref name="b"/>, kept as short as the gap allows.
    /// </summary>
    private static string Midpoint(string a, string? b)
    {
        // Where both ends share a leading run, the position shares it too.
        if (b is not null)
        {
            var i = 0;
            // Missing characters of the lower end count as 'a', the digit zero; the upper end's
            // last character is never taken into the shared run.
            while (i < b.Length - 1 && (i < a.Length ? a[i] : 'a') == b[i])
            {
                i++;
            }

            if (i > 0)
            {
                return b[..i] + Midpoint(i < a.Length ? a[i..] : "", b[i..]);
            }
        }

        // An empty lower end counts as zero, a missing upper end as one past 'z'.
        var x = a.Length > 0 ? a[0] - 'a' : 0;
        var y = b is not null ? b[0] - 'a' : Base;
        if (y - x > 1)
        {
            // Example: between "c" and "g" this gives "e"; with no upper end after "c" it gives
            // "n".
            return ((char)('a' + (x + y) / 2)).ToString();
        }

        // No letter fits between the first letters: take the other end's first letter when it is longer, and otherwise this end's first
        // letter followed by a position after the rest.
        if (b is not null && b.Length > 1)
        {
            // Example: between "b" and "ca" no letter fits, so "c" itself is used, which orders
            // below "ca".
            return b[..1];
        }

        // Example: between "b" and "c" this gives "b" plus a position after nothing, "bn".
        return (char)('a' + x) + Midpoint(a.Length > 0 ? a[1..] : "", null);
    }
}
