using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.FieldTypes;
using Torridor.BaseModel.PathLayer;
using Torridor.BaseModel.Widgets;
using Torridor.Data;
using Torridor.Data.CoreModel;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Diagnostics;

using BaseModelEntities = Torridor.BaseModel.Entities;
using File = Torridor.BaseModel.Entities.File;


namespace Torridor.Core;

/// <summary>
/// Upgrade steps keyed by schema version; each step moves a stored database forward by exactly one
/// version.
/// </summary>
internal static class DataMigrations
{
	// ------------------------------------------------------------------------
	public const int FirstVersion = 27;

	/// <summary>
	/// Indexed by source version (FirstVersion-based).
	/// Each step advances the version by 1.
	/// </summary>
	public static readonly Action<DbSession>[] All =
	[
		Migration_Version_27_To_28,
		Migration_Version_28_To_29,
		Migration_Version_29_To_30,
		Migration_Version_30_To_31,
		Migration_Version_31_To_32,
		Migration_Version_32_To_33,
	];

	// ------------------------------------------------------------------------
	/// <summary>
	/// v29 → v30: query, layout and link field values are rewritten in canonical form; only values
	/// that change are written.
	/// </summary>
	private static void Migration_Version_29_To_30(DbSession session)
	{
		ModelCollection model = session.ModelCollection;
		// The object list is materialised before any field value is written, so SetFldValue does
		// not change the sequence being enumerated.
		foreach((Guid objGuid, Guid entityGuid) in session.EnumerateObjs().ToArray())
		{
			if(!model.TryGetById(entityGuid, out EntityDefinition? entity))
				continue;

			foreach(FieldDefinition fld in entity.GetAllFieldDefinitions())
			{
				if(fld.IsComputed)
					continue;

				string text;
				string? canonical;

				// Only query, layout and link fields are canonicalised; fields of other types are
				// left as stored.
				if(fld.FieldTypeInstance is QueryField or LayoutField or LinkField)
				{
					// Field values are stored as UTF-16 text. An empty value means no content, so
					// nothing is written for it.
					text = Encoding.Unicode.GetString(session.GetFldValue(objGuid, fld.Id));
					if(text.Length == 0)
						continue;

					canonical = null;
					if(fld.FieldTypeInstance is QueryField)
						canonical = CanonicalQueryJson(model, text, typeof(ObjectQuery));
					else if(fld.FieldTypeInstance is LayoutField)
						canonical = CanonicalLayout(model, text);
					else if(fld.FieldTypeInstance is LinkField)
						canonical = CanonicalLink(model, text);

					// A null result means the value was unreadable or already canonical; either
					// way the stored bytes are left untouched.
					if(canonical is not null && canonical != text)
						session.SetFldValue(objGuid, fld.Id, Encoding.Unicode.GetBytes(canonical));
				}
			}
		}
	}

	/// <summary>
	/// Canonicalises a query JSON value of the given CLR type: the re-encoded string when it
	/// changed; null otherwise.
	/// </summary>
	private static string? CanonicalQueryJson(ModelCollection model, string text, Type type)
	{
		JsonNode node;
		bool changed = false;

		// When the strict options can read the value, the raw text is kept as the node, so member
		// order and content stay as written unless a filter below changes.
		if(SafeJson.Deserialize(text, type, QueryJson.Options).Error is null)
			node = SafeJson.Parse(text).Value!;
		else
		{
			// strict deserialisation failed — re-encode what the lenient options can read
			object? tolerant = SafeJson.Deserialize(text, type, LenientQueryJson).Value;
			if(tolerant is null)
				return null;

			// Re-serialising the lenient result drops unknown members. This counts as a change
			// even when only member order differs.
			node = JsonSerializer.SerializeToNode(tolerant, type, QueryJson.Options)!;
			changed = true;
		}

		changed |= CanonicalFilters(model, node);
		if(!changed)
			return null;

		return node.ToJsonString(QueryJson.Options);
	}

