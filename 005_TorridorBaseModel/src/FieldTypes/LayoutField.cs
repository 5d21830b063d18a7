/*
 * Converts a layout between the form it is stored in, UTF-16 JSON list text holding ids, and the
 * form callers exchange, the same list holding keys. It also describes the value's JSON schema
 * with per-widget detail and validates stored values. WriteJson parses the stored text and hands
 * it to LayoutJson.ToKeys before writing it. ReadJson hands an incoming array to LayoutJson.ToIds
 * before encoding it. Validate checks each block's widget, field and widget data in turn, then the
 * shape of the whole list. Anything that is not a JSON list falls back to the plain string
 * handling of StringField.
 */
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
    /// <summary>
    /// A layout: a JSON list of <see cref="LayoutData"/> whose blocks each draw a widget, and maybe a field.
    /// <para>
    /// Stored as the JSON text with stored Guids. <c>ReadJson</c> resolves the keys the saving caller writes;
    /// <c>WriteJson</c> writes the stored list back as keys.
    /// </para>
    /// </summary>
    sealed class LayoutField : StringField, IFieldType, IValidatedFieldType
    {
        public override void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
        {
            // Stored gives null for empty bytes or text that is not a JSON list, so such values
            // are written as a plain string.
            if (Stored(value) is not {} saved)
            {
                base.WriteJson(writer, value, model);
                return;
            }
            // The result of ToKeys is not kept and saved is written afterwards, so whatever key
            // rewriting it does must happen on saved itself.
            LayoutJson.ToKeys(model, saved);
            saved.WriteTo(writer);
        }

        public override byte[] ReadJson(JsonElement value, ModelCollection model)
        {
            // Any non-array input, such as a string or null, is read as StringField reads it.
            if (value.ValueKind != JsonValueKind.Array)
                return base.ReadJson(value, model);

            // The element is known to be an array here, which is what the null-forgiving operator
            // relies on.
            var parsed = JsonArray.Create(value)!;
            LayoutJson.ToIds(model, parsed);
            // Encoding.Unicode is UTF-16, the same encoding Stored and Validate decode with.
            return System.Text.Encoding.Unicode.GetBytes(parsed.ToJsonString());
        }

        public override JsonObject ValueSchema(ModelCollection model)
        {
            var schema = JsonSchemas.For(typeof(List<LayoutData>), CompactJson.Options);
            // The walk goes list items, then Blocks items, then LayoutControl's properties. If the
            // generated schema lacks that shape, it is returned without the widget detail.
            if (schema["items"]?["properties"]?["Blocks"]?["items"]?["properties"]?["LayoutControl"]
                    ?["properties"] is not JsonObject control)
                return schema;

            control["FldId"] = new JsonObject
            {
                ["type"] = new JsonArray("string", "null"),
                ["description"] =
                    "The field the block draws, by full key: the type that declares it, a colon, the model and "
                    + "field key (InventoryTracking.Product:InventoryTracking.Name; the fields every object has "
                    + "are BaseModel.RootEntity's). Null for a block that draws the object or nothing.",
            };
            // Only field-context widgets get an entry. Each entry lists field type keys, then
            // reference types as "<type> reference"; a widget supporting one field type and
            // references to Product gives [typeKey, "Product reference"].
            var widgets = new JsonObject();
            foreach (var (key, declaration) in model.Widgets.OrderBy(x => x.Key, StringComparer.Ordinal))
                if (declaration.Context == WidgetContext.Field)
                {
                    var supported = new List<JsonNode?>();
                    supported.AddRange(declaration.SupportedFieldTypes.Select(x => (JsonNode?)QualifiedName.KeyOf(x)));
                    supported.AddRange(declaration.SupportedReferenceTypes.Select(x => (JsonNode?)$"{x} reference"));
                    widgets[key] = new JsonArray(supported.ToArray());
                }
            // The enum holds every widget key, field widgets or not, in ordinal order.
            control["ControlId"] = new JsonObject
            {
                ["type"] = "string",
                ["description"] =
                    "The widget, by key. A field widget draws the field types listed for it under 'fieldTypes', "
                    + "named as describe names a field's type; the others stand on their own.",
                ["enum"] = new JsonArray(model.Widgets.Keys.Order(StringComparer.Ordinal)
                    .Select(x => (JsonNode?)x).ToArray()),
                ["fieldTypes"] = widgets,
            };
            var data = new JsonObject();
            // Each widget maps to its data schema embedded against the root schema, or to null
            // when it declares none.
            foreach (var (key, declaration) in model.Widgets.OrderBy(x => x.Key, StringComparer.Ordinal))
                data[key] = declaration.DataSchema is { } itsData ? JsonSchemas.Embed(schema, itsData) : null;
            control["ControlData"] = new JsonObject
            {
                ["description"] = "The widget's own data; its schema per widget is under 'widgets'.",
                ["widgets"] = data,
            };
            return schema;
        }

        public Text? Validate(ReadOnlySpan<byte> value, DbSession session)
        {
            // An empty value is no layout and counts as valid.
            if (value.Length == 0)
                return null;
            if (SafeJson.Parse(System.Text.Encoding.Unicode.GetString(value)).Value
                    is not JsonArray controls)
                return BaseModelText.LayoutDoesNotRead("it is not a JSON list of variants");

            // Blocks are checked in order, and the first failure is the message returned.
            foreach (var control in LayoutJson.Controls(controls))
            {
                if (LayoutJson.Id(control["ControlId"]) is not { } control_id)
                    return BaseModelText.LayoutDoesNotRead($"there is no widget '{control["ControlId"]}'");
                // An absent FldId or a JSON null is allowed; any other value must resolve to a
                // field.
                if (control["FldId"] is {} field &&
                    field.GetValueKind() != JsonValueKind.Null && LayoutJson.Id(field) is null)
                    return BaseModelText.LayoutDoesNotRead($"there is no field '{field}'");

                // Widget data is checked only when the widget id is known, the widget has a Data
                // reader and the block has ControlData. A non-null Read result is an error, and
                // LayoutJson.DataError's message wins when it gives one.
                if (session.ModelCollection.WidgetsById.TryGetValue(control_id, out var declaration) &&
                    declaration.Data is { } itsData && control["ControlData"] is {} itsValue &&
                    itsData.Read(itsValue.ToJsonString()) is {} itsOwn)
                    return BaseModelText.LayoutDoesNotRead(
                        $"the data of a {declaration.Key} block does not read: " +
                        (LayoutJson.DataError(session.ModelCollection, control, declaration) ?? itsOwn));
            }

            // After the per-block checks, the whole list must also deserialize as
            // List<LayoutData>, which catches shape errors the checks above do not look at.
            var error = SafeJson.Deserialize<List<LayoutData>>(controls, CompactJson.Options).Error;
            return error is null ? null : BaseModelText.LayoutDoesNotRead(error);
        }

        private static JsonArray? Stored(ReadOnlySpan<byte> value) =>
            value.Length > 0 && SafeJson.Parse(System.Text.Encoding.Unicode.GetString(value)).Value
                is JsonArray text ? text : null;
    }
}
