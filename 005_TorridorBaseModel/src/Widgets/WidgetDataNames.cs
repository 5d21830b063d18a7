using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.BaseModel.PathLayer;

namespace Torridor.BaseModel.Widgets
{
    /// <summary>
    /// Translates the new id naming of widget data, and keeps the stored names translated with the
    /// model they name. A widget stores its state beside the id its schema names it: a query
    /// exactly as the query engine reads one, a field's value, a type. Left as written, that data
    /// still names removed ids after the schema changes — removing a field's hard references
    /// deletes the object whose id the trigger names, and the widget naming it fails to evaluate —
    /// where it held no dependency, so dependency tracking never re-evaluated it.
    /// The widget keeps the names itself, the way block content does when the user renames. The
    /// outbound direction translates a widget's data to keys, the inbound one to ids; a value that
    /// does not translate cleanly reports instead of being taken for an id or a key.
    /// </summary>
    internal static class WidgetDataNames
    {
        /// <summary>
        /// Rewrites a widget's data in place along its schema, returning the node to store. When
        /// toKeys is true ids become readable keys, otherwise keys become ids. Only the first
        /// translation failure is kept in error; later failures leave it as it is.
        /// </summary>
        public static JsonNode? Translate(
            ModelCollection model,
            string schema,
            JsonNode? data,
            EntityDefinition? listed,
            bool toKeys,
            out string? error)
        {
            error = null;

            // A schema that does not parse to an object leaves the data untranslated, with no
            // error reported.
            var root = SafeJson.Parse(schema).Item1 as JsonObject;
            if (root is null) return data;

            return Walk(model, root, root, data, owner: null, listed, toKeys, ref error);
        }

        private static JsonNode? Walk(
            ModelCollection model,
            JsonObject root,
            JsonNode? schemaNode,
            JsonNode? data,
            JsonObject? owner,
            EntityDefinition? listed,
            bool toKeys,
            ref string? error)
        {
            // A schema node that cannot be resolved, or data that is absent or JSON null, passes
            // through unchanged.
            var node = Resolve(root, schemaNode);
            if (node is null || data is null || data.GetValueKind() == JsonValueKind.Null) return data;

            // A tagged node is translated as a whole, and its children are not walked further.
            if (node["x-model"] is JsonValue x && x.TryGetValue<string>(out var kind))
                return Tagged(model, kind, data, owner, listed, toKeys, ref error);

            switch (data)
            {
                // The object being walked becomes the owner of its properties, so a criteria tag
                // can read its sibling type property.
                case JsonObject obj when node["properties"] is JsonObject properties:
                    foreach (var (key, declared) in properties)
                    {
                        var value = obj[key];
                        if (value is null) continue;
                        var name = Walk(model, root, declared, value, obj, listed, toKeys, ref error);
                        // Reassigning only a replaced node avoids detaching a node that was
                        // rewritten in place.
                        if (!ReferenceEquals(name, value)) obj[key] = name;
                    }
                    break;

                case JsonArray array when node["items"] is { } items:
                    for (var index = 0; index < array.Count; index++)
                    {
                        // Array items keep the owner of the enclosing object, since an array holds
                        // no named siblings.
                        var name = Walk(model, root, items, array[index], owner, listed, toKeys, ref error);
                        if (!ReferenceEquals(name, array[index])) array[index] = name;
                    }
                    break;
            }

            return data;
        }