	/// <summary>
	/// Canonicalises tagged-query filter nodes in place, returning whether any changed: a `field` condition on a
	/// searchable field whose filter the strict options can't read gets the lenient re-encoding.
	/// </summary>
	private static bool CanonicalFilters(ModelCollection model, JsonNode? node)
	{
		bool changed = false;

		if(node is JsonArray arr)
		{
			foreach(JsonNode? element in arr)
				changed |= CanonicalFilters(model, element);
		}
		else if(node is JsonObject obj)
		{
			// A filter is checked only when the node is tagged "field", has a parseable field id,
			// names a known model field and that field is searchable. Any of these missing leaves
			// it as is.
			if(obj["$t"]?.GetValue<string>() == "field"
				&& Guid.TryParse(obj["fieldId"]?.GetValue<string>(), out Guid fieldGuid)
				&& obj["filter"] is JsonNode filterNode
				&& model.TryGetById(fieldGuid, out FieldDefinition? field)
				&& field.FieldTypeInstance is ISearchableFieldType sf)
			{
				string filterJson = filterNode.ToJsonString();

				if(SafeJson.Deserialize(filterJson, sf.FilterType, QueryJson.Options).Error is not null)
				{
					// a filter the strict options can't read — rewrite it tolerantly
					object? tolerant = SafeJson.Deserialize(filterJson, sf.FilterType, LenientQueryJson).Value;

					if(tolerant is not null)
					{
						obj["filter"] = JsonSerializer.SerializeToNode(tolerant, sf.FilterType, QueryJson.Options);
						changed = true;
					}
				}
			}

			// Iterates over a snapshot, because the recursion may replace child nodes of this
			// object.
			foreach((string _, JsonNode? val) in obj.ToArray())
				changed |= CanonicalFilters(model, val);
		}

		return changed;
	}

	/// <summary>
	/// Query options that skip unknown members, for the re-deserialise of a value whose
	/// property names don't all bind.
	/// </summary>
	private static readonly JsonSerializerOptions LenientQueryJson = new(QueryJson.Options)
	{
		UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Skip,
	};

	/// <summary>
	/// Canonicalises a layout's per-control `ControlData` with the same rules as a query, for
	/// controls whose widget declares a typed shape using the query options;
	/// the re-encoded string when any value changed, null otherwise.
	/// </summary>
	private static string? CanonicalLayout(ModelCollection model, string text)
	{
		JsonNode? doc = SafeJson.Parse(text).Value;
		if(doc is null)
			return null;

		bool changed = false;
		foreach(JsonObject control in LayoutJson.Controls(doc))
		{
			Guid? id = LayoutJson.Id(control["ControlId"]);
			if(id is null || !model.WidgetsById.TryGetValue(id.Value, out WidgetDeclaration? widget))
				continue;

			// only shapes tagged with the query options are canonicalised
			if(widget.Data is not TypedJsonShape shape || shape.Options != QueryJson.Options)
				continue;

			JsonNode? data = control["ControlData"];
			// Controls with missing or JSON null data are skipped; an explicit null would
			// otherwise be sent into query deserialisation.
			if(data is null || data.GetValueKind() == JsonValueKind.Null)
				continue;

			string? canonical = CanonicalQueryJson(model, data.ToJsonString(QueryJson.Options), shape.Type);
			if(canonical is not null)
			{
				control["ControlData"] = JsonNode.Parse(canonical);
				changed = true;
			}
		}

		if(!changed)
			return null;

		// The layout is written compactly, so the stored text can change form even where only one
		// control differed.
		return doc.ToJsonString(CompactJson.Options);
	}

