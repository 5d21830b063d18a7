namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// The server's web links, the only shapes either side builds or believes: projects live
/// under /p/{project id}/{project relative path}.  Frames browse ready-made full links;
/// the client turns them into the torridor://open hand-off and back, so wherever a surface is
/// cannot disagree with what the client understands.
/// </summary>
public static class WebLink
{
    /// <summary>The full link to a project's relative path, from the server's own host root.</summary>
    public static string Full(Uri server, Guid projectId, string relative)
        => server.GetLeftPart(UriPartial.Authority) + ServerRelative(projectId, relative);

    /// <summary>The server-relative link; the path part is the index key, so it must stay free of query strings.</summary>
    public static string ServerRelative(Guid projectId, string relative)
        => $"/p/{projectId}/{relative}";

    /// <summary>The link as one torridor:// uri; everything after the url parameter is part of that link.</summary>
    public static string HandOff(string link)
        => "torridor://open?url=" + Uri.EscapeDataString(link);

    /// <summary>The web link behind a hand-off uri; null for anything else, even a malformed torridor uri.</summary>
    public static string? FromHandOff(string handOff)
        => Uri.TryCreate(handOff, UriKind.Absolute, out var uri)
            && uri.Scheme == "torridor"
            && uri.Host == "open"
            && uri.AbsolutePath is "" or "/"
            && uri.Query.StartsWith("?url=", StringComparison.Ordinal)
            ? Uri.UnescapeDataString(uri.Query["?url=".Length..])
            : null;

    /// <summary>
    /// The project and project relative path of a full or server-relative link; null on
    /// anything outside /p/.  A link to the project itself has a path of null.
    /// </summary>
    public static (Guid ProjectId, string? Relative)? Parse(string link)
    {
        ReadOnlySpan<char> rest = link;

        if (rest.StartsWith("https://".AsSpan(), StringComparison.OrdinalIgnoreCase)
            || rest.StartsWith("http://".AsSpan(), StringComparison.OrdinalIgnoreCase))
        {
            // The scheme was matched case-insensitively above, so the separator is searched rather
            // than assumed at a fixed offset.
            var scheme = rest.IndexOf("://".AsSpan());
            var authority = rest[(scheme + 3)..];
            var slash = authority.IndexOf('/');

            if (slash < 0)
                return null;

            rest = authority[slash..];
        }

        if (!rest.StartsWith("/p/".AsSpan()))
            return null;

        var path = rest[3..];
        // Stopping at '?' too keeps a query string out of the id, as in "/p/{id}?x=1".
        var sep = path.IndexOfAny(['/', '?']);
        var idText = sep < 0 ? path : path[..sep];

        if (!Guid.TryParse(idText, out var id))
            return null;

        // "/p/{id}", "/p/{id}/" and "/p/{id}?..." all address the project itself and give a null
        // path.
        if (sep < 0 || path[sep] == '?' || sep + 1 == path.Length)
            return (id, null);

        // The relative path keeps any query string that follows it, e.g. "a/b?x=1" stays whole.
        return (id, path[(sep + 1)..].ToString());
    }
}
