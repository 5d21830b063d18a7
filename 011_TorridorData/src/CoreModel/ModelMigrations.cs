namespace Torridor.Data.CoreModel;

using System;
using LightningDB;
using System.IO;
using MessagePack;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// Model migrations: versioned JSON files in a Migrations folder next to a model file, run when seeding raises
/// a model's version. A migration sets defaults on fields; running one writes the value into every entity
/// whose field does not yet have one. Migrations are pure data, with no code.
/// </summary>
internal static class ModelMigrations
{
    /// <summary>The Migrations folder belonging to a model file (Migrations next to the model file).</summary>
    public static string DirectoryFor(string modelFilePath) =>
        Path.Combine(Path.GetDirectoryName(modelFilePath) ?? ".", "Migrations");

    /// <summary>
    /// The migration published as the given version, or null when there is none: a file in the migrations folder
    /// named {N}.json or {N}_anything.json.
    /// </summary>
    public static MigrationStep? Load(string migrationsDir, int version)
    {
        if (!Directory.Exists(migrationsDir))
            return null;
        // When several files parse to the same version, whichever the file system lists first is
        // used.
        var path = Directory.EnumerateFiles(migrationsDir, "*.json")
            .FirstOrDefault(x => VersionOf(Path.GetFileName(x)) == version);
        if (path == null)
            return null;
        using var document = JsonDocument.Parse(File.ReadAllText(path));
        var defaults = new List<FieldDefault>();
        // A file without a SetDefaults array gives a step with no defaults, which still commits an
        // empty session when applied.
        if (document.RootElement.TryGetProperty(nameof(MigrationStep.SetDefaults), out var sets) &&
            sets.ValueKind == JsonValueKind.Array)
        {
            foreach (var set in sets.EnumerateArray())
            {
                if (!set.TryGetProperty(nameof(FieldDefault.FieldId), out var fieldId) ||
                    !Guid.TryParse(fieldId.GetString(), out var id))
                    throw new InvalidDataException($"Migration '{path}' has an entry without a valid {nameof(FieldDefault.FieldId)}.");
                if (!set.TryGetProperty(nameof(FieldDefault.Value), out var value))
                    throw new InvalidDataException($"Migration '{path}' has an entry without a {nameof(FieldDefault.Value)}.");
                // Clone keeps the value usable after the JsonDocument is disposed at the end of
                // this method.
                defaults.Add(new FieldDefault(id, value.Clone()));
            }
        }
        return new MigrationStep(version, defaults);
    }

    static int? VersionOf(string fileName)
    {
        var separator = fileName.IndexOf('_');
        // "7.json" and "7_add_defaults.json" both give 7; names whose part before the first
        // underscore is not an integer are ignored.
        return int.TryParse(separator < 0 ? Path.GetFileNameWithoutExtension(fileName) : fileName[..separator], out var version)
            ? version : null;
    }

    /// <summary>
    /// Runs the pending migrations of every model found among the model files, for each version after its stored
    /// version up to the new one. Safe to repeat: a default only fills a field without a value.
    /// </summary>
    public static void Run(DbEnvironment environment, IReadOnlyList<PendingMigration> pending)
    {
        if (pending.Count == 0)
            return;
        foreach (var migration in InImportOrder(environment.ModelCollection, pending))
        {
            // The migration folder belongs to the first existing model file whose document has
            // this key; a model with no such file gets no migrations.
            var filePath = environment.Setup.ModelFilePaths.FirstOrDefault(path =>
                File.Exists(path) &&
                (ModelJson.DeserializeModel(File.ReadAllText(path)).Model?.Key == migration.ModelKey));
            if (filePath == null)
                continue;
            var migrationsDir = DirectoryFor(filePath);
            // Every version after the stored one up to the new one is tried; versions with no
            // migration file are skipped.
            for (var version = migration.FromVersion + 1; version <= migration.ToVersion; version++)
            {
                var step = Load(migrationsDir, version);
                if (step != null)
                    Apply(environment, migration.ModelKey, step);
            }
        }
    }

    /// <summary>Dependencies before dependents: the migrations of imported models come before those of the
    /// models importing them.</summary>
    static IEnumerable<PendingMigration> InImportOrder(ModelCollection collection, IReadOnlyList<PendingMigration> pending)
    {
        var byKey = pending.ToDictionary(x => x.ModelKey, StringComparer.Ordinal);
        var emitted = new HashSet<string>(StringComparer.Ordinal);
        var result = new List<PendingMigration>();
        void Walk(Model model)
        {
            // Added before visiting imports, so each model is visited once and import cycles end
            // instead of recursing forever.
            if (!emitted.Add(model.Key))
                return;
            foreach (var import in model.ImportedModels)
                Walk(import);
            if (byKey.TryGetValue(model.Key, out var migration))
                result.Add(migration);
        }
        foreach (var model in collection.Models)
            Walk(model);
        return result;
    }

    static void Apply(DbEnvironment environment, string modelKey, MigrationStep step)
    {
        // All defaults of one step are committed together; an exception before Commit leaves none
        // of them written.
        using var session = new DbSession(environment, Guid.Empty);
        var filled = 0;
        foreach (var setDefault in step.SetDefaults)
        {
            if (!environment.ModelCollection.TryGetById<FieldDefinition>(setDefault.FieldId, out var field))
                throw new InvalidDataException($"Migration {step.Version} of '{modelKey}' sets a default on field {setDefault.FieldId}, " +
                    "which the model does not have.");
            var bytes = field.FieldTypeInstance.ReadJson(setDefault.Value, environment.ModelCollection);
            if (bytes.Length == 0)
                throw new InvalidDataException($"Migration {step.Version} of '{modelKey}' has a default for '{field.FullKey}' that its " +
                    "field type cannot read.");
            foreach (var entityId in Searcher.Search(session, field.OwningEntity.Id, null))
            {
                using var scope = session.Arena.Scope();
                // Only an empty value is filled, so running the same step again changes nothing
                // already set.
                if (session.GetFldValue(entityId, field.Id, scope.Arena).Length == 0)
                {
                    session.SetFldValue(entityId, field.Id, bytes);
                    filled++;
                }
            }
        }
        session.Commit();
        Logging.Log(LogFlags.WARNING, $"Migration {step.Version} of '{modelKey}' filled {filled} value(s)");
    }
}