	/// <summary>
	/// Canonicalises the queries encoded in a link value's route parameters, returning the
	/// new value or null when nothing changes. Each query-type parameter is re-encoded
	/// through <see cref="CanonicalQueryJson"/>.
	/// </summary>
	private static string? CanonicalLink(ModelCollection model, string link)
	{
		// The route is matched on the path alone. The stripped suffix is added back unchanged
		// after the route is rebuilt.
		string path = UriParameters.Strip(link);

		(RouteDeclaration route, (string Name, string Value)[] pairs)? match = BaseModel.FieldTypes.LinkField.Route(model, path);
		if(match is not { } m)
			return null;

		List<string> values = [];
		bool changed = false;

		foreach(RouteSegment segment in m.route.Segments)
		{
			if(!segment.IsParameter)
				continue;

			// A parameter that is missing from the matched pairs is treated as an empty string.
			string value = m.pairs.FirstOrDefault(x => x.Name == segment.Text).Value ?? "";

			// a query parameter holding a plain GUID is left as is
			if(segment.Kind == RouteParameterKind.Query && !Guid.TryParse(value, out _))
			{
				string? canonical = CanonicalQueryJson(model, value, typeof(ObjectQuery));
				if(canonical is not null)
				{
					value = canonical;
					changed = true;
				}
			}

			values.Add(value);
		}

		if(!changed)
			return null;

		// The path length is taken from the stripped string; this relies on Strip keeping a prefix
		// of the link.
		return RouteDeclaration.Link(m.route.Template, values.ToArray()) + link[path.Length..];
	}

	private static void Migration_Version_30_To_31(DbSession session)
	{
		// The service user must exist; the null-forgiving Value throws otherwise.
		User service = session.GetObjFromGuid<User>(session.DbEnvironment.ServiceUserId)!.Value;

		BaseModelDatabase.CreateBuiltInActionRules(session, service);

		// Rule commands change from the "::" separator to "." here; the v32 → v33 step converts
		// them back.
		foreach(ActionRule rule in session.Search<ActionRule>())
			rule.Command = rule.Command.Replace("::", ".");

		// when no active user holds the owner role yet, every active user gets it
		Role owner = session.GetObjFromGuid<Role>(BuiltInRoles.Owner)!.Value;
		User[] users = session.Search<User>()
			.Where(x => x.ObjId != session.DbEnvironment.ServiceUserId && x.RemovedAt == default)
			.ToArray();

		// If any active non-service user already holds the owner role, no roles are added at all.
		if(users.Any(x => x.Roles.Contains(owner)))
			return;

		foreach(User user in users)
			user.Roles.Add(owner);
	}

	private static void Migration_Version_31_To_32(DbSession session)
	{
		foreach(ObjectLayout layout in session.Search<ObjectLayout>())
		{
			string? rewritten = ReferenceQueriesWithoutSources(layout.JsonData);
			if(rewritten is not null)
				layout.JsonData = rewritten;
		}

		foreach(Dashboard dashboard in session.Search<Dashboard>())
		{
			string? rewritten = ReferenceQueriesWithoutSources(dashboard.JsonData);
			if(rewritten is not null)
				dashboard.JsonData = rewritten;
		}
	}

	/// <summary>
	/// Drops the `sources` member from the configuration of the quick-access and reference controls in a stored
	/// layout's JSON; unparseable JSON and controls without the member are left untouched. Returns the new JSON or
	/// null when nothing changed.
	/// </summary>
	private static string? ReferenceQueriesWithoutSources(string json)
	{
		JsonNode? doc = SafeJson.Parse(json).Value;
		if(doc is null)
			return null;

		bool changed = false;
		foreach(JsonObject control in BaseModel.Widgets.LayoutJson.Controls(doc))
		{
			Guid id = GuidOf(control["ControlId"]);
			// These two control ids are the quick-access and reference controls whose "sources"
			// member is dropped.
			if((id == new Guid("3f33a496-f810-44bb-813f-13fa31af6e3b") || id == new Guid("c0d3a5e2-4b1f-4f86-9a57-2e8b6d14f7a9"))
				&& control["ControlData"] is JsonObject data
				&& data.Remove("sources"))
				changed = true;
		}

		return changed ? doc.ToJsonString() : null;
	}

