// A stand-in for the directory and project server, written from the client's calls: one client's
// connection to a project, answering IServerProcedures for its user. Reads ship the objects they
// name, filtered by the user's access, in the response's attachment.
using MessagePack;
using Torridor.BaseModel;
using Torridor.BaseModel.Values;
using Torridor.Core;
using Torridor.Core.Generated;
using Torridor.Data;
using Torridor.Data.CoreModel;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Data.Serialization;
using Torridor.Rpc;
using SaveResult = Torridor.Core.SaveResult;

namespace TorridorServer;

internal sealed class ServerConnection : IServerProcedures
{
    public readonly ProjectHost Host;
    public readonly Guid UserId;
    public readonly RpcEndpoint Endpoint;
    public readonly IClientProcedures Client;
    private readonly DirectoryServer _directory;
    private readonly Outbox _outbox;
    private readonly Dictionary<Guid, ObjectQuery> _queries = [];
    /// <summary>The objects sent on this connection, which its client holds.</summary>
    private readonly HashSet<Guid> _held = [];

    public ServerConnection(DirectoryServer directory, ProjectHost host, Guid userId)
    {
        _directory = directory;
        Host = host;
        UserId = userId;
        _outbox = new Outbox(this);
        IRpcDispatcher dispatcher = new GeneratedServerProceduresDispatcher(this);
        if (host.Id == ProjectIds.Meta)
            dispatcher = new BothDispatchers(new GeneratedDirectoryProceduresDispatcher(new DirectoryProcedures(directory, this)), dispatcher);
        Endpoint = new RpcEndpoint(dispatcher, _outbox, 7);
        Client = new GeneratedClientProcedures(Endpoint);
    }

    /// <summary>A read-only view of the committed data, as the user reads it.</summary>
    public DbSession Read() => new(Host.Environment, UserId, readOnly: true);

    public bool CanRun(string command)
    {
        using var session = Read();
        return session.AccessOf(UserId).CanRun(command);
    }

    //
    // Reads.
    //

    public Task<OpenProjectResult> OpenProject(OpenRequest request)
    {
        var (modelId, model) = Host.Model();
        lock (_queries)
            foreach (var query in request.Queries) _queries[query.Id] = query.Query;
        using var session = Read();
        var access = session.AccessOf(UserId);
        var results = request.Queries.Select(x => Run(session, access, x.Id, x.Query)).ToArray();
        _outbox.Add([UserId, .. request.HeldObjs]);
        return Task.FromResult(new OpenProjectResult
        {
            UserId = UserId,
            ServiceUserId = Host.Environment.ServiceUserId,
            ModelId = modelId,
            // The client keeps the build it names; only a different one is sent inline.
            Model = request.ModelId == modelId ? [] : model,
            PluginsId = Host.PluginsId,
            Plugins = request.PluginsId == Host.PluginsId ? [] : Host.Plugins,
            Position = Host.Environment.LastCommitId,
            Queries = results,
        });
    }

    /// <summary>A live query's whole result at the last commit; its objects go out with the response.</summary>
    private LiveQueryResult Run(DbSession session, AccessEvaluator access, Guid id, ObjectQuery query)
    {
        var result = ObjectQueryExecutor.Execute(session, query, 0, int.MaxValue, access, UserId);
        _outbox.Add(result.Ids);
        return new LiveQueryResult { Id = id, Result = result, At = Host.Environment.LastCommitId };
    }

    public Task<ObjectQueryResult> Query(ObjectQuery query, int start, int count)
    {
        using var session = Read();
        var result = ObjectQueryExecutor.Execute(session, query, start, count, session.AccessOf(UserId), UserId);
        _outbox.Add(result.Ids);
        return Task.FromResult(result);
    }

    public Task<LiveQueryResult> Subscribe(LiveQuery query)
    {
        lock (_queries) _queries[query.Id] = query.Query;
        using var session = Read();
        return Task.FromResult(Run(session, session.AccessOf(UserId), query.Id, query.Query));
    }

    public Task<EmptyResponse> Unsubscribe(Guid id)
    {
        lock (_queries) _queries.Remove(id);
        return Task.FromResult(default(EmptyResponse));
    }

    public Task<EmptyResponse> GetObjData(Guid[] objs)
    {
        _outbox.Add(objs);
        return Task.FromResult(default(EmptyResponse));
    }

    public Task<Guid[]> GetBreadcrumbsForObj(Guid startEntityId)
    {
        using var session = Read();
        var access = session.AccessOf(UserId);
        var chain = new List<Guid>();
        var trees = session.ModelCollection.GetAll<TreeDefinition>().ToArray();
        // Up through each tree's parent ends, towards the root; a cycle ends the walk.
        for (Guid current = startEntityId; Parent(session, trees, current) is { } parent && !chain.Contains(parent)
             && parent != startEntityId && access.Level(parent) >= AccessLevel.Read; current = parent)
            chain.Add(parent);
        chain.Reverse();
        _outbox.Add(chain);
        return Task.FromResult(chain.ToArray());
    }

