/*
 * Handles link values: a route path whose type and query parameters are turned to ids when read
 * in. ReadJson passes string input through WithIds. WithIds finds the route with Route, rewrites
 * each parameter and rebuilds the path from the route template. Validate instead requires an exact
 * match through Parse, and runs each query parameter through QueryField.Problem. With no WriteJson
 * here, stored links are written back as plain strings.
 */
using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.BaseModel.Widgets;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes
{
    /// <summary>A route by path, with its parameters by name.</summary>
    sealed class LinkField : StringField, IFieldType, IValidatedFieldType
    {
        public override byte[] ReadJson(JsonElement value, ModelCollection model)
        {
            if (value.ValueKind != JsonValueKind.String)
                return base.ReadJson(value, model);
            return System.Text.Encoding.Unicode.GetBytes(WithIds(model, value.GetString()!));
        }

        public override JsonObject ValueSchema(ModelCollection model) => new()
        {
            ["type"] = "string",
            ["description"] = "A route's path; GET api/p/<project>/routes lists the routes.",
        };

        /// <summary>
        /// The link with its type and query parameters resolved to ids; a parameter that is already a Guid is
        /// kept as it is, and a query parameter that is not a JSON object is resolved as a type.
        /// </summary>
        public static string WithIds(ModelCollection model, string link)
        {
            // The text after the stripped path is put back unchanged at the end.
            var path = UriParameters.Strip(link);
            // A link that fits no route is kept as given.
            if (Route(model, path) is not var (route, names))
                return link;
            // There is one slot per parameter segment, in segment order, which is the order
            // RouteDeclaration.Link fills the template.
            var values = new string[route.Segments.Count(x => x.IsParameter)];
            var slot = 0;
            foreach (var segment in route.Segments)
                if (segment.IsParameter)
                {
                    // A missing parameter becomes "". That is not a Guid, so a type parameter goes
                    // to TypeId, which leaves unresolved text unchanged.
                    var value = Value(names, segment.Text) ?? "";
                    // A type parameter such as "InventoryTracking.Product" becomes its type id as
                    // a string. A query parameter holding a JSON object gets its names resolved;
                    // other query text is tried as a type. A Guid or any other kind of parameter
                    // is kept.
                    values[slot++] = segment.Kind switch
                    {
                        RouteParameterKind.Type when !Guid.TryParse(value, out _) => TypeId(model, value),
                        RouteParameterKind.Query when !Guid.TryParse(value, out _)
                            => SafeJson.Parse(value).Value is JsonObject query
                                ? QueryToIds(model, query)
                                : TypeId(model, value),
                        _ => value,
                    };
                }
            return RouteDeclaration.Link(route.Template, values) + link[path.Length..];
        }

        /// <summary>A link's path as a route with its named parameters, and the pairs of its query.</summary>
        public static (RouteDeclaration route, (string, string)[] names, (string, string)[] query)? Parse(
            ModelCollection model, string link)
        {
            // Unlike Route, this takes only RouteOf's match, with no fallback to Match.
            if (model.RouteOf(UriParameters.Strip(link), out var names) is not {} route)
                return null;
            return (route, names, UriParameters.Of(link).Pairs());
        }

        private static string? Value((string, string)[] values, string name)
        {
            foreach (var (key, value) in values)
                if (key == name)
                    return value;
            return null;
        }

        /// <summary>
        /// The route the path fits, with its parameters by name; failing that, the first route that matches it.
        /// </summary>
        internal static (RouteDeclaration route, (string, string)[] names)? Route(ModelCollection model, string path)
        {
            if (model.RouteOf(path, out var names) is {} matched)
                return (matched, names);
            // The fallback takes the first route, in Routes.Values order, whose Match returns
            // values.
            foreach (var route in model.Routes.Values)
                if (route.Match(path, false) is {} values)
                    return (route, values);
            return null;
        }

        /// <summary>
        /// Text that does not resolve to a type is returned unchanged.
        /// </summary>
        private static string TypeId(ModelCollection model, string text) =>
            PathLayer.ModelNames.ResolveType(model, text, out _) is {} found ? found.Id.ToString() : text;

        private static string QueryToIds(ModelCollection model, JsonObject query)
        {
            // QueryToIds's return and out value are ignored; the query is serialized afterwards,
            // so its resolved names must be in the object itself.
            PathLayer.QueryNames.QueryToIds(model, query, out _);
            return query.ToJsonString();
        }

        public Text? Validate(ReadOnlySpan<byte> value, DbSession session)
        {
            // An empty link is valid.
            if (value.Length == 0)
                return null;
            var link = System.Text.Encoding.Unicode.GetString(value);
            if (Parse(session.ModelCollection, link) is not var (route, names, _))
            {
                // For the message only: the text before the first '/' or '?' is compared
                // case-insensitively with each route's first segment. For "orders/12?x" that text
                // is "orders".
                var path = link.Split('/', '?')[0];
                var nearest = session.ModelCollection.Routes.Values.FirstOrDefault(x =>
                    x.Segments[0].Text.Equals(path, StringComparison.OrdinalIgnoreCase));
                return BaseModelText.LinkDoesNotRead(link,
                    nearest is null ? "it matches no route" : $"it does not fit the route {nearest.Key} " +
                                                              $"({nearest.Template})");
            }
            // Only non-empty, non-Guid query parameters are checked, and the first problem found
            // is returned.
            foreach (var parameter in route.Segments)
                if (parameter.Kind == RouteParameterKind.Query &&
                    Value(names, parameter.Text) is { Length: > 0 } query &&
                    !Guid.TryParse(query, out _) &&
                    QueryField.Problem(query, session) is { } problem)
                    return BaseModelText.LinkDoesNotRead(link, $"its {parameter.Text} is not a query: {problem}");
            return null;
        }
    }
}