	private static void Migration_Version_28_To_29(DbSession session)
	{
		User service = session.GetObjFromGuid<User>(session.DbEnvironment.ServiceUserId)!.Value;

		BaseModelDatabase.CreateBuiltInFieldRules(session, service);

		// `IsPartOfObject` flags on lazy reference ends naming the tag entity are cleared
		if(session.ModelCollection.References.Any(x => IsTagEndPartOfObject(x.Source.Data) || IsTagEndPartOfObject(x.Target.Data)))
			ModelStore.Rewrite(session.DbEnvironment, stored => stored with
			{
				References = [.. stored.References.Select(x => x with
				{
					Source = TagEndNotPartOfObject(x.Source),
					Target = TagEndNotPartOfObject(x.Target),
				})],
			});

		// Rule replacement below runs only for setups that have Meta enabled.
		if(!session.DbEnvironment.Setup.Meta)
			return;

		Role everyone = session.GetObjFromGuid<Role>(BuiltInRoles.Everyone)!.Value;

		// any existing current-user rule over User on the everyone role gives way to the built-in own-account rule
		foreach(ObjectRule legacy in everyone.ObjectRules.ToArray())
		{
			if(legacy.ObjId == BuiltInRules.OwnAccount
				|| legacy.TargetType != User.TypId.ToString()
				|| legacy.Predicate != "this[$.CurrentUser=true]")
				continue;

			Guid linkId = everyone.ObjectRulesLink(legacy).ObjId;
			// The link object is deleted only if it still exists; a zero type id means it has
			// already been removed.
			if(session.GetTypId(linkId) != Guid.Empty)
				session.DeleteObj(linkId);

			session.DeleteObj(legacy.ObjId);
		}

		// The own-account rule is created after the legacy rules are removed, so it replaces them.
		BaseModelDatabase.CreateOwnAccountRule(session, service);
	}

	private static bool IsTagEndPartOfObject(ReferenceFieldData? end)
		=> end is { IsLazy: true, IsPartOfObject: true } && end.EntityRef.Key == "BaseModel::Tag";

	private static ReferenceFieldData? TagEndNotPartOfObject(ReferenceFieldData? end)
		=> IsTagEndPartOfObject(end) ? end! with { IsPartOfObject = false } : end;

	private static void Migration_Version_27_To_28(DbSession session)
	{
		Guid reqFlagsFld = Guid.Parse("100ea57b-cc97-4cd0-9a6c-fb9265a7faea");
		Guid fldTypeFld = Guid.Parse("357523c9-efc1-4a58-803f-e25413f7a1d1");
		Guid queryType = Guid.Parse("3c6f1a52-8e47-4d2b-9a0e-5f7b21c48d93");
		Guid queryFld = Guid.Parse("bc5556a8-83a2-41b9-837c-aa423c1f2440");
		Guid newQueryFld = Guid.Parse("e113ef8d-4cae-4446-a9b2-5ed008217ef9");

		// Objects of the field-definition entity whose field type is the query type have their query value moved to
		// the new column; the query field values of every object are re-encoded.
		ModelCollection model = session.ModelCollection;
		foreach((Guid objGuid, Guid entityGuid) in session.EnumerateObjs().ToArray())
		{
			if(entityGuid == reqFlagsFld)
			{
				ReadOnlySpan<byte> fieldTypeBytes = session.GetFldValue(objGuid, fldTypeFld);
				// A field-type value is compared only when it is exactly 16 bytes long, a raw
				// Guid.
				if(fieldTypeBytes.Length == 16
					&& MemoryMarshal.Read<Guid>(fieldTypeBytes) == queryType)
				{
					byte[] oldValue = session.GetFldValue(objGuid, queryFld).ToArray();
					if(oldValue.Length != 0)
					{
						// The value is copied to the new column before the old one is cleared; an
						// empty value is neither moved nor cleared.
						session.SetFldValue(objGuid, newQueryFld, oldValue);
						session.SetFldValue(objGuid, queryFld, default);
					}
				}
			}

			if(!model.TryGetById(entityGuid, out EntityDefinition? entity))
				continue;

			foreach(FieldDefinition fld in entity.GetAllFieldDefinitions())
			{
				if(fld.IsComputed || fld.FieldTypeInstance is not BaseModel.FieldTypes.QueryField)
					continue;

				string text = Encoding.Unicode.GetString(session.GetFldValue(objGuid, fld.Id));
				if(text.Length == 0)
					continue;

				// Values that won't deserialise as ObjectQuery are skipped and left as stored.
				if(SafeJson.Deserialize<ObjectQuery>(text.AsSpan(), QueryJson.Options).Value is not ObjectQuery query)
					continue;

				string encoded = query.Encode();
				if(encoded != text)
					session.SetFldValue(objGuid, fld.Id, Encoding.Unicode.GetBytes(encoded));
			}
		}
	}

