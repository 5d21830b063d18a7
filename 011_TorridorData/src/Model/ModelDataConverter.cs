/*
 * Converts a model document between its JSON form and ModelData, with reading and writing as
 * inverses. Read parses the whole value into a mutable JsonObject, passes it to
 * ModelDocumentConversions.Apply, then maps it. In the document, fields sit inside their entity or
 * under ExtendedEntities. In ModelData they form one flat list, and each field carries its owner
 * reference. Write rebuilds the nesting by grouping fields on their owner key and always stamps
 * Format with ModelDocumentConversions.Current. Optional sections are omitted when empty and read
 * back as empty arrays.
 */
using JetBrains.Annotations;
using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Torridor.Data.Model;

/// <summary>
/// A JSON converter for native model files.
/// </summary>
[PublicAPI]
internal sealed class ModelDataConverter : JsonConverter<ModelData> {
	private const string ExtendedEntitiesProperty = "ExtendedEntities";
	/// <summary>
	/// Property that holds each entity's field array in the document. Read removes it before
	/// deserializing the entity, and Write fills it in again.
	/// </summary>
	private const string FieldsProperty = "FieldDefinitions";
	/// <summary>
	/// Field property that Read injects from the owner and Write strips again, because a field's
	/// owner is implied by where the field sits in the document.
	/// </summary>
	private const string OwningEntityProperty = "OwningEntityRef";

	public override ModelData Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
		// The value is parsed into a mutable tree because conversion and field extraction edit
		// nodes before typed deserialization. A non-object root throws.
		var root = JsonNode.Parse(ref reader) as JsonObject
			?? throw new JsonException("A model document must be an object.");

