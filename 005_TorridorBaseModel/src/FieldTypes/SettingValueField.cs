/*
 * Holds a setting's value as raw JSON text in UTF-16 and writes it back as that JSON. The schema
 * it describes lists each setting by key with its scope, description and data schema, and lets any
 * JSON value through.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.Data;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes
{
    /// <summary>
    /// A setting's value, stored as its raw JSON text and written back as that JSON.
    /// </summary>
    sealed class SettingValueField : StringField, IFieldType
    {
        public override void WriteJson(
            System.Text.Json.Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
        {
            // Empty bytes, or text that does not parse as JSON, are written as StringField writes
            // a plain string.
            if (value.Length > 0 && SafeJson.Parse(System.Text.Encoding.Unicode.GetString(value)).Value
                    is { } saved)
                saved.WriteTo(writer);
            else
                base.WriteJson(writer, value, model);
        }

        /// <summary>
        /// A JSON null stores empty bytes. Any other value keeps its raw text, so a string value is
        /// stored with its quotes, "abc" becoming the six characters "abc" with its quotes.
        /// </summary>
        public override byte[] ReadJson(JsonElement value, ModelCollection model) =>
            value.ValueKind == JsonValueKind.Null
                ? Array.Empty<byte>()
                : System.Text.Encoding.Unicode.GetBytes(value.GetRawText());

        public override JsonObject ValueSchema(ModelCollection model)
        {
            var schema = new JsonObject();
            var settings = new JsonObject();
            // Settings are listed in ordinal key order, and a prefix setting's key gets a trailing
            // *, so a prefix key "x" is listed as "x*".
            foreach (var setting in model.Settings.Values.OrderBy(x => x.Key, StringComparer.Ordinal))
                settings[setting.Prefix ? setting.Key + "*" : setting.Key] = new JsonObject
                {
                    ["scope"] = setting.Scope.ToString(),
                    ["description"] = setting.Description,
                    ["schema"] = JsonSchemas.Embed(schema, setting.DataSchema),
                };
            schema["description"] =
                "Any JSON value; which shape it must have is chosen by the setting's Key. User settings live "
                + "in the account's own project (the meta project) and have User set; Project settings are "
                + "shared and have no User; ProjectUser settings have User set. A key ending in * is a prefix: "
                + "the rest of the key names what the setting is for.";
            schema["settings"] = settings;
            return schema;
        }
    }
}