	/// <summary>
	/// v32 → v33: dotted model keys are converted to the `::` form in setting keys and values, layouts, dashboards,
	/// rule predicates and commands, and in plugin source files.
	/// </summary>
	private static void Migration_Version_32_To_33(DbSession session)
	{
		// settings, in place
		foreach(Setting setting in session.Search<Setting>())
		{
			string key = setting.Key;
			switch(key)
			{
			case "BaseModel.Pins.ObjHeader":
			case "BaseModel.Pins.List":
				if(SafeJson.Parse(setting.JsonData).Value is JsonArray pins)
					setting.JsonData = new JsonArray(pins.Select(x => (JsonNode)ModelDocumentConversions.FromDotted(x!.GetValue<string>())).ToArray()).ToJsonString();
				break;

			case "Directory.Shortcuts":
				if(SafeJson.Parse(setting.JsonData).Value is JsonObject shortcuts)
					setting.JsonData = new JsonObject(shortcuts.Select(x => KeyValuePair.Create(
						IsShortcutActionId(x.Key) ? x.Key : ModelDocumentConversions.FromDotted(x.Key),
						x.Value?.DeepClone()))).ToJsonString();
				break;
			}

			// The key is converted after the switch, because the switch has to match the old
			// dotted names.
			setting.Key = ModelDocumentConversions.FromDotted(key);
		}

		// layouts and dashboards
		foreach(ObjectLayout layout in session.Search<ObjectLayout>())
		{
			if(ColonQualifiedLayout(layout.JsonData) is string jsonData)
				layout.JsonData = jsonData;
			if(ColonQualifiedLayout(layout.CardData) is string cardData)
				layout.CardData = cardData;
		}

		foreach(Dashboard dashboard in session.Search<Dashboard>())
		{
			if(ColonQualifiedLayout(dashboard.JsonData) is string dashboardData)
				dashboard.JsonData = dashboardData;
		}

		// rules
		foreach(ObjectRule rule in session.Search<ObjectRule>())
			rule.Predicate = ColonQualifiedPredicate(rule.Predicate);
		foreach(FieldRule rule in session.Search<FieldRule>())
			rule.Predicate = ColonQualifiedPredicate(rule.Predicate);
		foreach(ActionRule rule in session.Search<ActionRule>())
		{
			rule.Predicate = ColonQualifiedPredicate(rule.Predicate);
			rule.Command = ModelDocumentConversions.FromDotted(rule.Command);
		}

		// plugin .cs files, when a blob store is set up
		IBlobStore? blobs = session.DbEnvironment.Setup.Blobs;
		if(blobs is null)
			return;

		// The search results are materialised first, so walking plugin folders and writing file
		// values doesn't change the sequence being enumerated.
		foreach(Plugin plugin in session.Search<Plugin>().ToArray())
		{
			if(plugin.Root is not { } root)
				continue;
			ColonQualifiedPluginFiles(session, blobs, root, plugin.Key);
		}
	}

	private static bool IsShortcutActionId(string id)
	{
		// Only the first dotted segment decides the domain. Shortcuts for these built-in action
		// domains keep their dotted ids; every other key is converted.
		string domain = id.Split('.')[0];
		return domain is "General" or "Search" or "Table" or "Layout";
	}

