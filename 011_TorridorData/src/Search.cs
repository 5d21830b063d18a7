using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;

namespace Torridor.Data;

/// <summary>A field type's search condition: which values of the field match.</summary>
public interface ISearchFilter;

/// <summary>A field type a query can search, through a filter of its own type.</summary>
public interface ISearchableFieldType
{
    /// <summary>Creates a filter with the default criterion.</summary>
    /// <returns>The filter.</returns>
    ISearchFilter CreateDefaultFilter();

    /// <summary>Gets the type of the filter this field type is searched with.</summary>
    Type FilterType { get; }

    /// <summary>Checks a stored value against a filter.</summary>
    /// <param name="filter">Is the filter, of <see cref="FilterType"/>.</param>
    /// <param name="value">Is the stored value, empty when the field is unset.</param>
    /// <returns>True when it satisfies the criterion.</returns>
    bool Match(ISearchFilter filter, ReadOnlySpan<byte> value);

    /// <summary>Reads a filter of <see cref="FilterType"/> from JSON.</summary>
    /// <param name="json">Is the JSON text.</param>
    /// <returns>The filter.</returns>
    public ISearchFilter ReadFilter(ReadOnlySpan<byte> json)
    {
        // Uses the same options as the schema below, so the JSON names a client writes match the
        // ones the schema lists.
        return (ISearchFilter)JsonSerializer.Deserialize(json, FilterType, QueryJson.Options)!;
    }

    /// <summary>Gets the JSON schema of <see cref="FilterType"/>.</summary>
    /// <returns>The schema.</returns>
    public JsonObject FilterSchema()
    {
        return JsonSchemas.For(FilterType, QueryJson.Options);
    }
}

/// <summary>Matches the field's text as the app shows it, ignoring case.</summary>
[Description("Matches the field's text as the app shows it, ignoring case.")]
public sealed class StringSearchFilter : ISearchFilter
{
    /// <summary>Substring: contains the value. Exact: is the value. Prefix: starts with it.
    /// Postfix: ends with it. Fuzzy: shares at least fuzzyCutoff of the value's three-letter
    /// groups.</summary>
    [Description("Substring: contains the value. Exact: is the value. Prefix: starts with it. Postfix: ends with it. Fuzzy: shares at least fuzzyCutoff of the value's three-letter groups.")]
    public StringMatchType Type;

    /// <summary>The text to look for. Empty matches everything.</summary>
    [Description("The text to look for. Empty matches everything.")]
    public string Value = "";

    /// <summary>For Fuzzy, the share of the value's three-letter groups that must occur, from 0 to 1.</summary>
    [Description("For Fuzzy, the share of the value's three-letter groups that must occur, from 0 to 1.")]
    public float FuzzyCutoff = 0.5f;