    private static Guid? Parent(DbSession session, TreeDefinition[] trees, Guid objId)
    {
        if (!session.ModelCollection.TryGetById<EntityDefinition>(session.GetTypId(objId), out var type)) return null;
        foreach (var tree in trees)
            foreach (var reference in tree.References)
                if (type.IsSubtypeOf(reference.OtherReferenceField.OwningEntity) &&
                    session.GetSingleAsoValue(objId, reference.OtherReferenceField.Id) is { } parent)
                    return parent;
        return null;
    }

    /// <summary>The commits' summaries; what each changed is shown object by object, as the reader may see it.</summary>
    public Task<HistoryCommitSummary[]> GetCommits(CommitId before, int count)
    {
        using var session = Read();
        return Task.FromResult(HistoryReads.Commits(session, session.AccessOf(UserId), before, count));
    }

    public Task<HistoryObjectChanges[]> GetCommitObjects(CommitId commitId, int start, int count)
    {
        using var session = Read();
        return Task.FromResult(HistoryReads.CommitObjects(session, session.AccessOf(UserId), commitId, start, count));
    }

    public Task<ObjectHistoryEntry[]> GetObjectHistory(Guid objId, CommitId before, int count)
    {
        using var session = Read();
        return Task.FromResult(HistoryReads.ObjectHistory(session, session.AccessOf(UserId), objId, before, count));
    }

    public Task<string[]> GetTestDataGenerators() =>
        Task.FromResult(Host.Hooks.TestDataGenerators.Select(x => x.Name).ToArray());

    public async Task<BlobResponse> GetBlob(string bucket, string key)
    {
        if (bucket == ContentBuckets.Models)
            return Host.Model() is var (id, bytes) && id == key ? new BlobResponse { Found = true, Data = bytes } : new BlobResponse();
        if (bucket == ContentBuckets.Plugins)
            return key == Host.PluginsId ? new BlobResponse { Found = true, Data = Host.Plugins } : new BlobResponse();
        return await Host.Blobs.GetAsync(new BlobKey(bucket, key)) is { } data ? new BlobResponse { Found = true, Data = data } : new BlobResponse();
    }

    /// <summary>A download link for each file the user may read, empty for the others.</summary>
    public Task<string[]> GetFileUrls(HeldBlob[] files)
    {
        using var session = Read();
        var access = session.AccessOf(UserId);
        return Task.FromResult(files.Select(file => access.Field(file.ObjId, file.FieldId) >= FieldAccess.Read
            ? "files/" + _directory.Accounts.NewFileLink(Host.Id, file.Blob) : "").ToArray());
    }

    public Task<byte[]> DownloadBackup()
    {
        if (!CanRun(BaseModelCommands.DownloadBackup.Key))
            throw new InvalidOperationException("You may not download this project.");
        using var session = Read();
        return Task.FromResult(System.Text.Encoding.UTF8.GetBytes(JsonDump.ExportAll(session)));
    }

    //
    // Writes.
    //

    public Task<SaveResult> Save(NetworkChangeSetContainer changeSet, int modelVersion) =>
        Host.Write(UserId, session => session.ApplyChangeSet(changeSet), checkAccess: true, modelVersion);

    public Task<ModelSaveResult> SaveModel(ModelEdit[] edits, int baseModelVersion) =>
        CanRun(BaseModelCommands.EditModel.Key) ? Host.SaveModel(UserId, edits, baseModelVersion)
            : Task.FromResult(new ModelSaveResult { Success = false, Error = "You may not edit the model.", ModelVersion = Host.Environment.ModelVersion });

    public Task<ModelSaveResult> ApplyProjectPlugin(PluginFile[] files, ModelEdit[] edits, int baseModelVersion) =>
        Task.FromResult(new ModelSaveResult { Success = false, Error = DirectoryServer.NoPluginCompiler, ModelVersion = Host.Environment.ModelVersion });

    public Task<ModelExportResult> ExportModel(string modelKey)
    {
        if (!CanRun(BaseModelCommands.EditModel.Key))
            return Task.FromResult(new ModelExportResult { Success = false, Error = "You may not export the model." });
        if (!Host.Environment.ModelCollection.TryGetModel(modelKey, out var model))
            return Task.FromResult(new ModelExportResult { Success = false, Error = $"The project has no model '{modelKey}'." });
        string folder = Path.Combine(Host.Folder, "exports");
        Directory.CreateDirectory(folder);
        ModelStore.ExportToFile(Host.Environment, model.Data, Path.Combine(folder, modelKey + ".json"));
        return Task.FromResult(new ModelExportResult { Success = true });
    }

    public Task<SaveResult> GenerateTestData(string generatorName) =>
        Host.Hooks.TestDataGenerators.FirstOrDefault(x => x.Name == generatorName) is { } generator
            ? Host.Write(UserId, session => { generator.Generate(session); return 0; }, checkAccess: true)
            : Task.FromResult(new SaveResult { Success = false, Errors = [], Warnings = [], ModelVersion = Host.Environment.ModelVersion });

    public async Task<EmptyResponse> PutBlob(string bucket, string key, byte[] data, string contentType)
    {
        await Host.Blobs.PutAsync(new BlobKey(bucket, key), data, contentType);
        return default;
    }

