/*
 * Computes the list of edits that turns one ModelData into another of the same key. Types, fields
 * and references are matched by Id, and labels by language and key. Adds and updates come first,
 * in the order types, fields, references; removals follow in the reverse order, references,
 * fields, types; label edits come last.
 */
using System.Collections.Immutable;

namespace Torridor.Data.Model;

static class ModelDiff
{
	/// <summary>
	/// Returns the edits that transform <paramref name="from"/> into <paramref name="to"/>, or no edits and an error
	/// if they belong to different models. Elements are matched by their GUIDs; elements only in <paramref name="from"/>
	/// are removed, elements only in <paramref name="to"/> are added, and differing elements are updated.
	/// </summary>
	public static (ImmutableArray<ModelEdit> Edits, string? Error) Between(ModelData from, ModelData to)
	{
		// Keys are compared ordinally, so keys differing only in case count as different models.
		if (!string.Equals(from.Key, to.Key, StringComparison.Ordinal))
			return ([], $"Cannot diff model '{from.Key}' against '{to.Key}'.");

		var edits = ImmutableArray.CreateBuilder<ModelEdit>();
		var model = to.Key;

		// Import keys are compared as an ordered sequence, so reordering the imports alone emits a
		// model update.
		if (!string.Equals(from.Name, to.Name, StringComparison.Ordinal)
			|| from.Version != to.Version
			|| !from.ImportedModelKeys.SequenceEqual(to.ImportedModelKeys, StringComparer.Ordinal))
			edits.Add(ModelEditing.UpdateModel(model, to.Name, to.ImportedModelKeys, to.Version));

		// ToDictionary throws if either side holds two elements with the same Id.
		var typesFrom = from.TypeDefinitions.ToDictionary(x => x.Id);
		var typesTo = to.TypeDefinitions.ToDictionary(x => x.Id);
		var fieldsFrom = from.FieldDefinitions.ToDictionary(x => x.Id);
		var fieldsTo = to.FieldDefinitions.ToDictionary(x => x.Id);
		var referencesFrom = from.References.ToDictionary(x => x.Id);
		var referencesTo = to.References.ToDictionary(x => x.Id);

		// An element whose stored copy compares unequal with != is sent whole as an update, not as
		// a per-property change.
		foreach (var entity in to.TypeDefinitions)
		{
			if (!typesFrom.TryGetValue(entity.Id, out var existing))
				edits.Add(ModelEditing.AddEntity(model, entity));
			else if (existing != entity)
				edits.Add(ModelEditing.UpdateEntity(model, entity));
		}

		foreach (var field in to.FieldDefinitions)
		{
			if (!fieldsFrom.TryGetValue(field.Id, out var existing))
				edits.Add(ModelEditing.AddField(model, field));
			else if (existing != field)
				edits.Add(ModelEditing.UpdateField(model, field));
		}

		foreach (var reference in to.References)
		{
			if (!referencesFrom.TryGetValue(reference.Id, out var existing))
				edits.Add(ModelEditing.AddReference(model, reference));
			else if (existing != reference)
				edits.Add(ModelEditing.UpdateReference(model, reference));
		}

		// Removals run references, then fields, then types: the reverse of the add order.
		foreach (var reference in from.References)
			if (!referencesTo.ContainsKey(reference.Id))
				edits.Add(ModelEditing.RemoveReference(model, reference.Id));

		foreach (var field in from.FieldDefinitions)
			if (!fieldsTo.ContainsKey(field.Id))
				edits.Add(ModelEditing.RemoveField(model, field.Id));

		foreach (var entity in from.TypeDefinitions)
			if (!typesTo.ContainsKey(entity.Id))
				edits.Add(ModelEditing.RemoveEntity(model, entity.Id));

		// A duplicate (Language, Key) pair on either side makes ToDictionary throw.
		var labelsFrom = from.Labels.ToDictionary(x => (x.Language, x.Key), x => x.Text);
		var labelsTo = to.Labels.ToDictionary(x => (x.Language, x.Key), x => x.Text);

		foreach (var ((language, key), text) in labelsTo)
			if (!labelsFrom.TryGetValue((language, key), out var existing) || existing != text)
				edits.Add(ModelEditing.SetLabel(model, language, key, text));

		// A label missing from the target is removed by setting its text to null rather than by a
		// separate remove edit.
		foreach (var (language, key) in labelsFrom.Keys)
			if (!labelsTo.ContainsKey((language, key)))
				edits.Add(ModelEditing.SetLabel(model, language, key, null));

		// A null error marks success, even when the edit list is empty because the two models are
		// equal.
		return (edits.ToImmutable(), null);
	}
}