	/// <summary>
	/// Converts dotted keys to `::` in a layout/dashboard's document JSON — the item "Command" values of one built-in
	/// control and the tree "Key" of another; returns null when nothing changed or the JSON doesn't parse.
	/// </summary>
	private static string? ColonQualifiedLayout(string json)
	{
		JsonNode? doc = SafeJson.Parse(json).Value;
		if(doc is null)
			return null;

		bool changed = false;
		foreach(JsonObject control in BaseModel.Widgets.LayoutJson.Controls(doc))
		{
			Guid id = GuidOf(control["ControlId"]);

			if(id == new Guid("f7bc16ba-16b9-4582-b895-fd1ba0dcda70")
				&& control["ControlData"] is JsonArray items)
			{
				foreach(JsonObject item in items.OfType<JsonObject>())
				{
					if(item["Command"] is JsonValue { } command
						&& command.TryGetValue<string>(out string? commandKey)
						&& commandKey.Contains('.'))
					{
						item["Command"] = ModelDocumentConversions.FromDotted(commandKey);
						changed = true;
					}
				}
			}
			else if(id == new Guid("d753aad7-b634-4671-aedd-79ecb97af09f")
				&& control["ControlData"] is JsonObject data
				&& data["Tree"] is JsonObject tree)
			{
				if(tree["Key"] is JsonValue { } key
					&& key.TryGetValue<string>(out string? treeKey)
					&& treeKey.Contains('.'))
				{
					tree["Key"] = ModelDocumentConversions.FromDotted(treeKey);
					changed = true;
				}
			}
		}

		return changed ? doc.ToJsonString() : null;
	}

	/// <summary>
	/// Steps through a predicate's tokens and rewrites each identifier that follows a `.` token to the `::` form;
	/// returns the predicate unchanged when there is none.
	/// </summary>
	private static string ColonQualifiedPredicate(string predicate)
	{
		PathLangTokenizer tokenizer = new(predicate);
		StringBuilder sb = new(predicate.Length);
		int emitted = 0;
		// EOF serves as "no previous token", so an identifier at the start is never rewritten.
		TokenKind previous = TokenKind.EOF;

		Token token = tokenizer.GetNextToken();
		while(token.Kind != TokenKind.EOF)
		{
			if(token.Kind == TokenKind.SimpleIdentifierOrFunctionName && previous == TokenKind.Dot)
			{
				// Copies the text up to the single preceding dot and writes "::" in its place;
				// emitted moves to the identifier, which is kept. "this.Name" becomes "this::Name".
				sb.Append(predicate, emitted, token.Text.Start - 1 - emitted).Append("::");
				emitted = token.Text.Start;
			}

			previous = token.Kind;
			token = tokenizer.GetNextToken();
		}

		// When emitted is still 0, no identifier followed a dot and the original string is
		// returned without copying.
		return emitted == 0 ? predicate : sb.Append(predicate, emitted, predicate.Length - emitted).ToString();
	}

