// A stand-in for the directory and project server, written from the client's calls: one project
// kept for real in its own database (BaseModelDatabase), with the model's hooks published so saves
// run the save actions and validators, and every commit pushed to the project's connections.
using System.Security.Cryptography;
using MessagePack;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.CoreModel;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Serialization;
using Torridor.DirectoryModel;
using SaveResult = Torridor.Core.SaveResult;

namespace TorridorServer;

internal sealed class ProjectHost : IDisposable
{
    public readonly Guid Id;
    public readonly DbEnvironment Environment;
    public readonly PluginRegistry Hooks = new();
    public readonly IBlobStore Blobs;
    public readonly string Folder;
    /// <summary>One write at a time: validation and commit see the data the write started from.</summary>
    public readonly SemaphoreSlim Writing = new(1, 1);
    private readonly List<ServerConnection> _connections = [];
    private (ModelCollection Collection, int Version, string Id, byte[] Bytes)? _model;

    /// <summary>The project's plugin set: an entry for each of its plugins, with no compiled images (there is no plugin compiler).</summary>
    public readonly byte[] Plugins;
    public readonly string PluginsId;

    private ProjectHost(Guid id, string folder, DbEnvironment environment, ModelAssembly[] assemblies, IBlobStore blobs)
    {
        Id = id;
        Folder = folder;
        Environment = environment;
        Blobs = blobs;
        foreach (var assembly in assemblies)
            Hooks.Add(assembly.ModelKey, [assembly]);
        environment.Publish(new PublishedModel { Collection = environment.ModelCollection, Version = environment.ModelVersion, Hooks = Hooks });
        using var session = new DbSession(environment, readOnly: true);
        var plugins = session.Search<Plugin>().Select(x => new CompiledPlugin
        {
            Key = x.Key, Imports = environment.ModelCollection.TryGetModel(x.Key, out var model) ? [.. model.ImportedModelKeys] : [],
            SharedImage = [], ClientImage = [], ServerImage = [], TextFiles = [], GuideFiles = [],
        }).ToArray();
        Plugins = MessagePackSerializer.Serialize(new CompiledPluginSet { Plugins = plugins }, TorridorSerializer.Options);
        PluginsId = IdOf(Plugins);
    }

    /// <summary>Opens the project's database in its folder, creating it (with the built-in models) when there is none.</summary>
    public static ProjectHost Open(Guid id, string folder, IBlobStore blobs, string dumpFile = "")
    {
        bool meta = id == ProjectIds.Meta;
        ModelAssembly[] assemblies = meta ? [BaseModelPlugin.ModelAssembly, DirectoryModelPlugin.ModelAssembly] : [BaseModelPlugin.ModelAssembly];
        var resolver = new AssemblyModelCodeResolver(assemblies);
        // A new database starts from the built-in documents; an existing one runs on its stored
        // models, which SaveModel may have changed.
        ModelCollection? collection = Directory.Exists(folder) ? null
            : ModelCollection.Create(meta ? [BaseModelPlugin.ReadModelDocument(), DirectoryDocument()] : [BaseModelPlugin.ReadModelDocument(), LocalDocument()], resolver);
        var environment = BaseModelDatabase.CreateDatabase([], folder, dumpFile, overrideExisting: false,
            modelCollection: collection, fieldTypeResolver: resolver, meta: meta, blobs: blobs);
        if (collection is not null && !meta) AddPlugin(environment);
        return new ProjectHost(id, folder, environment, assemblies, blobs);
    }

    /// <summary>The project's own model, empty at first and importing BaseModel, which the model graph edits (as a seeded database gets).</summary>
    private static ModelData LocalDocument() => new()
    {
        Name = ModelCollection.DefaultActiveModelKey, Key = ModelCollection.DefaultActiveModelKey, Version = 1, ImportedModelKeys = ["BaseModel"],
    };

    /// <summary>A new project's plugin for its own model, with an empty source folder (as a project with an empty plugin has), unless its backup brought one.</summary>
    private static void AddPlugin(DbEnvironment environment)
    {
        string key = ModelCollection.DefaultActiveModelKey;
        using var session = new DbSession(environment);
        if (session.Search<Plugin>().Any(x => x.Key == key)) return;
        var service = session.GetObjFromGuid<User>(environment.ServiceUserId)!.Value;
        var root = new Folder(session) { Name = key };
        var plugin = new Plugin(session) { Key = key, Name = key, Root = root };
        BaseModelDatabase.Stamp(root, service);
        BaseModelDatabase.Stamp(plugin, service);
        session.Commit();
    }

