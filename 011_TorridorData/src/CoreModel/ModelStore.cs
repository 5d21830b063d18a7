namespace Torridor.Data.CoreModel;
using Torridor.Data.Model;
using System.Buffers.Binary;
using System.IO;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;
using LightningDB;
using System.Runtime.InteropServices;
using MessagePack;

/// <summary>
/// Stores the model collection inside the model database.
///
/// Layout of the LMDB <c>ModelDb</c> sub-database (UTF-8 string keys):
/// <list type="bullet">
///   <item><description><c>model:&lt;modelKey&gt;</c>     - the model's JSON document (current state).</description></item>
///   <item><description><c>seed:&lt;modelKey&gt;</c>      - SHA-256 of the model document as it was at the last seeding,
///     so a model file is only seeded again when it changed, and runtime changes to a model whose file
///     did not change are kept.</description></item>
///   <item><description><c>meta:version</c>          - little-endian Int32 model version.</description></item>
///   <item><description><c>meta:activeModel</c>     - the active model key as UTF-8.</description></item>
/// </list>
/// </summary>
internal static partial class ModelStore
{
    const string ModelPrefix = "model:", SeedPrefix = "seed:", VersionKey = "meta:version", ActiveModelKey = "meta:activeModel";

    /// <summary>
    /// Syncs the stored models to the given files: every file whose content changed since it was last seeded, and any model
    /// not yet stored anywhere, is written to the model database. Models already present are otherwise not overwritten - the
    /// stored copy is what the environment runs on, may have been changed at runtime, and is exported
    /// back to the file rather than replaced. The field types come from <c>fieldTypeResolver</c>, or from the
    /// setup's field type assembly when none is given.
    /// </summary>
    public static (ModelCollection Collection, int Version, IReadOnlyList<PendingMigration> PendingMigrations)
        LoadOrSeed(DbEnvironment environment, IModelCodeResolver? fieldTypeResolver = null)
    {
        var incoming = new List<(string Path, ModelData Document)>();
        foreach (var path in environment.Setup.ModelFilePaths)
        {
            if (!File.Exists(path))
            {
                Diagnostics.Logging.Log(Diagnostics.LogFlags.ERROR, $"Model file '{path}' does not exist");
                continue;
            }

            var text = File.ReadAllText(path);
            var (document, error) = ModelJson.DeserializeModel(text);
            if (document == null)
                throw new InvalidDataException($"{path}: {error}");
            incoming.Add((path, document));
        }

        return Seed(environment, incoming, fieldTypeResolver);
    }

