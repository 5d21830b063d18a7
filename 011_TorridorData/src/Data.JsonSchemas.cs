/*
 * Builds JSON Schemas from .NET types with System.Text.Json's JsonSchemaExporter and reworks each
 * node. Attributes supply description and x-model tags, nullable properties leave the required
 * list, and polymorphic types below the root move into a shared $defs object reached by $ref.
 * Embed merges another schema's $defs into a root's $defs, renaming colliding entries when they
 * differ. Missing walks a value against such a schema, following local pointers through Follow,
 * and reports the first disallowed null or absent required property.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Schema;
using System.Text.Json.Serialization.Metadata;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
namespace Torridor.Data;

public static class JsonSchemas
{
	public static JsonObject For(Type type, JsonSerializerOptions options)
	{
		// Freezes the caller's options in place, supplying the default resolver when none is set,
		// so the exporter and GetTypeInfo in Export can read type metadata; the options cannot be
		// changed afterwards.
		options.MakeReadOnly(true);
		var defs = new JsonObject();

		var root = Export(type, options, defs);
		if (defs.Count > 0)
		{
			root["$defs"] = defs;
		}
		return root;
	}

	/// <summary>
	/// Moves the parsed schema's $defs into root's $defs and returns the remainder, whose
	/// "#/$defs/" pointers then resolve against root; a schema without $defs comes back untouched
	/// and root is left unchanged.
	/// </summary>
	public static JsonNode Embed(JsonObject root, string schema)
	{
		var other = JsonNode.Parse(schema).AsObject();
		if (other["$defs"] is not JsonObject defs)
		{
			return other;
		}
		other.Remove("$defs");

		if (root["$defs"] is not JsonObject target)
		{
			target = new JsonObject();
			root["$defs"] = target;
		}

		//Identical definitions may share names and result in multiple declarations of the same `$ref`, whereas differing definitions with the same names would result in none.
		var collisions = defs.Where(x => target.ContainsKey(x.Key)).Select(x => x.Key).ToArray();
		// Renaming happens only when at least one collision differs, and then every colliding key
		// is renamed, identical ones too; e.g. a differing A becomes A-2, or A-3 if A-2 is taken
		// in either object.
		if (collisions.Any(x => !JsonNode.DeepEquals(target[x], defs[x])))
		{
			var renames = new Dictionary<string, string>(StringComparer.Ordinal);
			foreach (var key in collisions)
			{
				var newKey = key;
				// Candidates are checked against both objects, including names produced by earlier
				// renames, so two renamed keys never clash.
				for (int i = 2; target.ContainsKey(newKey) || defs.ContainsKey(newKey); i++)
				{
					newKey = $"{key}-{i}";
				}
				renames["#/$defs/" + key] = "#/$defs/" + newKey;
				// The definition is still attached under its old key, so a clone is stored under
				// the new one before the old entry is dropped.
				defs[newKey] = defs[key].DeepClone();
				defs.Remove(key);
			}
			// Both the returned schema and the moved definitions may point at renamed entries, so
			// both are rewritten.
			Rename(other, renames);
			Rename(defs, renames);
		}

		// Iterates a snapshot because entries are removed inside the loop, and detaches each node
		// before attaching it to target, since a node may have only one parent; an identical
		// definition simply overwrites its equal.
		foreach (var (key, value) in defs.ToArray())
		{
			defs.Remove(key);
			target[key] = value;
		}
		return other;
	}

	/// <summary>
	/// Only a $ref equal to a whole key of renames is rewritten, e.g. "#/$defs/A" to "#/$defs/A-2";
	/// a pointer reaching into a definition such as "#/$defs/A/properties/x" is not matched.
	/// </summary>
	private static void Rename(JsonNode node, Dictionary<string, string> renames)
	{
		if (node is JsonArray nodes)
		{
			foreach (var other in nodes)
			{
				Rename(other, renames);
			}
		}
		else if (node is JsonObject obj)
		{
			if (obj["$ref"]?.GetValue<string>() is { } reference && renames.TryGetValue(reference, out var replace))
			{
				obj["$ref"] = replace;
			}
			foreach (var (_, child) in obj)
			{
				Rename(child, renames);
			}
		}
	}

	/// <summary>
	/// Prefixes local $ref values, other than those into $defs, so they resolve under prefix.
	/// </summary>
	private static void Rebase(JsonNode? node, string prefix)
	{
		if (node is JsonArray nodes)
		{
			foreach (var other in nodes)
			{
				Rebase(other, prefix);
			}
		}
		else if (node is JsonObject obj)
		{
			// With prefix "#/$defs/Shape", "#/properties/next" becomes
			// "#/$defs/Shape/properties/next"; pointers into $defs are left as they are because
			// that object stays shared at the top level.
			if (obj["$ref"]?.GetValue<string>() is { } reference && reference.StartsWith('#') && !reference.StartsWith("#/$defs/", StringComparison.Ordinal))
			{
				obj["$ref"] = prefix + reference[1..];
			}
			foreach (var (_, child) in obj)
			{
				Rebase(child, prefix);
			}
		}
	}

	/// <summary>
	/// Turns a type's full name into a $defs key: the '+' of nested types becomes '.', letters,
	/// digits, '-', '.' and '_' stay, and everything else becomes '_', so "App.Outer+Shape" gives
	/// "App.Outer.Shape".
	/// </summary>
	private static string DefinitionName(Type type)
	{
		return string.Concat((type.FullName ?? type.Name).Select(x => x switch
		{
			'+' => '.',
			((>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or (>= '0' and <= '9') or '-' or '.' or '_') => x,
			_ => '_'
		}));
	}

	private static JsonObject Export(Type type, JsonSerializerOptions options, JsonObject defs)
	{
		// Maps the JSON pointer of each transformed node, such as "#/properties/items", to that
		// node so that later $ref pointers to it can be inlined.
		var exported = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
		var root = (JsonObject)JsonSchemaExporter.GetJsonSchemaAsNode(options, type, new JsonSchemaExporterOptions
		{
			TreatNullObliviousAsNonNullable = true,
			TransformSchemaNode = (context, schema) =>
			{
				// The attribute source is the property being described or, for the root node only,
				// the type itself; other nodes such as array items get none.
				var provider = context.PropertyInfo?.AttributeProvider ?? (context.Path.IsEmpty ? context.TypeInfo.Type : null);
				if (schema is not JsonObject obj)
				{
					return schema;
				}
				// A $ref to a node already recorded is replaced by a copy; its description and
				// x-model came from the original property and are reassigned below from this
				// node's own attributes.
				if (obj["$ref"]?.GetValue<string>() is { } reference && exported.TryGetValue(reference, out var def))
				{
					obj = (JsonObject)def.DeepClone();
					obj.Remove("description");
					obj.Remove("x-model");
				}
				// The root itself stays inline, which is also what stops the nested Export from
				// linking to itself endlessly.
				if (context.TypeInfo.PolymorphismOptions != null && !context.Path.IsEmpty)
				{
					var name = DefinitionName(context.TypeInfo.Type);
					if (!defs.ContainsKey(name))
					{
						defs[name] = null; //Prevent infinite recursion by pre-declaring the type, then overwriting the null with the actual schema
						var nested = Export(context.TypeInfo.Type, options, defs);
						// The nested export's pointers are relative to its own root, so they are
						// prefixed to land inside the new definition.
						Rebase(nested, "#/$defs/" + name);
						defs[name] = nested;
					}
					var link = new JsonObject { ["$ref"] = "#/$defs/" + name };
					// Nullability comes from the exporter's output for this position; a nullable
					// property yields {"anyOf":[{"$ref":"#/$defs/App.Shape"},{"type":"null"}]}.
					obj = AcceptsNull(obj)
						? new JsonObject
						{
							["anyOf"] = new JsonArray(link, new JsonObject { ["type"] = "null" })
						}
						: link;
				}
				if (provider is MemberInfo member && member.GetCustomAttribute<DescriptionAttribute>() is { } description)
				{
					obj["description"] = description.Description;
				}
				if (context.TypeInfo.Type == typeof(ObjectQuery))
				{
					obj["x-model"] = "query";
				}
				else if (context.TypeInfo.Type == typeof(ReferenceQuery))
				{
					obj["x-model"] = "reference-query";
				}
				else if (provider is MemberInfo typeMember && typeMember.GetCustomAttribute<EntityTypeAttribute>() is not null)
				{
					obj["x-model"] = "type";
				}
				else if (provider is MemberInfo valueMember && valueMember.GetCustomAttribute<ValueOfAttribute>() is { } valueOf)
				{
					obj["x-model"] = "value:" + valueOf.Field;
				}
				else if (provider is MemberInfo criteriaMember && criteriaMember.GetCustomAttribute<CriteriaOfAttribute>() is { } criteria && context.PropertyInfo is { } property)
				{
					// Names the serialized name of the sibling property whose CLR member name
					// equals criteria.Member; member Filter serialized as "filter" gives
					// "criteria:filter", and First throws when no sibling matches.
					obj["x-model"] = "criteria:" + options.GetTypeInfo(property.DeclaringType!).Properties.First(x => (x.AttributeProvider as MemberInfo)?.Name == criteria.Member).Name;
				}
				// Properties whose schema accepts null leave required, so ["id","note"] with note
				// typed ["string","null"] becomes ["id"]; an emptied list is removed.
				if (obj["required"] is JsonArray required && obj["properties"] is JsonObject properties)
				{
					foreach (var key in required.ToArray())
					{
						if (AcceptsNull(properties[key!.GetValue<string>()]))
						{
							required.Remove(key);
						}
					}
					if (required.Count == 0)
					{
						obj.Remove("required");
					}
				}
				// Escapes "~" before "/", so a segment "a/b" becomes "a~1b" and a literal "~1"
				// becomes "~01"; the root is recorded as "#".
				exported["#" + string.Concat(context.Path.ToArray().Select(x => "/" + x.Replace("~", "~0").Replace("/", "~1")))] = obj;
				return obj;
			}
		});
		return root;
	}

	/// <summary>
	/// Returns a sentence such as "the value.items[2] has no name", or null when nothing is found.
	/// </summary>
	public static string? Missing(JsonObject root, JsonNode? value)
	{
		return Missing(root, root, value, "the value");
	}

	/// <summary>
	/// The node a local JSON pointer such as "#/$defs/A/anyOf/0" names under root, or null when none does. An
	/// array takes the segment as an index; "~1" is decoded before "~0", so "~01" yields "~1" rather than "/".
	/// </summary>
	internal static JsonNode? Follow(JsonObject root, string reference)
	{
		JsonNode? target = root;
		// Dropping the leading '#' and empty segments makes "#" and "#/" name root itself.
		foreach (var key in reference[1..].Split('/', StringSplitOptions.RemoveEmptyEntries))
		{
			target = target switch
			{
				JsonArray array => int.TryParse(key, out var index) && index >= 0 && index < array.Count ? array[index] : null,
				JsonObject node => node[key.Replace("~1", "/").Replace("~0", "~")],
				_ => null
			};
		}
		return target;
	}

	private static string? Missing(JsonObject root, JsonObject schema, JsonNode? value, string path)
	{
		// Only local references are followed, and one that cannot be resolved reports nothing.
		if (schema["$ref"] is JsonValue { } references && references.TryGetValue(out string? reference) && reference.StartsWith('#'))
		{
			return Follow(root, reference) is JsonObject obj ? Missing(root, obj, value, path) : null;
		}
		if (value is null || value.GetValueKind() == JsonValueKind.Null)
		{
			return AllowsNull(schema) ? null : path + " is null";
		}
		switch (value)
		{
			case JsonObject obj:
				// Required names are checked before any property is descended into, so a missing
				// key is reported ahead of deeper problems.
				if (schema["required"] is JsonArray required)
				{
					foreach (var name in required)
					{
						if (name?.GetValue<string>() is { } key && !obj.ContainsKey(key))
						{
							return path + " has no " + key;
						}
					}
				}
				foreach (var (key, child) in obj)
				{
					// A boolean or absent additionalProperties leaves an unlisted property
					// unchecked.
					var childSchema = schema["properties"]?[key] as JsonObject ?? schema["additionalProperties"] as JsonObject;
					if (childSchema is null)
					{
						continue;
					}
					if (Missing(root, childSchema, child, path + "." + key) is { } missing)
					{
						return missing;
					}
				}
				break;
			// Only arrays with a single items schema are descended into; strings, numbers and
			// other scalars are never reported.
			case JsonArray arr when schema["items"] is JsonObject elementSchema:
				for (var i = 0; i < arr.Count; i++)
				{
					if (Missing(root, elementSchema, arr[i], $"{path}[{i}]") is { } missing)
					{
						return missing;
					}
				}
				break;
		}
		return null;
	}

	/// <summary>
	/// True only when stated outright: a type "null", a type array holding "null", or such an anyOf
	/// branch; {} gives false.
	/// </summary>
	private static bool AcceptsNull(JsonNode? schema)
	{
		if (schema?["anyOf"] is JsonArray alternatives && alternatives.Any(AcceptsNull))
		{
			return true;
		}
		return schema?["type"] switch
		{
			JsonValue v => v.TryGetValue(out string? type) && type == "null",
			JsonArray v => v.Any(x => x?.GetValue<string>() == "null"),
			_ => false
		};
	}

	/// <summary>
	/// Unlike AcceptsNull, a schema with no type, such as {} or an anyOf, lets null through, and
	/// anyOf branches are never examined.
	/// </summary>
	private static bool AllowsNull(JsonObject schema)
	{
		return schema["type"] switch
		{
			JsonValue v => v.TryGetValue(out string? type) && type == "null",
			JsonArray v => v.Any(x => x?.GetValue<string>() == "null"),
			_ => true
		};
	}
}
