namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A uri's query string, read from its raw text.  Uri itself never gets this: it is handed
/// its own normalized text, everywhere it is built, so every parse of anything we wrote is
/// hostile.  A key may repeat; Get returns the first.
/// </summary>
public readonly struct UriParameters
{
    private readonly string _query;

    private UriParameters(string query)
    {
        _query = query;
    }

    public static UriParameters Of(string uri)
    {
        // Only the first '?' splits; any later '?' stays inside the query text.
        var at = uri.IndexOf('?');

        // A uri with nothing after '?' yields an empty query, which IsEmpty treats like no query.
        return new UriParameters(at < 0 ? "" : uri[(at + 1)..]);
    }

    /// <summary>The uri with its query string removed.</summary>
    public static string Strip(string uri)
    {
        var at = uri.IndexOf('?');

        return at < 0 ? uri : uri[..at];
    }

    /// <summary>The uri with these parameters appended; nothing to add leaves the uri alone.</summary>
    public static string Append(string uri, UriParameters parameters)
    {
        if (parameters.IsEmpty)
            return uri;

        // The stored query is appended raw, already escaped, so it must not be escaped again.
        return uri + (uri.Contains('?') ? '&' : '?') + parameters._query;
    }

    public bool IsEmpty => string.IsNullOrEmpty(_query);

    /// <summary>The first value bound to the key, unescaped; null when it isn't there.</summary>
    public string? Get(string name)
    {
        foreach (var (key, value) in Pairs())
            if (key == name)
                return value;

        return null;
    }

    /// <summary>Every parameter in order, unescaped; a parameter without a value maps to "".</summary>
    public (string Name, string Value)[] Pairs()
    {
        // Empty segments from "&&" or a trailing '&' are dropped, so "a=1&&b" gives two pairs.
        var parts = (_query ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries);
        var pairs = new (string, string)[parts.Length];

        for (var i = 0; i < parts.Length; i++)
        {
            var part = parts[i];
            // Only the first '=' splits, so "k=a=b" binds "a=b" to k.
            var at = part.IndexOf('=');

            pairs[i] = at < 0
                ? (Uri.UnescapeDataString(part), "")
                : (Uri.UnescapeDataString(part[..at]), Uri.UnescapeDataString(part[(at + 1)..]));
        }

        return pairs;
    }

    /// <summary>True and the value when the key holds a guid; false on a missing or malformed one.</summary>
    public bool TryGetGuid(string name, out Guid value)
        => Guid.TryParse(Get(name), out value);
}
