using System;
using System.Collections.Immutable;

namespace Torridor.Data.Model;

/// <summary>
/// Immutability gives nothing away: an item is shared by every snapshot that includes
/// it. Editing therefore never mutates - it returns a new copy, with a new version,
/// and the document keeps it. These are the copies. Each returns the model unchanged,
/// the same instance, when there is nothing to change, so an edit that changed
/// nothing is not an edit at all.
/// </summary>
internal static class ModelEdits
{
	/// <summary>
	/// Copy of the entity with that id, except that it is update's; or unchanged.
	/// </summary>
	public static ModelData WithEntity(this ModelData model, Guid entityId, Func<EntityData, EntityData> update)
	{
		// The entity is found by its Id. When no entity has that id, update is never called.
		var replaced = ReplaceById(model.TypeDefinitions, entityId, e => e.Id, update);
		// ImmutableArray equality compares the underlying array reference. ReplaceById hands back
		// the same array when nothing changed, so this test costs nothing and the model instance
		// is kept.
		return replaced.Equals(model.TypeDefinitions) ? model : model with { TypeDefinitions = replaced };
	}

	/// <summary>
	/// Copy of the field with that id, except that it is update's; or unchanged.
	/// </summary>
	public static ModelData WithField(this ModelData model, Guid fieldId, Func<FieldData, FieldData> update)
	{
		var replaced = ReplaceById(model.FieldDefinitions, fieldId, f => f.Id, update);
		return replaced.Equals(model.FieldDefinitions) ? model : model with { FieldDefinitions = replaced };
	}

	/// <summary>
	/// Copy of the reference with that id, except that it is update's; or unchanged.
	/// </summary>
	public static ModelData WithReference(this ModelData model, Guid referenceId,
		Func<ReferenceData, ReferenceData> update)
	{
		var replaced = ReplaceById(model.References, referenceId, r => r.Id, update);
		return replaced.Equals(model.References) ? model : model with { References = replaced };
	}

	/// <summary>
	/// Copy with the entity added. The caller keeps ids unique; nothing here checks.
	/// </summary>
	public static ModelData AddEntity(this ModelData model, EntityData entity) =>
		model with { TypeDefinitions = model.TypeDefinitions.Add(entity) };

	/// <summary>
	/// Copy with the reference added.
	/// </summary>
	public static ModelData AddReference(this ModelData model, ReferenceData reference) =>
		model with { References = model.References.Add(reference) };

	/// <summary>
	/// Copy with the field added.
	/// </summary>
	public static ModelData AddField(this ModelData model, FieldData field) =>
		model with { FieldDefinitions = model.FieldDefinitions.Add(field) };

	/// <summary>
	/// Copy without the entity; or unchanged, when it was not there.
	/// </summary>
	public static ModelData RemoveEntity(this ModelData model, Guid entityId)
	{
		var removed = RemoveById(model.TypeDefinitions, entityId, e => e.Id);
		return removed.Equals(model.TypeDefinitions) ? model : model with { TypeDefinitions = removed };
	}

	/// <summary>
	/// Copy without the field; or unchanged, when it was not there.
	/// </summary>
	public static ModelData RemoveField(this ModelData model, Guid fieldId)
	{
		var removed = RemoveById(model.FieldDefinitions, fieldId, f => f.Id);
		return removed.Equals(model.FieldDefinitions) ? model : model with { FieldDefinitions = removed };
	}

	/// <summary>
	/// Copy without the reference; or unchanged, when it was not there.
	/// </summary>
	public static ModelData RemoveReference(this ModelData model, Guid referenceId)
	{
		var removed = RemoveById(model.References, referenceId, r => r.Id);
		return removed.Equals(model.References) ? model : model with { References = removed };
	}

	/// <summary>
	/// One less item; or the same array, when there was no such item, which is what makes
	/// the caller's change-detection work.
	/// </summary>
	static ImmutableArray<T> RemoveById<T>(ImmutableArray<T> items, Guid id, Func<T, Guid> idOf) where T : class
	{
		for (var n = 0; n < items.Length; n++)
		{
			if (idOf(items[n]) == id)
			{
				// Only the first item with that id is removed. Any later duplicate stays.
				return items.RemoveAt(n);
			}
		}

		return items;
	}

	/// <summary>
	/// The collection with that field's model updated.
	/// </summary>
	public static ModelCollection WithUpdatedField(this ModelCollection collection, FieldDefinition field,
		Func<FieldData, FieldData> update)
	{
		var oldModel = field.Model.Data;
		var newModel = oldModel.WithField(field.Id, update);
		// WithField returns the same ModelData instance when nothing changed. The collection is
		// then returned as it is, so callers can detect a no-op edit by reference.
		return ReferenceEquals(newModel, oldModel) ? collection : collection.WithModel(newModel);
	}

	/// <summary>
	/// The collection with that entity's model updated.
	/// </summary>
	public static ModelCollection WithUpdatedEntity(this ModelCollection collection, EntityDefinition entity,
		Func<EntityData, EntityData> update)
	{
		var oldModel = entity.Model.Data;
		var newModel = oldModel.WithEntity(entity.Id, update);
		// The same rule as for fields: an update that changed nothing leaves the collection
		// instance untouched.
		return ReferenceEquals(newModel, oldModel) ? collection : collection.WithModel(newModel);
	}

	/// <summary>
	/// Copy of the array with that item updated; or, when there is no such item, unchanged
	/// (the same array) - which is what makes "did this change anything" a reference
	/// comparison.
	/// </summary>
	static ImmutableArray<T> ReplaceById<T>(ImmutableArray<T> items, Guid id, Func<T, Guid> idOf,
		Func<T, T> update) where T : class
	{
		for (var n = 0; n < items.Length; n++)
		{
			if (idOf(items[n]) != id)
			{
				continue;
			}

			var updated = update(items[n]);
			// When update hands back the very item it was given, the array is kept as it is, so an
			// update that changes nothing is no edit. Otherwise only slot n is replaced in the
			// copy.
			return ReferenceEquals(updated, items[n]) ? items : items.SetItem(n, updated);
		}

		return items;
	}
}