    private static ModelData DirectoryDocument()
    {
        using var reader = new StreamReader(typeof(DirectoryModelPlugin).Assembly.GetManifestResourceStream("directoryModel.json")!);
        return ModelJson.DeserializeModel(reader.ReadToEnd()).Model!;
    }

    private static string IdOf(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes))[..32];

    /// <summary>The model the project runs, as the client reads it: msgpack(ModelDocuments), named by its hash.</summary>
    public (string Id, byte[] Bytes) Model()
    {
        var published = Environment.Published;
        if (_model is { } built && built.Collection == published.Collection && built.Version == published.Version)
            return (built.Id, built.Bytes);
        var documents = new ModelDocuments
        {
            Documents = published.Collection.Sources.Select(x => ModelJson.SerializeModel(x, false)).ToArray(),
            ModelVersion = published.Version,
            ActiveModelKey = ModelStore.ReadActiveModelKey(Environment) ?? ModelCollection.DefaultActiveModelKey,
        };
        byte[] bytes = MessagePackSerializer.Serialize(documents, TorridorSerializer.Options);
        _model = (published.Collection, published.Version, IdOf(bytes), bytes);
        return (_model.Value.Id, bytes);
    }

    public void Add(ServerConnection connection)
    {
        lock (_connections) _connections.Add(connection);
    }

    public void Remove(ServerConnection connection)
    {
        lock (_connections) _connections.Remove(connection);
    }

    public ServerConnection[] Connections()
    {
        lock (_connections) return _connections.ToArray();
    }

    /// <summary>
    /// Makes a change as the user and, when the save actions, validators and (with
    /// <paramref name="checkAccess"/>) the user's rights let it, commits it and pushes it to every
    /// connection of the project.
    /// </summary>
    public async Task<SaveResult> Write(Guid userId, Func<DbSession, int> change, bool checkAccess, int? modelVersion = null)
    {
        await Writing.WaitAsync();
        try
        {
            if (modelVersion is { } basis && basis != Environment.ModelVersion)
                return new SaveResult { Success = false, Stale = true, Errors = [], Warnings = [], ModelVersion = Environment.ModelVersion };
            using var session = new DbSession(Environment, userId);
            int dropped = change(session);
            if (!session.HasChanges())
                return new SaveResult { Success = true, Errors = [], Warnings = [], ModelVersion = Environment.ModelVersion, DroppedEntryCount = dropped };
            var errors = new List<ValidationError>();
            using (var committed = new DbSession(Environment, userId, readOnly: true))
            {
                var edited = new List<Guid>();
                foreach (Guid objId in session.EnumerateEditedObjs()) edited.Add(objId);
                if (checkAccess)
                {
                    var access = committed.AccessOf(userId);
                    var refused = new HashSet<Guid>();
                    foreach (ChangeEntry entry in session.ChangedEntries())
                        if (!refused.Contains(entry.ObjId) && Refused(session, committed, access, entry) is { } refusal)
                        {
                            refused.Add(entry.ObjId);
                            errors.Add(Error(entry.ObjId, refusal));
                        }
                }
                foreach (Guid objId in edited)
                {
                    Guid typId = session.GetTypId(objId), before = committed.GetTypId(objId);
                    if (typId != Guid.Empty)
                    {
                        Stamp(session, objId, typId, before == Guid.Empty);
                        Hooks.OnSave(session, objId, before == Guid.Empty);
                    }
                    else if (before != Guid.Empty && Hooks.OnDelete(session, objId, before) is { } blocked)
                        errors.Add(Error(objId, blocked));
                }
            }
            errors.AddRange(ValidationPass.ValidateChangesInSession(session));
            if (errors.Any(x => x.ValidationMessage.Severity == Severity.Error))
                return new SaveResult { Success = false, Errors = errors.ToArray(), Warnings = [], ModelVersion = Environment.ModelVersion, DroppedEntryCount = dropped };
            var container = NetworkChangeSetContainer.FromChangeSet(session.Store.ChangeSet!);
            session.Commit();
            Pushed(container, Environment.LastCommitId);
            return new SaveResult { Success = true, Errors = [], Warnings = errors.ToArray(), ModelVersion = Environment.ModelVersion, DroppedEntryCount = dropped };
        }
        finally
        {
            Writing.Release();
        }
    }

    /// <summary>
    /// Why the user may not make this change: a new object needs a create rule, a deletion Full on
    /// the object, a value or reference of an existing one Edit on that field (which follows the
    /// object's level unless the field is separately controlled).
    /// </summary>
    private static Text? Refused(DbSession session, DbSession committed, AccessEvaluator access, ChangeEntry entry)
    {
        Guid objId = entry.ObjId;
        if (committed.GetTypId(objId) == Guid.Empty)
        {
            Guid typId = session.GetTypId(objId);
            return typId == Guid.Empty || session.ModelCollection.GetById<EntityDefinition>(typId).IsLink || access.CanCreate(typId)
                ? null : Text.Literal("You may not create objects of this type.");
        }
        bool allowed = entry.Kind switch
        {
            ChangeKind.ObjDeleted => access.Level(objId) >= AccessLevel.Full,
            ChangeKind.ObjCreated => access.Level(objId) >= AccessLevel.Edit,
            // A reference end that isn't part of its object doesn't change that object.
            _ => session.ModelCollection.EndsNotPartOfObject.Contains(entry.FldId) || access.Field(objId, entry.FldId) >= FieldAccess.Edit,
        };
        return allowed ? null : Text.Literal("You may not change this object.");
    }

    /// <summary>The audit fields: who made an object and when, and who changed it last.</summary>
    private static void Stamp(DbSession session, Guid objId, Guid typId, bool isNew)
    {
        if (session.ModelCollection.GetById<EntityDefinition>(typId).IsLink ||
            !session.TryGetObjFromGuid<User>(session.CurrentUserId, out var user)) return;
        var obj = new RootEntity { DbSession = session, ObjId = objId };
        if (isNew)
            BaseModelDatabase.Stamp(obj, user);
        else
            (obj.UpdatedBy, obj.UpdatedAt) = (user, DateTime.UtcNow);
    }

    private static ValidationError Error(Guid objId, Text message) =>
        new() { ObjId = objId, ValidationMessage = new ValidationMessage(Severity.Error, message) };

    /// <summary>Sends a committed change to every connection, each seeing what its user may read.</summary>
    public void Pushed(NetworkChangeSetContainer container, CommitId commitId)
    {
        var entries = ChangeSetByObject.Parse(container);
        var written = ChangeSetByObject.Written(container);
        foreach (var connection in Connections())
        {
            try { connection.SendChanges(container, entries, written, commitId); }
            catch (Exception e) { Torridor.Diagnostics.Logging.LogException(e); }
        }
    }

    /// <summary>Replaces the project's model, committed with the data, and sends the new build to every connection.</summary>
    public async Task<ModelSaveResult> SaveModel(Guid userId, ModelEdit[] edits, int baseModelVersion)
    {
        await Writing.WaitAsync();
        try
        {
            if (baseModelVersion != Environment.ModelVersion)
                return new ModelSaveResult { Success = false, Stale = true, Error = "", ModelVersion = Environment.ModelVersion };
            ModelCollection collection;
            try { collection = ModelCollection.Create(Environment.ModelCollection.ApplyEdits(edits), Environment.ModelCollection.Code); }
            catch (Exception e) when (e is InvalidDataException or InvalidOperationException or ArgumentException or KeyNotFoundException)
            {
                return new ModelSaveResult { Success = false, Error = e.Message, ModelVersion = Environment.ModelVersion };
            }
            using (var session = new DbSession(Environment, userId))
                session.Commit(publish: new PublishedModel { Collection = collection, Version = Environment.ModelVersion + 1, Hooks = Hooks });
        }
        finally
        {
            Writing.Release();
        }
        var (modelId, model) = Model();
        foreach (var connection in Connections())
            connection.Client.SendBuild(modelId, model, PluginsId, Plugins);
        return new ModelSaveResult { Success = true, Error = "", ModelVersion = Environment.ModelVersion };
    }

    public void Dispose()
    {
        Environment.Dispose();
    }
}