    public Task<BlobHandle> UploadFile(byte[] data, string fileName) => new BlobStore(Host.Blobs).PutAsync(data, fileName);

    public Task<MembershipResult> AddMember(string email) => _directory.AddMember(this, email);

    public Task<MembershipResult> RemoveMember(Guid accountId) => _directory.RemoveMember(this, accountId);

    /// <summary>Commands come from plugins, which can't be compiled here; the built-in models declare no handlers.</summary>
    public Task<CommandRunResult> RunCommand(string key, Guid objId, NetworkChangeSetContainer input, int modelVersion) =>
        Task.FromResult(new CommandRunResult { Outcome = CommandOutcome.NotFound, Message = Text.Literal(DirectoryServer.NoPluginCompiler), Errors = [] });

    public Task<CommandOnObj[]> CommandAvailability(Guid[] objIds) => Task.FromResult<CommandOnObj[]>([]);

    //
    // Pushes.
    //

    /// <summary>Sends a committed change as this user sees it, with the live queries it touched run again.</summary>
    public void SendChanges(NetworkChangeSetContainer container, ChangeSetByObject.Entry[] entries, DataFootprint written, CommitId commitId)
    {
        using var session = Read();
        var access = session.AccessOf(UserId);
        var changes = ChangeSetByObject.BuildFor(container, entries,
            objId => session.GetTypId(objId) == Guid.Empty || access.Level(objId) >= AccessLevel.Read, access, session.ModelCollection);
        KeyValuePair<Guid, ObjectQuery>[] queries;
        lock (_queries) queries = _queries.ToArray();
        var ids = new HashSet<Guid>(entries.Select(x => x.objId));
        var results = new List<LiveQueryResult>();
        foreach (var (id, query) in queries)
        {
            if (!written.Overlaps(ObjectQueryExecutor.ReadSet(session, query), session.Model)) continue;
            var result = ObjectQueryExecutor.Execute(session, query, 0, int.MaxValue, access, UserId);
            ids.UnionWith(result.Ids);
            results.Add(new LiveQueryResult { Id = id, Result = result, At = commitId });
        }
        // A commit that writes a field the user's access reads (a user's roles, a role's, rule's or rule link's own
        // fields, or a field a granted rule's condition reads) changes the access to every object the client holds.
        lock (_held)
        {
            if (written.Fields.Overlaps(access.ReadSet())) ids.UnionWith(_held);
            _held.UnionWith(ids);
        }
        Client.SendChangeSet(changes, Outbox.Encode(session, access, ids), results.ToArray(), commitId);
    }

    /// <summary>
    /// The objects a request named, shipped with its response: their rows as the user may see them,
    /// the user's access to them, and what cannot be found.
    /// </summary>
    private sealed class Outbox(ServerConnection connection) : IRpcPipeline
    {
        private readonly HashSet<Guid> _pending = [];

        public void Add(IEnumerable<Guid> objIds)
        {
            lock (_pending) _pending.UnionWith(objIds);
        }

        public void BeforeRequest()
        {
        }

        public byte[] AfterRequest()
        {
            Guid[] ids;
            lock (_pending)
            {
                ids = _pending.ToArray();
                _pending.Clear();
            }
            if (ids.Length == 0) return null;
            lock (connection._held) connection._held.UnionWith(ids);
            using var session = connection.Read();
            return MessagePackSerializer.Serialize(Encode(session, session.AccessOf(connection.UserId), ids), TorridorSerializer.Options);
        }

        public void OnResponse(byte[] attachment)
        {
        }

        public static NetworkObjContainer Encode(DbSession session, AccessEvaluator access, IEnumerable<Guid> objIds)
        {
            using var rows = new MemoryStream();
            List<Guid> accessIds = [], notFound = [];
            List<AccessLevel> levels = [];
            Dictionary<Guid, FieldLevel[]> fields = [];
            foreach (Guid objId in objIds)
            {
                if (objId == Guid.Empty) continue;
                if (session.GetTypId(objId) == Guid.Empty)
                {
                    notFound.Add(objId);
                    continue;
                }
                var granted = access.Of(objId);
                accessIds.Add(objId);
                levels.Add(granted.Level);
                if (granted.Level == AccessLevel.None) continue;
                session.EncodeObjRows(objId, rows, access);
                if (granted.Fields is { } columns) fields[objId] = columns;
            }
            return new NetworkObjContainer
            {
                Data = rows.ToArray(), AccessIds = accessIds.ToArray(), AccessLevels = levels.ToArray(),
                NotFound = notFound.ToArray(), CreateTargets = access.CreateTargets, FieldLevels = fields,
                RunnableCommands = access.RunnableCommands,
            };
        }
    }

    /// <summary>The Meta connection serves the directory's procedures beside the project's.</summary>
    private sealed class BothDispatchers(IRpcDispatcher first, IRpcDispatcher second) : IRpcDispatcher
    {
        public RpcCall? Decode(string methodName, ref SerializerFoundation.ReadOnlySpanReadBuffer reader) =>
            first.Decode(methodName, ref reader) ?? second.Decode(methodName, ref reader);
    }
}