    /// <summary>Checks text, compared as the app shows it, ignoring case.</summary>
    /// <param name="text">Is the text as the app shows it.</param>
    /// <returns>True when it satisfies the criterion.</returns>
    public bool Matches(ReadOnlySpan<char> text)
    {
        switch (Type)
        {
            case StringMatchType.Substring:
                return text.Contains(Value, StringComparison.OrdinalIgnoreCase);
            case StringMatchType.Exact:
                return text.Equals(Value, StringComparison.OrdinalIgnoreCase);
            case StringMatchType.Prefix:
                return text.StartsWith(Value, StringComparison.OrdinalIgnoreCase);
            case StringMatchType.Postfix:
                return text.EndsWith(Value, StringComparison.OrdinalIgnoreCase);
            case StringMatchType.Fuzzy:
                return FuzzyMatches(text);
            default:
                // An operator outside the enum, for example one read from JSON as a number, throws
                // here.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>Checks the share of the value's three-letter groups the text holds.</summary>
    /// <param name="text">Is the text as the app shows it.</param>
    /// <returns>True when the share is at least the cutoff.</returns>
    private bool FuzzyMatches(ReadOnlySpan<char> text)
    {
        // Values shorter than three letters have no three-letter groups, so they fall back to a
        // substring match. This also keeps the division below from dividing by zero.
        if (Value.Length < 3)
        {
            return text.Contains(Value, StringComparison.OrdinalIgnoreCase);
        }
        var hits = 0;
        // Groups overlap and are taken at every offset, so a repeated group is counted once per
        // occurrence in the value.
        for (var i = 0; i + 3 <= Value.Length; i++)
        {
            if (text.Contains(Value.AsSpan(i, 3), StringComparison.OrdinalIgnoreCase))
            {
                hits++;
            }
        }
        // A value of length n has n - 2 groups. For example, "hello" has hel, ell and llo; if the
        // text holds two of them, 2 / 3 ≈ 0.67, which passes the default cutoff of 0.5.
        return (float)hits / (Value.Length - 2) >= FuzzyCutoff;
    }
}

/// <summary>A field type a query can search a string of, matched as the app shows the value.</summary>
public sealed class ConvertToStringSearch : ISearchableFieldType
{
    /// <summary>The field type whose display string a criterion reads.</summary>
    private readonly IFieldType fieldType;

    public ConvertToStringSearch(IFieldType fieldType)
    {
        this.fieldType = fieldType;
    }

    /// <inheritdoc />
    public ISearchFilter CreateDefaultFilter()
    {
        return new StringSearchFilter();
    }

    /// <inheritdoc />
    public Type FilterType => typeof(StringSearchFilter);

    /// <inheritdoc />
    public bool Match(ISearchFilter filter, ReadOnlySpan<byte> value)
    {
        // An empty value means the field is unset and is matched as empty text. It then passes
        // only criteria an empty string satisfies, such as any type with an empty Value.
        var text = value.Length == 0 ? "" : fieldType.ConvertToString(value);
        return ((StringSearchFilter)filter).Matches(text);
    }
}

/// <summary>Compares the field's value, written like the value itself. An unset field compares as the
/// empty value.</summary>
[Description("Compares the field's value, written like the value itself. An unset field compares as the empty value.")]
public sealed class RangeSearchFilter<T> : ISearchFilter where T : unmanaged, IComparable<T>
{
    /// <summary>Equal: is from. Between: from and to, both included. AtLeast: from or more. AtMost: from
    /// or less.</summary>
    [Description("Equal: is from. Between: from and to, both included. AtLeast: from or more. AtMost: from or less.")]
    public RangeOperator Operator;

    /// <summary>Is the start of the range.</summary>
    public T From;

    /// <summary>Only used by Between.</summary>
    [Description("Only used by Between.")]
    public T To;

    /// <summary>Checks a value against the criterion.</summary>
    /// <param name="value">Is the field's value.</param>
    /// <returns>True when it satisfies the criterion.</returns>
    public bool Matches(T value)
    {
        switch (Operator)
        {
            case RangeOperator.Equal:
                return value.CompareTo(From) == 0;
            case RangeOperator.Between:
                // When From is greater than To, no value can pass.
                return value.CompareTo(From) >= 0 && value.CompareTo(To) <= 0;
            case RangeOperator.AtLeast:
                return value.CompareTo(From) >= 0;
            case RangeOperator.AtMost:
                // AtMost also compares against From; To is read only by Between.
                return value.CompareTo(From) <= 0;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}

/// <summary>A field type a query can search by a range of its own value.</summary>
/// <typeparam name="T">Is the field's own type.</typeparam>
public interface IRangeSearchableFieldType<T> : ISearchableFieldType where T : unmanaged, IComparable<T>
{
    /// <inheritdoc />
    ISearchFilter ISearchableFieldType.CreateDefaultFilter()
    {
        return new RangeSearchFilter<T>();
    }

    /// <inheritdoc />
    Type ISearchableFieldType.FilterType => typeof(RangeSearchFilter<T>);

    /// <inheritdoc />
    bool ISearchableFieldType.Match(ISearchFilter filter, ReadOnlySpan<byte> value)
    {
        var rangeFilter = (RangeSearchFilter<T>)filter;
        // An unset field reads as default(T), so AtMost with From = 5 on an int matches every
        // unset record. MemoryMarshal.Read throws when a non-empty value is shorter than T.
        var read = value.Length == 0 ? default(T) : MemoryMarshal.Read<T>(value);
        return rangeFilter.Matches(read);
    }
}

/// <summary>Matches the flag being set or not. An unset field is false.</summary>
[Description("Matches the flag being set or not. An unset field is false.")]
public sealed class BooleanSearchFilter : ISearchFilter
{
    /// <summary>Is whether the flag is being searched as set.</summary>
    public bool Value = true;
}
