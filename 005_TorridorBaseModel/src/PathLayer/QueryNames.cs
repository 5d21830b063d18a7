using System.Text.Json.Nodes;
using Torridor.Data.Model;

namespace Torridor.BaseModel.PathLayer;

/// <summary>
/// Translates the names in a query's JSON, in place, between the ids the query engine reads and
/// the keys people and files write: the sources' types, the filter's types, fields and references,
/// the sorts' and groups' fields and the tree. Fields are named relative to the type the query
/// lists, a reference's nested criterion relative to the type it reaches. A name that is already in
/// the wanted form is left as it is; toward ids, the first name that does not resolve is reported.
/// </summary>
public static class QueryNames
{
	/// <summary>Ids to keys in a whole query.</summary>
	public static void QueryToKeys(ModelCollection model, JsonObject query)
	{
		string? unused = null;
		var type = SourcesType(model, query, toKeys: true, ref unused);
		if (type is not null)
			PartsToKeys(model, type, query);
	}

	/// <summary>Keys to ids in a whole query; <paramref name="type"/> is the type it lists, when the sources name one.</summary>
	public static string? QueryToIds(ModelCollection model, JsonObject query, out EntityDefinition? type)
	{
		string? error = null;
		type = SourcesType(model, query, toKeys: false, ref error);
		return type is null ? error : error ?? PartsToIds(model, type, query);
	}

	/// <summary>Ids to keys in a query's parts besides its sources (filter, sorts, groups, tree), over <paramref name="listed"/>.</summary>
	public static void PartsToKeys(ModelCollection model, EntityDefinition listed, JsonObject parts)
	{
		string? unused = null;
		Parts(model, listed, parts, toKeys: true, ref unused);
	}

	/// <summary>Keys to ids in a query's parts besides its sources, over <paramref name="listed"/>.</summary>
	public static string? PartsToIds(ModelCollection model, EntityDefinition listed, JsonObject parts)
	{
		string? error = null;
		Parts(model, listed, parts, toKeys: false, ref error);
		return error;
	}

	/// <summary>Ids to keys in one criterion over <paramref name="subject"/>.</summary>
	public static void CriterionToKeys(ModelCollection model, EntityDefinition subject, JsonNode? criterion)
	{
		string? unused = null;
		Criterion(model, subject, criterion, toKeys: true, "criterion", ref unused);
	}

	/// <summary>
	/// Keys to ids in one criterion over <paramref name="subject"/>; <paramref name="path"/> words
	/// where it stands in the errors. Returns <paramref name="error"/> when one was given, else the
	/// first name that does not resolve.
	/// </summary>
	public static string? CriterionToIds(ModelCollection model, EntityDefinition subject, JsonNode? criterion, string path, string? error)
	{
		Criterion(model, subject, criterion, toKeys: false, path, ref error);
		return error;
	}

	private static EntityDefinition? SourcesType(ModelCollection model, JsonObject query, bool toKeys, ref string? error)
	{
		EntityDefinition? listed = null;
		if (query["sources"] is not JsonArray sources)
			return null;
		foreach (var source in sources.OfType<JsonObject>())
		{
			switch (source["$t"]?.GetValue<string>())
			{
				case "type":
					var type = Name(model, source, "typId", toKeys, ref error,
						id => model.TryGetById(id, out EntityDefinition entity) ? (entity, ModelNames.KeyOf(model, entity)) : default,
						key => ModelNames.ResolveType(model, key, out var problem) is { } entity ? (entity, problem) : (null, problem));
					listed ??= type;
					break;
				case "assoc":
					// The owner is an object, so the reference is named by its full key.
					var reference = Name(model, source, "fieldId", toKeys, ref error,
						id => model.TryGetById(id, out ReferenceField field) ? (field, field.FullKey) : default,
						key => model.GetByKey<ReferenceField>(key) is { } field ? (field, null) : (null, $"Unknown reference '{key}'"));
					listed ??= reference?.OtherEntity;
					break;
			}
		}

		return listed;
	}

	private static void Parts(ModelCollection model, EntityDefinition listed, JsonObject parts, bool toKeys, ref string? error)
	{
		Criterion(model, listed, parts["filter"], toKeys, "filter", ref error);
		foreach (var list in new[] { "sorts", "groups" })
			if (parts[list] is JsonArray items)
				foreach (var item in items.OfType<JsonObject>())
					Member<IField>(model, listed, item, "fieldId", toKeys, list == "sorts" ? "sort field" : "group field", ref error);

		Name(model, parts, "treeId", toKeys, ref error,
			id => model.TryGetById(id, out TreeDefinition tree) ? (tree, tree.FullKey) : default,
			key => model.GetByKey<TreeDefinition>(key) is { } tree ? (tree, null) : (null, $"Unknown tree '{key}'"));
	}

	private static void Criterion(ModelCollection model, EntityDefinition subject, JsonNode? node, bool toKeys, string path, ref string? error)
	{
		if (node is not JsonObject criterion)
			return;
		switch (criterion["$t"]?.GetValue<string>())
		{
			case "field" or "value":
				Member<FieldDefinition>(model, subject, criterion, "fieldId", toKeys, $"field of the {path}", ref error);
				break;
			case "assoc" or "repeat":
				var reference = Member<ReferenceField>(model, subject, criterion, "fieldId", toKeys, $"reference of the {path}", ref error);
				if (reference is not null)
					Criterion(model, reference.OtherEntity, criterion["searchCriterion"], toKeys, path, ref error);
				break;
			case "targets":
				Member<ReferenceField>(model, subject, criterion, "fieldId", toKeys, $"reference of the {path}", ref error);
				break;
			case "type":
				Name(model, criterion, "typId", toKeys, ref error,
					id => model.TryGetById(id, out EntityDefinition entity) ? (entity, ModelNames.KeyOf(model, entity)) : default,
					key => ModelNames.ResolveType(model, key, out var problem) is { } entity ? (entity, problem) : (null, problem));
				break;
			case "multi":
				if (criterion["criterions"] is JsonArray all)
					foreach (var each in all)
						Criterion(model, subject, each, toKeys, path, ref error);
				break;
			case "not":
				Criterion(model, subject, criterion["criterion"], toKeys, path, ref error);
				break;
		}
	}

	private static T? Member<T>(ModelCollection model, EntityDefinition subject, JsonObject owner, string property, bool toKeys,
		string what, ref string? error) where T : class, IField =>
		Name(model, owner, property, toKeys, ref error,
			id => model.TryGetById(id, out IField field) && field is T member ? (member, ModelNames.KeyOf(field.OwningEntity, field)) : default,
			key => ModelNames.ResolveMember<T>(subject, key, what, out var problem) is { } member ? (member, problem) : (null, problem));

	/// <summary>
	/// The item a property names, rewritten as a key or as an id string. An id that names nothing
	/// stays as it is; a key that names nothing is reported.
	/// </summary>
	private static T? Name<T>(ModelCollection model, JsonObject owner, string property, bool toKeys, ref string? error,
		Func<Guid, (T? Item, string? Key)> byId, Func<string, (T? Item, string? Error)> byKey) where T : class, IHasId
	{
		if (owner[property] is not JsonValue value || !value.TryGetValue<string>(out var text))
			return null;
		if (Guid.TryParse(text, out var id))
		{
			var (item, key) = byId(id);
			if (toKeys && key is not null)
				owner[property] = key;
			return item;
		}

		var (found, problem) = byKey(text);
		if (found is null)
			error ??= problem;
		else if (!toKeys)
			owner[property] = found.Id.ToString();
		return found;
	}
}