    static (ModelCollection, int, IReadOnlyList<PendingMigration>) Seed(DbEnvironment environment,
        List<(string Path, ModelData Document)> incoming, IModelCodeResolver? fieldTypeResolver)
    {
        var stored = Read(environment);
        var changed = new List<ModelData>();
        var newSeeds = new List<(string Key, byte[] Hash)>();
        var pending = new List<PendingMigration>();
        foreach (var (path, document) in incoming)
        {
            // The hash is taken over the re-serialized document, not the raw file text, so
            // whitespace or property order changes in the file alone do not trigger a reseed.
            var hash = HashOf(document);
            // Seed anew when the model is missing, has no seed hash, or its hash differs from the
            // file's; a stored model with no seed hash is overwritten even if runtime changes were
            // made to it.
            if (!stored.Documents.ContainsKey(document.Key) ||
                !stored.Seeds.TryGetValue(document.Key, out var priorHash) ||
                !priorHash.AsSpan().SequenceEqual(hash))
            {
                if (stored.Documents.ContainsKey(document.Key))
                    Diagnostics.Logging.Log(Diagnostics.LogFlags.WARNING, $"Model '{document.Key}' changed in '{path}' since it was last seeded; replacing the stored model, including any runtime changes to it.");
                // A model not stored yet counts as version 0, so seeding a model at version 3 runs
                // migrations 1 through 3; a file whose version did not rise replaces the model
                // without any migration.
                var currentVersion = stored.Documents.TryGetValue(document.Key, out var current) ? current.Version : 0;
                if (document.Version > currentVersion)
                    pending.Add(new PendingMigration(document.Key, currentVersion, document.Version));
                // Later files with the same key replace earlier ones here, and each one is still
                // added to changed and newSeeds.
                stored.Documents[document.Key] = document;
                changed.Add(document);
                newSeeds.Add((document.Key, hash));
            }
        }

        // Every environment has an active model: the stored key, or LocalModel the first time.
        // When no stored model has that key, an empty model with it is created.
        var activeModelKey = ActiveModelKeyOrDefault(environment);
        if (!stored.Documents.ContainsKey(activeModelKey))
        {
            var localModel = new ModelData
            {
                Name = activeModelKey,
                Key = activeModelKey,
                Version = 1,
                // The new model imports BaseModel only when BaseModel is stored.
                ImportedModelKeys = stored.Documents.ContainsKey("BaseModel")
                    ? ImmutableCollectionsMarshal.AsImmutableArray(["BaseModel"])
                    : ImmutableArray<string>.Empty,
            };
            // The created model gets no seed hash, so a model file with this key later always
            // replaces it.
            stored.Documents[localModel.Key] = localModel;
            changed.Add(localModel);
        }

        // A stored model whose JSON differs from its serialized form was converted on reading:
        // rewrite all stored models.
        if (stored.Converted)
            changed = stored.Documents.Values.ToList();

        var version = stored.Version;
        // Ordinal key order makes the collection independent of the dictionary's enumeration
        // order.
        var allDocuments = stored.Documents.OrderBy(entry => entry.Key, StringComparer.Ordinal).Select(entry => entry.Value);
        var collection = fieldTypeResolver == null
            ? ModelCollection.Create(allDocuments, environment.Setup.FieldTypeAssembly)
            : ModelCollection.Create(allDocuments, fieldTypeResolver);

        if (changed.Count > 0)
        {
            // The version rises once per seeding that wrote anything, however many models changed;
            // when nothing changed, the stored version is returned as is.
            version++;
            Write(environment, changed, newSeeds, version);
        }

        return (collection, version, pending);
    }

    /// <summary>
    /// Writes the model collection's current documents and version into the same transaction as the change being made,
    /// so the stored collection and the actual model-database changes stay in sync.
    /// </summary>
    public static void Save(LightningTransaction transaction, DbEnvironment environment, ModelCollection collection, int version)
    {
        // Passing the collection's own keys as keep ties the stored set of models to exactly the
        // collection's sources.
        Write(transaction, environment, collection.Sources, Array.Empty<(string, byte[])>(), version,
            keep: collection.Sources.Select(x => x.Key).ToHashSet(StringComparer.Ordinal));
    }

    /// <summary>
    /// Saves the document to a model file on disk and sets the seed hash to the file's content, so the next seeding leaves
    /// the stored copy alone instead of replacing it with the now-identical file. This is how runtime model changes
    /// are exported back to model files.
    /// </summary>
    public static void ExportToFile(DbEnvironment environment, ModelData document, string path)
    {
        // The file is written before the hash is committed; if the commit fails, the next seeding
        // sees a changed file and replaces the stored model with it, which then matches.
        ModelJson.SaveModel(document, path);
        using var transaction = environment.LightningEnvironment.BeginTransaction();
        transaction.Put(environment.ModelDb, Encoding.UTF8.GetBytes(SeedPrefix + document.Key),
            HashOf(document)).ThrowOnError();
        transaction.Commit().ThrowOnError();
    }

    /// <summary>Reads the stored model version, or 0 if no model has been stored yet.</summary>
    public static int ReadVersion(DbEnvironment environment) => Read(environment).Version;

    /// <summary>
    /// Applies <paramref name="change"/> to each stored model, stores the result with the version bumped, and adopts the
    /// updated collection without a restart. When models exist on disk, exporting them back to the files
    /// is a separate step (<see cref="ExportToFile"/>).
    /// </summary>
    public static void Rewrite(DbEnvironment environment, Func<ModelData, ModelData> change)
    {
        var stored = Read(environment);
        // The change runs on every stored model, and a returned document with a different key is
        // stored under that new key.
        var documents = stored.Documents.Values.Select(change).ToArray();
        // The field code of the running collection is reused, so models are rebuilt without
        // resolving field types again.
        var collection = ModelCollection.Create(documents, environment.ModelCollection.Code);
        var version = stored.Version + 1;
        Write(environment, documents, Array.Empty<(string, byte[])>(), version,
            keep: documents.Select(x => x.Key).ToHashSet(StringComparer.Ordinal));
        // The collection is adopted only after the write has committed, so a failed write leaves
        // the running collection unchanged.
        environment.AdoptModelCollection(collection, version);
    }

