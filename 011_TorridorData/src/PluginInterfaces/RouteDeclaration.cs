using Torridor.Data.Model;
using System.Text;

namespace Torridor.Data.PluginInterfaces;

// A plugin declares where its parts are reached as templates; the first word is the answer's declared shape.

/// <summary>One segment of a parsed route template: literal text, or a parameter with its constraint - a GUID, an object, a type, or anything.</summary>
public readonly record struct RouteSegment(string Text, bool IsParameter, bool Optional, RouteParameterKind Kind);

/// <summary>
/// One declared route: the template, what kind of answer it declares, and its parsed segments. The segments are derived state and are not
/// serialized; <see cref="Match"/>, <see cref="ObjectOf"/> and the rest parse them from the template when needed.
/// </summary>
[MessagePack.MessagePackObject]
public sealed partial record RouteDeclaration
{
    private RouteSegment[]? _segments;

    /// <summary>The self-reference key the client's links render against.</summary>
    [MessagePack.Key(0)]
    public required string Key { get; init; }

    /// <summary>The declared template: the first word is the answer's shape, the rest is the path.</summary>
    [MessagePack.Key(1)]
    public required string Template { get; init; }

    /// <summary>Whatever the plugin wrote about the route when declaring it - empty when it didn't.</summary>
    [MessagePack.Key(2)]
    public string Description { get; init; } = "";

    /// <summary>True for routes that take any kind of id.</summary>
    [MessagePack.Key(3)]
    public bool AnyView { get; init; }

    // A derived value: parsed from the template on first use, and settable so a caller can hand in segments it already parsed.
    [MessagePack.IgnoreMember]
    public RouteSegment[] Segments
    {
        get => _segments ??= Parse(Template);
        init => _segments = value;
    }

    /// <summary>
    /// A declaration for a route the client derived from a href rather than had declared: the template stands for itself and is also the key,
    /// and the segments parse from it.
    /// </summary>
    public static RouteDeclaration Client(string template) => new() { Key = template, Template = template, Segments = Parse(template) };

    /// <summary>True when this declaration is for the route type T.</summary>
    public bool Is<T>() where T : IRoute => Template == RouteRecord.Of(typeof(T)).Template;

    /// <summary>This declaration with its key qualified under the plugin's own key.</summary>
    public RouteDeclaration Qualified(string modelKey) => this with { Key = QualifiedName.Qualify(Key, modelKey) };

