/*
 * Keeps a card layout as a UTF-16 JSON string, using StringField's storage, while exposing it to
 * clients as a JSON object whose field references are full keys. WriteJson parses the stored text
 * and, through Translate, swaps each field id for its field's full key. ReadJson does the reverse
 * before encoding the object back to UTF-16. Input that isn't a JSON object falls back to
 * StringField's handling in both directions. Validate only checks that the stored text
 * deserializes into a CardLayout.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Torridor.BaseModel.Widgets;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes;

/// <summary>
/// A card layout as a field: how a card of a type looks. A string field holding JSON:
/// {"Cover": "Field", "CoverFieldId": "<full key>", "TitleFieldId": "<full key>",
/// "Fields": ["<full key>",...], "Badges": ["<full key>",...]}. Fields are named by their full key in JSON
/// and kept as ids in the value.
/// </summary>
sealed class CardLayoutField : StringField, IValidatedFieldType
{
    public override void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model)
    {
        // Empty, unparsable or non-object text is written the way StringField writes any string.
        if (value.Length == 0 || SafeJson.Parse(Encoding.Unicode.GetString(value)).Item1 is not JsonObject card)
        {
            base.WriteJson(writer, value, model);
            return;
        }
        Translate(model, card, true);
        card.WriteTo(writer);
    }

    public override byte[] ReadJson(JsonElement value, ModelCollection model)
    {
        if (value.ValueKind != JsonValueKind.Object)
            return base.ReadJson(value, model);
        // JsonObject.Create gives a mutable node tree, so Translate can replace members in place.
        JsonObject card = JsonObject.Create(value)!;
        Translate(model, card, false);
        return Encoding.Unicode.GetBytes(card.ToJsonString());
    }

    public override JsonObject ValueSchema(ModelCollection model) =>
        new()
        {
            ["type"] = "object",
            ["properties"] = new JsonObject
            {
                ["Cover"] = new JsonObject{ ["type"] = "string", ["enum"] = new JsonArray("None", "Icon", "Field") },
                ["CoverFieldId"] = new JsonObject{ ["type"] = "string", ["description"] = "A field by full key." },
                ["TitleFieldId"] = new JsonObject{ ["type"] = "string", ["description"] = "A field by full key." },
                ["Fields"] = new JsonObject{ ["type"] = "array", ["items"] = new JsonObject{ ["type"] = "string", ["description"] = "A field by full key." } },
                ["Badges"] = new JsonObject{ ["type"] = "array", ["items"] = new JsonObject{ ["type"] = "string", ["description"] = "A field by full key." } }
            }
        };

    public Text? Validate(ReadOnlySpan<byte> value, DbSession session) =>
        value.Length > 0 && SafeJson.Deserialize<CardLayout>(Encoding.Unicode.GetString(value), CardLayout.Options).Item2 is { } error ?
            BaseModelText.CardDoesNotRead(error) : null;

    static void Translate(ModelCollection model, JsonObject card, bool toKeys)
    {
        TranslateField(model, card, "CoverFieldId", toKeys);
        TranslateField(model, card, "TitleFieldId", toKeys);
        TranslateList(model, card, "Fields", toKeys);
        TranslateList(model, card, "Badges", toKeys);
    }

    static void TranslateField(ModelCollection model, JsonObject card, string name, bool toKeys)
    {
        // Only members that are present are translated, so an absent cover or title stays absent.
        if (!card.ContainsKey(name))
            return;
        card[name] = Translate(model, card[name], toKeys);
    }

    static void TranslateList(ModelCollection model, JsonObject card, string name, bool toKeys)
    {
        if (card[name] is not JsonArray array)
            return;
        for (int i = 0; i < array.Count; i++)
            array[i] = Translate(model, array[i], toKeys);
    }

    static JsonNode? Translate(ModelCollection model, JsonNode? node, bool toKeys)
    {
        // A null reference is stored as the empty id on read. On write, that empty id and null
        // both come out as null, so null round-trips.
        if (node is null)
            return toKeys ? null : Guid.Empty.ToString();
        // Non-string nodes are returned as copies because the caller assigns the result back into
        // the same parent, and a node that already has a parent cannot be attached again.
        if (node is not JsonValue texts || !texts.TryGetValue<string>(out string? text))
            return node.DeepClone();
        // Example: a stored id naming the field InventoryTracking.Product:InventoryTracking.Name
        // is written as that full key. An id naming no model item, or an item that isn't a field,
        // is written unchanged.
        if (toKeys)
            return Guid.TryParse(text, out Guid id) ? id == Guid.Empty ? null :
                model.TryGetById<IModelItem>(id, out IModelItem? called) && called is IField naming ? naming.FullKey : text :
                (JsonNode)text;
        // Text that already parses as an id is kept, so clients may send ids as well as keys. A
        // key that names no field is stored as given.
        if (!Guid.TryParse(text, out _) && model.GetByKey<IModelItem>(text) is IField field)
            return field.Id.ToString();
        return text;
    }
}