    /// <summary>
    /// Reads the active model key from the model database, or null when none is stored.
    /// </summary>
    public static string? ReadActiveModelKey(DbEnvironment environment)
    {
        using var transaction = environment.LightningEnvironment.BeginTransaction(TransactionBeginFlags.ReadOnly);
        var (result, _, value) = transaction.Get(environment.ModelDb, Encoding.UTF8.GetBytes(ActiveModelKey));
        return result == MDBResultCode.Success ? Encoding.UTF8.GetString(value.AsSpan()) : null;
    }

    /// <summary>Stores the active model key in its own transaction.</summary>
    internal static void WriteActiveModelKey(DbEnvironment environment, string modelKey)
    {
        using var transaction = environment.LightningEnvironment.BeginTransaction();
        transaction.Put(environment.ModelDb, Encoding.UTF8.GetBytes(ActiveModelKey),
            Encoding.UTF8.GetBytes(modelKey)).ThrowOnError();
        transaction.Commit().ThrowOnError();
    }

    /// <summary>
    /// An absent key falls back to LocalModel, but that key is not written back here.
    /// </summary>
    public static string ActiveModelKeyOrDefault(DbEnvironment environment) =>
        ReadActiveModelKey(environment) ?? "LocalModel";

    static byte[] HashOf(ModelData document) =>
        SHA256.HashData(Encoding.UTF8.GetBytes(ModelJson.SerializeModel(document)));

    readonly record struct StoredModel(Dictionary<string, ModelData> Documents, Dictionary<string, byte[]> Seeds, int Version, bool Converted);

    static StoredModel Read(DbEnvironment environment)
    {
        var documents = new Dictionary<string, ModelData>(StringComparer.Ordinal);
        var seeds = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        var version = 0;
        var converted = false;
        using var transaction = environment.LightningEnvironment.BeginTransaction(TransactionBeginFlags.ReadOnly);
        using var cursor = transaction.CreateCursor(environment.ModelDb);
        while (true)
        {
            var (result, key, value) = cursor.Next();
            if (result != MDBResultCode.Success)
                break;
            var keyString = Encoding.UTF8.GetString(key.AsSpan());
            if (keyString.StartsWith(ModelPrefix, StringComparison.Ordinal))
            {
                var json = Encoding.UTF8.GetString(value.AsSpan());
                var (document, error) = ModelJson.DeserializeModel(json);
                if (document == null)
                    throw new InvalidDataException($"Stored model '{keyString[ModelPrefix.Length..]}' could not be read: {error}");
                // Documents are keyed by the Key inside the JSON, not by the database key, so a
                // document stored under another key is placed under its own.
                documents[document.Key] = document;
                // One model whose JSON differs from its re-serialized form is enough to make Seed
                // rewrite every stored model.
                converted |= ModelJson.SerializeModel(document) != json;
            }
            else if (keyString.StartsWith(SeedPrefix, StringComparison.Ordinal))
            {
                seeds[keyString[SeedPrefix.Length..]] = value.AsSpan().ToArray();
            }
            else if (keyString == VersionKey)
            {
                // Assumes the stored value holds at least four bytes; a shorter value throws.
                version = BinaryPrimitives.ReadInt32LittleEndian(value.AsSpan());
            }
        }
        return new StoredModel(documents, seeds, version, converted);
    }

    static void Write(DbEnvironment environment, IEnumerable<ModelData> documents, IReadOnlyList<(string Key, byte[] Hash)> seeds, int version, IReadOnlySet<string>? keep = null, string? activeModelKey = null)
    {
        using var transaction = environment.LightningEnvironment.BeginTransaction();
        Write(transaction, environment, documents, seeds, version, keep, activeModelKey);
        transaction.Commit().ThrowOnError();
    }
}