	/// <summary>
	/// Converts quoted dotted keys in a plugin's .cs source files to the `::` form: where the converted key names a
	/// model item, or where the key lies under the plugin's own key and is none of the plugin's text ids, namespaces
	/// or declared types. Files whose blob can't be read are skipped. Converted sources are stored as fresh blobs and
	/// the file's content key is updated with the new blob id and length.
	/// </summary>
	private static void ColonQualifiedPluginFiles(DbSession session, IBlobStore blobs, Folder root, string pluginKey)
	{
		List<(Guid ObjGuid, string Name, byte[] ContentKey, string Text)> files = [];
		CollectFiles(root);

		// text ids declared by the plugin's JSON files (`{domain}.{key}`)
		HashSet<string> textIds = new(StringComparer.Ordinal);
		foreach((Guid _, string name, byte[] _, string text) in files)
		{
			if(!name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
				continue;

			if(SafeJson.Parse(text).Value?["text"] is not JsonObject domains)
				continue;

			foreach((string domain, JsonNode? node) in domains)
			{
				if(node is JsonObject entries)
					textIds.UnionWith(entries.Select(x => $"{domain}.{x.Key}"));
			}
		}

		// namespaces and types declared in the plugin's own sources
		HashSet<string> namespaces = new(StringComparer.Ordinal);
		HashSet<string> types = new(StringComparer.Ordinal);
		foreach((Guid _, string name, byte[] _, string text) in files)
		{
			if(!name.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
				continue;

			string[] declared = Regex.Matches(text, @"\bnamespace\s+([\w.]+)").Select(x => x.Groups[1].Value).ToArray();
			namespaces.UnionWith(declared);
			types.UnionWith(Regex.Matches(text, @"\b(?:class|record|struct|interface|enum)\s+(\w+)")
				.SelectMany(x => declared.Select(n => $"{n}.{x.Groups[1].Value}")));
		}

		foreach((Guid objGuid, string name, byte[] contentKey, string text) in files)
		{
			if(!name.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
				continue;

			// Matches a quoted string that starts with an identifier, then a dot, then an
			// uppercase letter or underscore, running to the closing quote with no whitespace or
			// backslash inside. "Sales.Order" matches; "a.b" and "x.y z" do not.
			string converted = Regex.Replace(text, "\"([A-Za-z_]\\w*\\.[A-Z_][^\"\\s\\\\]*)\"", ConvertKey);
			if(converted == text)
				continue;

			// a fresh blob under a new id, referenced from the file's content key
			byte[] bytes = Encoding.UTF8.GetBytes(converted);
			Guid newBlob = Guid.NewGuid();
			// The new blob is stored before the content key points at it, so the file never refers
			// to a blob that is missing.
			blobs.PutAsync(BlobKeyOf(newBlob), bytes).GetAwaiter().GetResult();

			// The content key holds the blob id in bytes 0 to 15 and the content length as a long
			// in bytes 16 to 23. CollectFiles only keeps keys of at least 32 bytes, so both writes
			// fit.
			MemoryMarshal.Write(contentKey, ref newBlob);
			Span<byte> lenBytes = contentKey.AsSpan(16);
			long contentLen = bytes.Length;
			MemoryMarshal.Write(lenBytes, ref contentLen);

			session.SetFldValue(objGuid, File.Fields.Content, contentKey);

			string ConvertKey(Match x)
			{
				string key = x.Groups[1].Value;
				string targetKey = ModelDocumentConversions.FromDotted(key);
				// A key whose colon form names a model item is always converted, whoever owns it.
				if(session.ModelCollection.GetByKey<IModelItem>(targetKey) is not null)
					return $"\"{targetKey}\"";

				// Keys under the plugin's own key are converted unless they are a text id, a
				// declared namespace, a declared type or a member path below a type. With declared
				// type "Acme.Widgets.Panel", "Acme.Widgets.Panel.Title" is left alone.
				if(key.StartsWith(pluginKey + ".", StringComparison.Ordinal))
				{
					if(textIds.Contains(key) || namespaces.Contains(key) || types.Any(t => key == t || key.StartsWith(t + ".", StringComparison.Ordinal)))
						return x.Value;

					return $"\"{targetKey}\"";
				}

				// Keys outside the plugin's key that name no model item stay as written.
				return x.Value;
			}
		}

		// collects every file under the folder whose content blob can be read
		void CollectFiles(Folder folder)
		{
			Folder subFolder = default;
			File file = default;
			foreach(FileSystemEntry child in folder.Children)
			{
				if(Folder.TryCastFrom(child, out subFolder))
					CollectFiles(subFolder);
				else if(File.TryCastFrom(child, out file))
				{
					byte[] contentKey = [.. session.GetFldValue(file.ObjId, File.Fields.Content)];
					// Files with short content keys or blobs that can't be read are skipped, so
					// they are never rewritten.
					if(contentKey.Length < 32
						|| ReadBlob(blobs, BlobKeyOf(MemoryMarshal.Read<Guid>(contentKey))) is not byte[] bytes)
						continue;

					files.Add((file.ObjId, file.Name, contentKey, Encoding.UTF8.GetString(bytes)));
				}
			}
		}
	}

	// ------------------------------------------------------------------------
	// helpers

	private static BlobKey BlobKeyOf(Guid blob) => new("blobs", blob.ToString());

	private static byte[]? ReadBlob(IBlobStore blobs, BlobKey key)
		=> blobs.GetAsync(key).GetAwaiter().GetResult();

	private static Guid GuidOf(JsonNode? node)
		=> node is JsonValue value
			&& value.TryGetValue(out string? s)
			&& Guid.TryParse(s, out Guid guid)
			? guid : Guid.Empty;
}