        private static JsonNode? Tagged(
            ModelCollection model, string kind, JsonNode data, JsonObject? owner, EntityDefinition? listed, bool toKeys, ref string? error)
        {
            switch (kind)
            {
                case "query":
                    // Whose translation they are — the query engine's through- and per-step keys,
                    // folded in once, so widgets do not each read the shape themselves.
                    if (data is JsonObject query)
                    {
                        if (toKeys) QueryNames.QueryToKeys(model, query);
                        else if (error is null) error = QueryNames.QueryToIds(model, query, out _);
                    }

                    break;

                case "reference-query":
                    // The paired reference block of reference-bound elements: an edit
                    // element's id list whose targets follow their per-step keys, the block
                    // naming its reference beside rather than inside the list.
                    if (data is not JsonObject parts) break;
                    // Without a listed definition the parts cannot be read in either direction. An
                    // error is recorded, but only for the first failure.
                    if (listed is null)
                    {
                        if (error is null) error = "it lists the targets of a reference, but the block names no reference";
                    }
                    else if (toKeys)
                        QueryNames.PartsToKeys(model, listed, parts);
                    else if (error is null)
                        error = QueryNames.PartsToIds(model, listed, parts);
                    break;

                case "type":
                    var type = Type(model, data);
                    // An unresolvable type keeps its stored text. A resolved one is written as a
                    // key or as its id string, depending on direction.
                    return type is null ? data : JsonValue.Create(toKeys ? ModelNames.KeyOf(model, type) : type.Id.ToString());

                case var values when values.StartsWith("value:", StringComparison.Ordinal):
                    return Value(model, values["value:".Length..], data, toKeys);

                case var criteria when criteria.StartsWith("criteria:", StringComparison.Ordinal):
                    if (data is not JsonArray list) break;

                    // Each criterion own its field, the field its owning type — a key or id taken
                    // from any other type does not translate here.
                    var subject = Type(model, owner?[criteria["criteria:".Length..]]);
                    if (subject is null) break;
                    foreach (var element in list)
                        if (toKeys) QueryNames.CriterionToKeys(model, subject, element);
                        else if (error is null) error = QueryNames.CriterionToIds(model, subject, element, "criteria", null);
                    break;
            }

            return data;
        }

        /// <summary>
        /// A definition a stored name reads to — by the id its schema declared it with, else by
        /// the name it was declared by.
        /// </summary>
        private static EntityDefinition? Type(ModelCollection model, JsonNode? node)
        {
            // Only string values name a type. Numbers, objects and arrays resolve to nothing.
            if (node is not JsonValue value || !value.TryGetValue<string>(out var text)) return null;

            // Text that parses as a Guid is looked up by id and never falls back to a name, even
            // when the lookup misses.
            if (Guid.TryParse(text, out var id))
                return model.TryGetById(id, out EntityDefinition? byId) ? byId : null;

            return ModelNames.ResolveType(model, text, out _);
        }

        private static JsonNode? Value(ModelCollection model, string fieldKey, JsonNode data, bool toKeys)
        {
            // Only a field definition reached by this key translates its value. Anything else
            // leaves the data as stored.
            if (model.GetByKey<IModelItem>(fieldKey) is not FieldDefinition { FieldTypeInstance: var type }) return data;
            if (data is not JsonValue datum || !datum.TryGetValue<string>(out var stored)) return data;

            // Write emits the encoding starting at a property name, read reads it ending on one
            // — the same document framed the two ways, so a projection surface keeps its
            // encodings untouched while the names turn (FieldTypeRender's framing, written here
            // as a document since the datum is a string).
            if (toKeys)
            {
                // Outbound only ids are translated, so a value that is already a key stays as it
                // is.
                if (!Guid.TryParse(stored, out var raw)) return data;
                using var buffer = new System.IO.MemoryStream();
                using (var writer = new Utf8JsonWriter(buffer))
                    type.WriteJson(writer, raw.ToByteArray(), model);

                // If the written output does not parse back, the original datum is kept.
                return SafeJson.Parse(System.Text.Encoding.UTF8.GetString(buffer.ToArray())).Item1 ?? data;
            }

            using var document = JsonDocument.Parse(data.ToJsonString());
            var bytes = type.ReadJson(document.RootElement, model);

            // Only a 16-byte result is read as a Guid. Any other length keeps the stored value, so
            // nothing is taken for an id by mistake.
            return bytes.Length == 16 ? JsonValue.Create(new Guid(bytes).ToString()) : data;
        }

        private static JsonObject? Resolve(JsonObject root, JsonNode? schema)
        {
            // A JSON Pointer reference is followed from the root, with "~1" unescaped before "~0"
            // as the pointer rules require. A reference that is not local is treated as an inline
            // schema.
            if (schema is not JsonObject node) return null;
            if (node["$ref"] is not JsonValue value || !value.TryGetValue<string>(out var path) || !path.StartsWith('#'))
                return node;

            return JsonSchemas.Follow(root, path) as JsonObject;
        }
    }
}
