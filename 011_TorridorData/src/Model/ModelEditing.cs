using System.Collections.Immutable;
using System.IO;

namespace Torridor.Data.Model;

/// <summary>Builds model edits, whose payloads are the serialized definitions, and applies those edits to models.</summary>
internal static class ModelEditing
    {
    public static ModelEdit UpdateField(string modelKey, FieldData field) =>
        new () { ModelKey = modelKey, Kind = ModelEditKind.UpdateField, TargetId = field.Id, Payload = ModelJson.Serialize(field) };
    public static ModelEdit AddField(string modelKey, FieldData field) =>
        new () { ModelKey = modelKey, Kind = ModelEditKind.AddField, TargetId = field.Id, Payload = ModelJson.Serialize(field) };
    /// <summary>
    /// Removals carry no payload. TargetId alone identifies the item.
    /// </summary>
    public static ModelEdit RemoveField(string modelKey, Guid fieldId) =>
        new () { ModelKey = modelKey, Kind = ModelEditKind.RemoveField, TargetId = fieldId, Payload = "" };

    public static ModelEdit UpdateEntity(string modelKey, EntityData entity) =>
        new () { ModelKey = modelKey, Kind = ModelEditKind.UpdateEntity, TargetId = entity.Id, Payload = ModelJson.Serialize(entity) };
    public static ModelEdit AddEntity(string modelKey, EntityData entity) =>
        new () { ModelKey = modelKey, Kind = ModelEditKind.AddEntity, TargetId = entity.Id, Payload = ModelJson.Serialize(entity) };
    public static ModelEdit RemoveEntity(string modelKey, Guid entityId) =>
        new () { ModelKey = modelKey, Kind = ModelEditKind.RemoveEntity, TargetId = entityId, Payload = "" };

    public static ModelEdit UpdateReference(string modelKey, ReferenceData reference) =>
        new () { ModelKey = modelKey, Kind = ModelEditKind.UpdateReference, TargetId = reference.Id, Payload = ModelJson.Serialize(reference) };
    public static ModelEdit AddReference(string modelKey, ReferenceData reference) =>
        new () { ModelKey = modelKey, Kind = ModelEditKind.AddReference, TargetId = reference.Id, Payload = ModelJson.Serialize(reference) };
    public static ModelEdit RemoveReference(string modelKey, Guid referenceId) =>
        new () { ModelKey = modelKey, Kind = ModelEditKind.RemoveReference, TargetId = referenceId, Payload = "" };

    /// <summary>
    /// No TargetId: the edit is aimed at the model itself. Only Name, Version and ImportedModelKeys
    /// are taken from the payload when it is applied.
    /// </summary>
    public static ModelEdit UpdateModel(string modelKey, string name, IEnumerable<string> importedModelKeys, int version) =>
        new ()
            {
            ModelKey = modelKey,
            Kind = ModelEditKind.UpdateModel,
            Payload = ModelJson.Serialize(new ModelData { Name = name, Key = modelKey, Version = version, ImportedModelKeys = [.. importedModelKeys] }),
            };

    /// <summary>An edit that sets the text of a model's label for a key in a language.</summary>
    public static ModelEdit SetLabel(string modelKey, string language, string key, string text) =>
        new ()
            {
            ModelKey = modelKey,
            Kind = ModelEditKind.SetLabel,
            Payload = ModelJson.Serialize(new LabelData { Language = language, Key = key, Text = text }),
            };

    /// <summary>Replaces the label for the key in the language. An empty <paramref name="text"/> removes the label instead.</summary>
    public static ModelData WithLabel(this ModelData model, string language, string key, string text)
        {
        // The key and language match ordinally, and every match is removed, so duplicates collapse
        // into one label.
        var labels = model.Labels.RemoveAll(x =>
            String.Equals(x.Language, language, StringComparison.Ordinal) && String.Equals(x.Key, key, StringComparison.Ordinal));
        // A null or empty text leaves the label removed and adds nothing.
        return model with { Labels = String.IsNullOrEmpty(text) ? labels : labels.Add(new LabelData { Language = language, Key = key, Text = text }) };
        }

    /// <summary>Moves the labels of the item <paramref name="fromKey"/> to <paramref name="toKey"/>. This includes the labels whose key continues with '<c>.</c>' or '<c>/</c>' after the
    /// item's key.</summary>
    public static ModelData WithLabelsMoved(this ModelData model, string fromKey, string toKey)
        {
        // Equal keys would move every label onto itself, so the model is returned unchanged.
        if (fromKey == toKey)
            return model;
        return model with
            {
            Labels =
                [
                .. model.Labels.Select(x => Moved(x.Key, fromKey, toKey) is string key ? x with { Key = key } : x),
                ],
            };
        }

    /// <summary>Removes the labels of the item <paramref name="key"/>. This includes the labels whose key continues with '<c>.</c>' or '<c>/</c>' after the item's key.</summary>
    public static ModelData WithoutLabels(this ModelData model, string key) =>
        model with
            {
            Labels = model.Labels.RemoveAll(x => x.Key == key || (x.Key.StartsWith(key, StringComparison.Ordinal) && x.Key.Length > key.Length
                && (x.Key[key.Length] is '.' || x.Key[key.Length] is '/'))),
            };

    /// <summary>The label key with <paramref name="from"/> replaced by <paramref name="to"/>. Returns <see langword="null"/> when the key is not <paramref name="from"/> and does not continue it
    /// with '<c>.</c>' or '<c>/</c>'.</summary>
    internal static string? Moved(string key, string from, string to)
        {
        if (key == from)
            return to;
        // For example with from 'M.A' and to 'M.B', 'M.A/Caption' gives 'M.B/Caption', and 'M.AB'
        // gives null.
        return key.StartsWith(from, StringComparison.Ordinal) && key.Length > from.Length && (key[from.Length] is '.' or '/') ? to + key[from.Length..] : null;
        }

    /// <summary>Returns the collection's models in the collection's order, with the edits applied. Edits are applied in the order given, so the latest edit of one item wins, as applying them
    /// one at a time would give. Throws for a model the collection doesn't know, or for an item an edit refers to that the model no longer has.</summary>
    public static ImmutableArray<ModelData> ApplyEdits(this ModelCollection collection, IReadOnlyList<ModelEdit> edits)
        {
        // Each model's result carries forward, so later edits of that model build on earlier ones.
        var updatedByKey = new Dictionary<string, ModelData>(StringComparer.Ordinal);
        foreach (var edit in edits)
            {
            if (!updatedByKey.TryGetValue(edit.ModelKey, out var current))
                {
                // The lookup runs only on a model's first edit, so an unknown key throws before
                // any model is returned. Nothing is partly applied.
                if (!collection.TryGetModel(edit.ModelKey, out var model))
                    throw new InvalidDataException($"There is no model '{edit.ModelKey}'.");
                current = model.Data;
                }
            updatedByKey[edit.ModelKey] = current.Apply(edit);
            }
        // Models without edits come back as they stand in Sources. Keys match ordinally.
        return [.. collection.Sources.Select(x => updatedByKey.GetValueOrDefault(x.Key, x))];
        }

    /// <summary>Returns what one edit makes of its model. Throws if the item an edit updates or removes is missing, or if the item an edit adds already exists.</summary>
    public static ModelData Apply(this ModelData model, ModelEdit edit)
        {
        switch (edit.Kind)
            {
            case ModelEditKind.UpdateModel:
                {
                // Key from the payload is ignored, so an update never renames the model.
                var renames = ModelJson.Deserialize<ModelData>(edit.Payload);
                return model with
                    {
                    Name = renames.Name,
                    Version = renames.Version,
                    ImportedModelKeys = renames.ImportedModelKeys,
                    };
                }
            case ModelEditKind.SetLabel:
                {
                var change = ModelJson.Deserialize<LabelData>(edit.Payload);
                return model.WithLabel(change.Language, change.Key, change.Text);
                }
            case ModelEditKind.UpdateEntity:
                {
                var payload = ModelJson.Deserialize<EntityData>(edit.Payload);
                // The payload replaces the whole entity. Changed relies on ModelEdits returning
                // the same instance when the id is not found.
                return Changed(model, ModelEdits.WithEntity(model, edit.TargetId, _ => payload), edit, "entity");
                }
            case ModelEditKind.AddEntity:
                {
                var payload = ModelJson.Deserialize<EntityData>(edit.Payload);
                // The duplicate check runs before adding, since this path gives ModelEdits no way
                // to report a clash.
                if (model.TypeDefinitions.Any(e => e.Id == payload.Id))
                    throw new InvalidDataException($"Model '{edit.ModelKey}' already has entity {payload.Id}.");
                return ModelEdits.AddEntity(model, payload);
                }
            case ModelEditKind.RemoveEntity:
                return Changed(model, ModelEdits.RemoveEntity(model, edit.TargetId), edit, "entity");
            case ModelEditKind.UpdateField:
                {
                var payload = ModelJson.Deserialize<FieldData>(edit.Payload);
                return Changed(model, ModelEdits.WithField(model, edit.TargetId, _ => payload), edit, "field");
                }
            case ModelEditKind.AddField:
                {
                var payload = ModelJson.Deserialize<FieldData>(edit.Payload);
                if (model.FieldDefinitions.Any(f => f.Id == payload.Id))
                    throw new InvalidDataException($"Model '{edit.ModelKey}' already has field {payload.Id}.");
                return ModelEdits.AddField(model, payload);
                }
            case ModelEditKind.RemoveField:
                return Changed(model, ModelEdits.RemoveField(model, edit.TargetId), edit, "field");
            case ModelEditKind.UpdateReference:
                {
                var payload = ModelJson.Deserialize<ReferenceData>(edit.Payload);
                return Changed(model, ModelEdits.WithReference(model, edit.TargetId, _ => payload), edit, "reference");
                }
            case ModelEditKind.AddReference:
                {
                var payload = ModelJson.Deserialize<ReferenceData>(edit.Payload);
                if (model.References.Any(r => r.Id == payload.Id))
                    throw new InvalidDataException($"Model '{edit.ModelKey}' already has reference {payload.Id}.");
                return ModelEdits.AddReference(model, payload);
                }
            case ModelEditKind.RemoveReference:
                return Changed(model, ModelEdits.RemoveReference(model, edit.TargetId), edit, "reference");
            // An unknown kind throws rather than being skipped, so edits are never silently lost.
            default:
                throw new InvalidDataException($"Unknown model edit kind '{edit.Kind}'.");
            }
        }

    /// <summary>
    /// Only reference identity counts. A lookup that found the item but produced an equal new
    /// object still counts as changed.
    /// </summary>
    private static ModelData Changed(ModelData before, ModelData after, ModelEdit edit, string what) =>
        ReferenceEquals(after, before) ? throw new InvalidDataException($"Model '{edit.ModelKey}' has no {what} {edit.TargetId}.") : after;
    }
