using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Json;
using Torridor.Data.Model;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// Exports objects to, and imports them from, a JSON string.
/// <para>
/// The dump looks like this:
/// <code>
/// {
///   "version": 1,
///   "dataVersion": 42,
///   "objects": {
///     "9d27…": {
///       "$type": "Railway.Route",
///       "Railway.Route.name": "Ceram to Anthracite City",
///       "Railway.Route.length": 128,
///       "Railway.Route.wagons": [ "3b91…", "5c20…" ]
///     }
///   }
/// }
/// </code>
/// Every object gets a <c>$type</c> with the full key of its entity, and one property per field
/// value and reference, keyed by their full keys. A field value is written in its field type's own
/// JSON format and left out when empty. A reference that accepts many targets is a JSON array of
/// object ids, any other a single object id, and a reference without targets is left out.
/// <c>version</c> is the dump format version, <c>dataVersion</c> the data version of the database
/// the dump was taken from.
/// </para>
/// <para>
/// Importing checks the dump object for object: unknown types and keys, values that can not be
/// read, references of the wrong shape, and targets that do not exist or are of the wrong entity.
/// These are reported with the object and key they are at, and the rest is still imported.
/// </para>
/// </summary>
internal static class JsonDump
{
    /// <summary>
    /// The version of the dump format, the <c>version</c> property.
    /// </summary>
    public const int Version = 1;

    private const string VersionProperty = "version";
    private const string DataVersionProperty = "dataVersion";
    private const string ObjectsProperty = "objects";
    private const string TypeProperty = "$type";

    /// <summary>
    /// Dumps every object in the database.
    /// </summary>
    public static string ExportAll(DbSession session, JsonDumpExportOptions options = default)
    {
        // Only the object ids are taken from each enumerated pair; the export looks up each
        // object's type and values itself.
        return Export(session, session.EnumerateObjs().Select(x => x.Item1), options);
    }