    /// <summary>
    /// Matches a path against the segments: null when it doesn't match, otherwise the parameters' names and unescaped values. Literals compare
    /// ignoring case; a last parameter takes the rest of the path.
    /// </summary>
    public (string Name, string Value)[]? Match(string path, bool checkKinds = true)
    {
        List<(string Name, string Value)>? values = null;
        int start = 0;
        for (int i = 0; i < Segments.Length; i++)
        {
            RouteSegment segment = Segments[i];
            // Past the end of the path, an optional segment ends the match with what was found;
            // any other missing segment fails it.
            if (start > path.Length)
            {
                if (segment.Optional)
                {
                    break;
                }
                return null;
            }

            // Only a final parameter swallows the remaining slashes; every other segment stops at
            // the next '/', or at the end when there is none.
            int end = segment.IsParameter && i == Segments.Length - 1 ? path.Length : path.IndexOf('/', start);
            if (end < 0)
            {
                end = path.Length;
            }
            ReadOnlySpan<char> part = path.AsSpan(start, end - start);
            // Start moves past the separator, so after the last piece it is path.Length + 1; that
            // is how a fully used path is told apart from one with text left.
            start = end + 1;

            if (!segment.IsParameter)
            {
                if (!part.Equals(segment.Text.AsSpan(), StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            else
            {
                string value = Uri.UnescapeDataString(part);
                // An empty value is only accepted where the segment is optional; for "a/{id}" the
                // path "a/" yields id = "".
                if (value.Length == 0 && !segment.Optional)
                {
                    return null;
                }
                if (checkKinds && segment.Kind is RouteParameterKind.Guid or RouteParameterKind.Object or RouteParameterKind.Type)
                {
                    // Empty optional values skip the GUID check, so "a/" still matches a GUID
                    // parameter.
                    if (value.Length != 0 && !Guid.TryParse(value, out _))
                    {
                        return null;
                    }
                }
                values ??= [];
                values.Add((segment.Text, value));
            }
        }

        if (start <= path.Length)
        {
            // path left over after the last segment
            return null;
        }
        // A match with no parameters returns an empty array, keeping null for "no match" only.
        return values?.ToArray() ?? [];
    }

    /// <summary>The object a match points at: the first object parameter whose value is a GUID.</summary>
    public Guid? ObjectOf((string Name, string Value)[] values)
    {
        foreach (RouteSegment segment in Segments)
        {
            if (segment.Kind != RouteParameterKind.Object)
            {
                continue;
            }
            foreach ((string name, string value) in values)
            {
                // Values are matched by parameter name, so the order of the pairs doesn't matter;
                // a value that isn't a GUID is passed over.
                if (name == segment.Text && Guid.TryParse(value, out Guid id))
                {
                    return id;
                }
            }
        }
        return null;
    }

    /// <summary>Fills a template's parameters in order; an empty value leaves its segment out.</summary>
    public static string Link(string template, params ReadOnlySpan<string> values)
    {
        StringBuilder link = new(template.Length + 40);
        int next = 0;
        foreach (string part in template.Split('/', StringSplitOptions.None))
        {
            if (!part.StartsWith('{'))
            {
                link.Append(part).Append('/');
                continue;
            }
            // Values are used in order; once they run out, remaining parameters count as empty and
            // are left out.
            string value = next < values.Length ? values[next++] : "";
            if (value.Length != 0)
            {
                // Only %, ? and # are escaped: enough to keep the value inside the path, and '%'
                // goes first so the escapes added after aren't escaped again. A '/' in a value is
                // kept.
                link.Append(value.Replace("%", "%25").Replace("?", "%3F").Replace("#", "%23")).Append('/');
            }
        }
        // Drops the trailing '/' every appended part carries; an empty template gives an empty
        // string.
        return link.Length == 0 ? "" : link.ToString(0, link.Length - 1);
    }

    /// <summary>
    /// The segments of a template: literal text, or a parameter written <c>{name}</c>, with an
    /// optional <c>:guid</c>, <c>:object</c>, <c>:type</c> or <c>:query</c> kind (text without one)
    /// and a trailing <c>?</c> when it may be left out.
    /// </summary>
    public static RouteSegment[] Parse(string template)
    {
        List<RouteSegment> segments = [];
        foreach (string part in template.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!part.StartsWith('{') || !part.EndsWith('}'))
            {
                segments.Add(new RouteSegment(part, false, false, RouteParameterKind.Text));
                continue;
            }
            string inner = part[1..^1];
            bool optional = inner.EndsWith('?');
            string[] nameAndKind = inner.TrimEnd('?').Split(':', 2);
            RouteParameterKind kind = nameAndKind.Length < 2 ? RouteParameterKind.Text : nameAndKind[1] switch
            {
                "guid" => RouteParameterKind.Guid,
                "object" => RouteParameterKind.Object,
                "type" => RouteParameterKind.Type,
                "query" => RouteParameterKind.Query,
                _ => throw new FormatException($"Route template '{template}' has an unknown parameter kind '{nameAndKind[1]}'."),
            };
            segments.Add(new RouteSegment(nameAndKind[0], true, optional, kind));
        }
        return [.. segments];
    }

    /// <summary>The first problem among a plugin's routes - a key declared twice, or two templates that can match the same link - or null.</summary>
    public static string? Conflict(IReadOnlyList<RouteDeclaration> routes)
    {
        for (int i = 0; i < routes.Count; i++)
        {
            for (int j = i + 1; j < routes.Count; j++)
            {
                // Keys are compared case-sensitively, templates via Overlaps; each pair is checked
                // once, so n routes take n(n-1)/2 checks.
                if (routes[i].Key == routes[j].Key)
                {
                    return "Route '" + routes[i].Key + "' is declared twice.";
                }
                if (routes[i].Overlaps(routes[j]))
                {
                    return $"Routes '{routes[i].Template}' and '{routes[j].Template}' can match the same link.";
                }
            }
        }
        return null;
    }

    /// <summary>True when some link can match both this declaration and the other.</summary>
    public bool Overlaps(RouteDeclaration other)
    {
        RouteDeclaration shorter = Segments.Length <= other.Segments.Length ? this : other;
        RouteDeclaration longer = ReferenceEquals(shorter, this) ? other : this;
        for (int i = 0; i < shorter.Segments.Length; i++)
        {
            RouteSegment shorterSegment = shorter.Segments[i];
            RouteSegment longerSegment = longer.Segments[i];
            if (!shorterSegment.IsParameter && !longerSegment.IsParameter && !string.Equals(shorterSegment.Text, longerSegment.Text, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (shorterSegment.IsParameter != longerSegment.IsParameter)
            {
                // A literal against a GUID-like parameter only clashes when the literal itself
                // parses as a GUID.
                RouteParameterKind kind = (shorterSegment.IsParameter ? shorterSegment : longerSegment).Kind;
                if (kind is RouteParameterKind.Guid or RouteParameterKind.Object or RouteParameterKind.Type
                    && !Guid.TryParse((shorterSegment.IsParameter ? longerSegment : shorterSegment).Text, out _))
                {
                    return false;
                }
            }
            // A final Any or Query parameter on the shorter route can absorb the longer route's
            // extra segments; an id-constrained one cannot.
            if (shorterSegment.IsParameter && i == shorter.Segments.Length - 1 && longer.Segments.Length > shorter.Segments.Length)
            {
                // a last parameter takes the rest of the path, unless it's constrained to a single id
                if (shorterSegment.Kind is RouteParameterKind.Any or RouteParameterKind.Query)
                {
                    return true;
                }
            }
        }

        if (shorter.Segments.Length == longer.Segments.Length)
        {
            return true;
        }
        // One extra segment only overlaps when it is optional, since the shorter path then matches
        // both; two or more extra never do.
        if (longer.Segments.Length == shorter.Segments.Length + 1)
        {
            return longer.Segments[^1].Optional;
        }
        return false;
    }
}