		try {
			ModelDocumentConversions.Apply(root);
			return Read(root, options);
		} catch (Exception ex) when (ex is ArgumentException or InvalidOperationException) {
			throw new JsonException(ex.Message, ex);
		}
	}

	private static ModelData Read(JsonObject root, JsonSerializerOptions options) {
		// The key is required, and a missing or null value throws. Owner references for this
		// model's fields are built from it.
		var modelKey = root["Key"]?.GetValue<string>()
			?? throw new JsonException("A model document must have a Key.");

		// Fields are stored inside their entity, but the model keeps them in one flat list, so move them out of there.
		var typeDefinitions = ImmutableArray.CreateBuilder<EntityData>();
		// Fields end up in entity order, each entity's fields in document order, followed by the
		// extended fields.
		var fieldDefinitions = ImmutableArray.CreateBuilder<FieldData>();
		if (root["TypeDefinitions"] is JsonArray entities) {
			foreach (var entity in entities.OfType<JsonObject>()) {
				// Removing the fields first keeps them out of EntityData's deserialization. This
				// mutates the parsed root.
				entity.Remove(FieldsProperty, out var fieldsNode);

				var type = JsonSerializer.Deserialize<EntityData>(entity, options)
					?? throw new JsonException("An entity deserialized to null.");
				typeDefinitions.Add(type);

				// Built the same way as the lookup key in Write, so fields read here land back in
				// their entity on write.
				var owner = ModelItemRef<EntityDefinition>.Create(modelKey, type.Key);
				// A missing or non-array fields value yields no fields, and non-object elements
				// are skipped.
				foreach (var field in (fieldsNode as JsonArray ?? new()).OfType<JsonObject>()) {
					fieldDefinitions.Add(ReadField(field, owner, options));
				}
			}
		}

		if (root[ExtendedEntitiesProperty] is JsonObject extended) {
			foreach (var (type, node) in extended) {
				// The property name is used directly as the owner reference, so an entity from
				// another model keeps its full key.
				var owner = new ModelItemRef<EntityDefinition>(type);
				foreach (var field in (node as JsonArray ?? new()).OfType<JsonObject>()) {
					fieldDefinitions.Add(ReadField(field, owner, options));
				}
			}
		}

		return new ModelData {
			Name = root["Name"]?.GetValue<string>() ?? modelKey,
			Key = modelKey,
			Version = root["Version"]?.GetValue<int>() ?? 0,
			TypeDefinitions = typeDefinitions.ToImmutable(),
			FieldDefinitions = fieldDefinitions.ToImmutable(),
			Trees = Deserialize<TreeData>(root["Trees"], options),
			ImportedModelKeys = root["ImportedModelKeys"] is JsonArray imports
				? [.. imports.Select(x => x?.GetValue<string>()
					?? throw new JsonException($"Model '{modelKey}' has a null import."))]
				: [],
			References = Deserialize<ReferenceData>(root["References"], options),
			Labels = ReadLabels(root["Labels"]),
		};
	}

	/// <summary>
	/// Expects the shape {language: {key: text}}. A non-object language value contributes nothing,
	/// and a null text becomes an empty string; for example {"en":{"a":"A","b":null}} yields
	/// (en,a,"A") and (en,b,"").
	/// </summary>
	private static ImmutableArray<LabelData> ReadLabels(JsonNode? node) {
		if (node is not JsonObject translations) return [];

		var result = ImmutableArray.CreateBuilder<LabelData>();
		foreach (var (language, languageNode) in translations) {
			var languages = languageNode as JsonObject ?? [];
			foreach (var (key, value) in languages) {
				result.Add(new LabelData {
					Language = language,
					Key = key,
					Text = value?.GetValue<string>() ?? "",
				});
			}
		}
		return result.ToImmutable();
	}

	private static void WriteLabels(Utf8JsonWriter writer, ImmutableArray<LabelData> labels) {
		if (labels.IsDefaultOrEmpty) return;

		writer.WritePropertyName("Labels");
		writer.WriteStartObject();
		// Languages, and keys within each language, are ordered ordinally so the output does not
		// depend on list order.
		foreach (var languageGroup in labels.GroupBy(x => x.Language, StringComparer.Ordinal).OrderBy(x => x.Key, StringComparer.Ordinal)) {
			writer.WritePropertyName(languageGroup.Key);
			writer.WriteStartObject();
			foreach (var label in languageGroup.OrderBy(x => x.Key, StringComparer.Ordinal)) {
				writer.WriteString(label.Key, label.Text);
			}
			writer.WriteEndObject();
		}
		writer.WriteEndObject();
	}

	public override void Write(Utf8JsonWriter writer, ModelData value, JsonSerializerOptions options) {
		// Index fields by their owning entity, so they can be written to that entity. Fields whose owner is not an
		// entity of this model (extended) are written separately below.
		var byEntity = new Dictionary<string, List<FieldData>>(StringComparer.Ordinal);
		// Sorted ordinally so extended owners are written in a stable key order.
		var unboundFields = new SortedDictionary<string, List<FieldData>>(StringComparer.Ordinal);
		foreach (var entity in value.TypeDefinitions) {
			// Duplicate entity keys throw, because fields could not be assigned to a single
			// entity.
			if (!byEntity.TryAdd(ModelItemRef<EntityDefinition>.Create(value.Key, entity.Key).Key, [])) {
				throw new JsonException($"Model '{value.Key}' has more than one entity called '{entity.Key}'.");
			}
		}
		foreach (var field in value.FieldDefinitions) {
			var owner = field.OwningEntityRef.Key;
			// A field whose owner is not an entity of this model is grouped by its owner key,
			// which becomes a property name under ExtendedEntities.
			if (!byEntity.TryGetValue(owner, out var inEntity)) {
				if (!unboundFields.TryGetValue(owner, out var extended)) unboundFields[owner] = extended = [];
				extended.Add(field);
				continue;
			}
			inEntity.Add(field);
		}

		writer.WriteStartObject();
		writer.WriteString("Name", value.Name);
		writer.WriteString("Key", value.Key);
		writer.WriteNumber("Format", ModelDocumentConversions.Current);
		// Version 0 is omitted, and Read defaults a missing Version to 0, so the value
		// round-trips.
		if (value.Version != 0) writer.WriteNumber("Version", value.Version);

		writer.WritePropertyName("TypeDefinitions");
		writer.WriteStartArray();
		foreach (var entity in value.TypeDefinitions) {
			var entityNode = JsonSerializer.SerializeToNode(entity, options)!.AsObject();
			// The lookup cannot fail because every entity key was added above. An entity with no
			// fields still gets an empty array.
			entityNode[FieldsProperty] = new JsonArray([.. byEntity[ModelItemRef<EntityDefinition>.Create(value.Key, entity.Key).Key].Select(f => WriteField(f, options))]);
			entityNode.WriteTo(writer, options);
		}
		writer.WriteEndArray();

		if (unboundFields.Count > 0) {
			writer.WritePropertyName(ExtendedEntitiesProperty);
			writer.WriteStartObject();
			foreach (var (type, fields) in unboundFields) {
				writer.WritePropertyName(type);
				var array = new JsonArray([.. fields.Select(f => WriteField(f, options))]);
				array.WriteTo(writer, options);
			}
			writer.WriteEndObject();
		}

		WriteArray(writer, "Trees", value.Trees, options);
		if (!value.ImportedModelKeys.IsDefaultOrEmpty) {
			writer.WritePropertyName("ImportedModelKeys");
			writer.WriteStartArray();
			foreach (var import in value.ImportedModelKeys) writer.WriteStringValue(import);
			writer.WriteEndArray();
		}
		WriteArray(writer, "References", value.References, options);
		WriteLabels(writer, value.Labels);

		writer.WriteEndObject();
	}

	/// <summary>
	/// Adds the field's owning entity reference, since it's not serialised in the field itself for
	/// historical reasons.
	/// </summary>
	private static FieldData ReadField(JsonObject node, ModelItemRef<EntityDefinition> owner, JsonSerializerOptions options) {
		// Overwrites any owner value already present in the node.
		node[OwningEntityProperty] = JsonSerializer.SerializeToNode(owner, options);
		return JsonSerializer.Deserialize<FieldData>(node, options) ?? throw new JsonException("A field deserialized to null.");
	}

	/// <summary>Inverse of <see cref="ReadField" />.</summary>
	private static JsonNode WriteField(FieldData field, JsonSerializerOptions options) {
		var node = JsonSerializer.SerializeToNode(field, options)!.AsObject();
		node.Remove(OwningEntityProperty);
		return node;
	}

	private static ImmutableArray<T> Deserialize<T>(JsonNode? node, JsonSerializerOptions options)
		=> node is JsonArray array ? [.. array.Select(x => JsonSerializer.Deserialize<T>(x, options))] : [];

	private static void WriteArray<T>(Utf8JsonWriter writer, string propertyName, ImmutableArray<T> items, JsonSerializerOptions options) {
		if (items.IsDefaultOrEmpty) return;
		writer.WritePropertyName(propertyName);
		writer.WriteStartArray();
		// Each item goes through SerializeToNode with the same options, so element converters
		// apply as on read.
		foreach (var item in items) JsonSerializer.SerializeToNode(item, options)!.WriteTo(writer, options);
		writer.WriteEndArray();
	}
}