    /// <summary>
    /// Dumps the objects with the given ids, in the given order. Ids the database holds no object
    /// of a known entity for are left out, and computed or excluded fields are not dumped.
    /// </summary>
    public static string Export(DbSession session, IEnumerable<Guid> objIds,
        JsonDumpExportOptions options = default)
    {
        // The dump is written as UTF-8 into a growable buffer and turned into a string only once
        // the writer has been disposed, which flushes it.
        var stream = new ArrayBufferWriter<byte>();
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = options.Indented }))
        {
            writer.WriteStartObject();
            writer.WriteNumber(VersionProperty, Version);
            // The import refuses a dump whose data version differs from its own database's, so
            // this must be the version the values were written in.
            writer.WriteNumber(DataVersionProperty, session.DbEnvironment.DataVersion);

            writer.WriteStartObject(ObjectsProperty);

            foreach (var objId in objIds)
            {
                // An id with no type, or with a type that is not a known entity, is left out
                // without an issue, as the summary says.
                if (!session.ModelCollection.TryGetById<EntityDefinition>(session.GetTypId(objId), out var entity))
                    continue;

                writer.WriteStartObject(objId.ToString());
                writer.WriteString(TypeProperty, entity.FullKey);

                foreach (var field in entity.GetAllFieldDefinitions())
                {
                    if (field.IsComputed || IsExcluded(options, field.Id))
                        continue;

                    // Each field's value lives in an arena scope that ends with this iteration, so
                    // the value must be written out before the loop moves on.
                    using var scope = session.Arena.Scope();
                    var value = session.GetFldValue(objId, field.Id, scope.Arena);
                    // An empty value is left out because the import sets a field with no property
                    // to its default value, so the object comes back the same either way.
                    if (value.Length == 0)
                        continue; // a missing property is the default value

                    writer.WritePropertyName(field.FullKey);
                    // Each field type writes its own JSON format, which its ReadJson has to accept
                    // again on import.
                    field.FieldTypeInstance.WriteJson(writer, value, session.ModelCollection);
                }

                foreach (var reference in entity.GetAllReferenceFields())
                {
                    if (IsExcluded(options, reference.Id))
                        continue;

                    // Excluded references are left out entirely, so on import they end up cleared
                    // for objects that are overwritten.
                    WriteReference(writer, session, objId, reference);
                }

                writer.WriteEndObject();
            }

            writer.WriteEndObject();

            writer.WriteEndObject();
        }

        return Encoding.UTF8.GetString(stream.WrittenSpan);
    }

    private static bool IsExcluded(JsonDumpExportOptions options, Guid fieldId)
    {
        var excluded = options.ExcludedFields;
        // A null list means nothing is excluded. The lookup is linear, which is fine while the
        // list stays short.
        return excluded != null && Array.IndexOf(excluded, fieldId) >= 0;
    }

    private static void WriteReference(Utf8JsonWriter writer, DbSession session, Guid objId, ReferenceField reference)
    {
        using var scope = session.Arena.Scope();
        // The targets are a view into the scope's arena and are only valid until this method
        // returns.
        var targets = session.GetAsoValues(objId, reference.Id, scope.Arena);
        if (targets.Length == 0)
            return; // a missing property is no targets

        writer.WritePropertyName(reference.FullKey);
        // Only a Multiple reference is written as an array. Any other kind writes its first target
        // alone, even if more than one is stored.
        if (reference.RefType == RefType.Multiple)
        {
            writer.WriteStartArray();
            foreach (var other in targets)
            {
                writer.WriteStringValue(other.ToString());
            }

            writer.WriteEndArray();
        }
        else
            writer.WriteStringValue(targets[0].ToString());
    }

    /// <summary>
    /// Imports a dump into the database. A read only session, unreadable JSON, a missing
    /// <c>objects</c> object, another dump version or another data version are errors, and then
    /// nothing is written. Issues with single objects, values or references are reported and the
    /// rest is still imported. Unknown properties are warnings. Existing objects are updated or
    /// skipped according to the options.
    /// </summary>
    public static JsonDumpImportResult Import(DbSession session, string json,
        JsonDumpImportOptions options = default)
    {
        var result = new JsonDumpImportResult();
        if (session.IsReadOnly)
        {
            result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, null, null, "The session is read only."));
            return result;
        }

        // A parse failure comes back as a null document with a message, not as an exception.
        var (document, error) = SafeJson.ParseDocument(json);
        if (document == null)
        {
            result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, null, null, "Invalid JSON: " + error));
            return result;
        }

        using (document)
        {
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object ||
                !root.TryGetProperty(ObjectsProperty, out var objects) ||
                objects.ValueKind != JsonValueKind.Object)
            {
                result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, null, null,
                    $"Expected an object with an '{ObjectsProperty}' property."));
                return result;
            }

            // A missing version is accepted as the current one, but a dataVersion that is missing
            // or not an integer is an error. Every dump this code exports writes both.
            if (root.TryGetProperty(VersionProperty, out var versionElement) &&
                (!versionElement.TryGetInt32(out var version) || version != Version))
            {
                result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, null, null,
                    $"Unsupported dump version {versionElement}, expected {Version}."));
                return result;
            }

            if (!root.TryGetProperty(DataVersionProperty, out var dataVersionElement) ||
                !dataVersionElement.TryGetInt32(out var dataVersion) ||
                dataVersion != session.DbEnvironment.DataVersion)
            {
                result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, null, null,
                    $"The dump has data version {dataVersionElement}, this database is at " +
                    $"{session.DbEnvironment.DataVersion}."));
                return result;
            }

            // All objects have to exist before any reference is linked, so that a reference to an
            // object that comes later in the dump still finds its target.
            var imported = CreateObjects(session, objects, options, result);

            // Every imported object's references are cleared before any of them is linked again.
            foreach (var (id, _, entity) in imported)
            {
                foreach (var reference in entity.GetAllReferenceFields())
                {
                    // Clearing every object's references first, rather than one object at a time,
                    // stops a later clear from undoing a link that an earlier object's fill made
                    // from the other end.
                    session.ClearAso(id, reference.Id);
                }
            }

            // If an object's fill only partly succeeds, what it managed to write stays, because
            // errors are collected here instead of being thrown.
            foreach (var (id, objJson, entity) in imported)
            {
                FillObject(session, id, objJson, entity, result);
            }
        }

        return result;
    }

    /// <summary>
    /// Creates the missing objects and checks the existing ones against their type; an existing
    /// object with another type is an error. Returns the objects to fill: the created ones and,
    /// when the options say to overwrite, the existing ones.
    /// </summary>
    private static List<(Guid Id, JsonElement Json, EntityDefinition Entity)> CreateObjects(DbSession session,
        JsonElement objects, JsonDumpImportOptions options, JsonDumpImportResult result)
    {
        var imported = new List<(Guid, JsonElement, EntityDefinition)>();

        foreach (var objJson in objects.EnumerateObject())
        {
            // An object key that is not an id is reported against the key, since there is no
            // object id to attach the issue to.
            if (!Guid.TryParse(objJson.Name, out var objId))
            {
                result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, null, objJson.Name,
                    "Expected an object id."));
                continue;
            }

            var obj = objJson.Value;
            if (obj.ValueKind != JsonValueKind.Object)
            {
                result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, objId, null,
                    $"Expected an object, but was {obj.ValueKind}."));
                continue;
            }

            if (!obj.TryGetProperty(TypeProperty, out var typeElement) ||
                typeElement.ValueKind != JsonValueKind.String)
            {
                result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, objId, TypeProperty, "Missing type."));
                continue;
            }

            var typeKey = typeElement.GetString()!;

            if (session.ModelCollection.GetByKey<EntityDefinition>(typeKey) is not { } entity)
            {
                result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, objId, TypeProperty,
                    $"Unknown type '{typeKey}'."));
                continue;
            }

            // An empty type id is taken to mean that no object has this id yet.
            var existingTypId = session.GetTypId(objId);
            if (existingTypId == Guid.Empty)
            {
                session.CreateObj(entity.Id, objId);
                result.Created.Add(objId);
                imported.Add((objId, obj, entity));
            }
            else if (existingTypId != entity.Id)
            {
                // An object of another type is neither updated nor listed in Created, Updated or
                // Skipped.
                result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, objId, TypeProperty,
                    "The object already exists with a different type."));
            }
            else if (options.ExistingObjects == ExistingObjectBehavior.Overwrite)
            {
                result.Updated.Add(objId);
                imported.Add((objId, obj, entity));
            }
            else
                result.Skipped.Add(objId);
        }

        return imported;
    }

    /// <summary>
    /// Fills one object's field values and references from the dump. A field without a property
    /// or with a null value is set to its default value, computed fields are left alone, and
    /// properties that match no field or reference of the entity are warnings.
    /// </summary>
    private static void FillObject(DbSession session, Guid objId, JsonElement objJson,
        EntityDefinition entity, JsonDumpImportResult result)
    {
        var fields = entity.GetAllFieldDefinitions();
        var references = entity.GetAllReferenceFields();

        foreach (var property in objJson.EnumerateObject())
        {
            // $type was already handled in CreateObjects. This pass only warns about unknown keys
            // and never writes anything.
            if (property.NameEquals(TypeProperty))
                continue;

            var modelItem = session.ModelCollection.GetByKey<IModelItem>(property.Name);
            // A key counts as known only if it belongs to this entity's own fields or references.
            // A valid key of some other entity still gives a warning.
            if (modelItem is not FieldDefinition fieldDefinition || !fields.Contains(fieldDefinition))
            {
                if (modelItem is not ReferenceField referenceField || !references.Contains(referenceField))
                {
                    result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Warning, objId, property.Name,
                        $"'{entity.FullKey}' has no field with this key."));
                }
            }
        }

        foreach (var field in fields)
        {
            if (field.IsComputed)
                continue;

            // A field with no property, or with null, is reset to its default value rather than
            // kept, which overwrites what an existing object had.
            if (!objJson.TryGetProperty(field.FullKey, out var value) || value.ValueKind == JsonValueKind.Null)
                session.SetFldValue(objId, field.Id, default);
            else
            {
                try
                {
                    session.SetFldValue(objId, field.Id, field.FieldTypeInstance.ReadJson(value, session.ModelCollection));
                }
                catch (Exception e) when (e is JsonException or FormatException or InvalidOperationException or
                                              OverflowException or ArgumentException)
                {
                    result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, objId, field.FullKey,
                        "Could not read the value: " + e.Message));
                }
            }
        }

        foreach (var reference in references)
        {
            // A missing or null reference stays empty, because it was cleared before the fill
            // began.
            if (!objJson.TryGetProperty(reference.FullKey, out var value) || value.ValueKind == JsonValueKind.Null)
                continue;

            switch (value.ValueKind)
            {
                case JsonValueKind.Array when reference.RefType == RefType.Multiple:
                {
                    foreach (var item in value.EnumerateArray())
                    {
                        LinkReference(session, objId, reference, item, result);
                    }

                    break;
                }
                // A reference that is not Multiple takes a single id. An array is rejected even if
                // it holds only one item.
                case JsonValueKind.String when reference.RefType != RefType.Multiple:
                    LinkReference(session, objId, reference, value, result);
                    break;
                default:
                {
                    var expected = reference.RefType == RefType.Multiple ? "an array of object ids" : "an object id";
                    result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, objId, reference.FullKey,
                        $"Expected {expected}, but was {value.ValueKind}."));
                    break;
                }
            }
        }
    }

    private static void LinkReference(DbSession session, Guid objId, ReferenceField reference,
        JsonElement target, JsonDumpImportResult result)
    {
        if (target.ValueKind != JsonValueKind.String || !Guid.TryParse(target.GetString()!, out var targetId))
        {
            result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, objId, reference.FullKey,
                $"Expected an object id, but was '{target}'."));
            return;
        }

        // An id with no object has no type id, so its type lookup fails and it is reported as not
        // existing.
        if (!session.ModelCollection.TryGetById<EntityDefinition>(session.GetTypId(targetId), out var targetEntity))
        {
            result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, objId, reference.FullKey,
                $"The referenced object {targetId} does not exist."));
        }
        else if (!targetEntity.IsSubtypeOf(reference.OtherEntity))
        {
            result.Issues.Add(new JsonDumpIssue(JsonDumpIssueSeverity.Error, objId, reference.FullKey,
                $"The referenced object {targetId} is a '{targetEntity.FullKey}', not a '{reference.OtherEntity.FullKey}'."));
        }
        else
            session.LinkAso(objId, reference.Id, targetId, reference.OtherId);
    }
}
