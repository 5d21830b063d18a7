using Torridor.BaseModel.Entities;
using MessagePack;
using Torridor.Client.AppLifetime;
using Torridor.Client.ConnectionLifetime;
using Torridor.Client.Shared;
using Torridor.Core;
using Torridor.Core.Generated;
using Torridor.Core.ObjectStorage;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Data.Serialization;
using Torridor.Diagnostics;
using Torridor.Rpc;
using Torridor.Ui;
using Torridor.Ui.Host;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace Torridor.Client.ProjectLifetime;

// Keeps one project in sync with the server. The live Connection is replaced on each reconnect, while this
// outlives it.
internal sealed class ProjectSync : IDisposable
{
    public readonly Guid Id = Guid.NewGuid();
    public readonly SyncSpec Spec;
    public readonly ScopeSynchronizationContext Context;
    public readonly DbEnvironment Environment;
    public readonly LiveQueries LiveQueries;
    public readonly DbSession Session, GeneratedLayoutSession;
    public readonly Dictionary<(Guid ObjectId, Guid TypId), ObjectLayout> GeneratedLayouts = [];
    public readonly IRpcSender WhenOpen;
    // This sync's server calls. They wait for an open connection and go to the current one.
    public readonly IServerProcedures ServerProcedures;
    public readonly IDirectoryProcedures DirectoryProcedures;
    public readonly CachingBlobStore Blobs;
    // The changes the client has seen.
    public CommitId Position;
    // Failed connection attempts in a row.
    public int FailedConnects;
    // What went wrong with the connection or the build, or null while it is open.
    public string? Problem;
    // When the open connection was last lost.
    public DateTime? OfflineSince;
    public ConnectionState State { get; private set; }
    public int Generation { get; private set; }
    public int Build { get; private set; }
    public Guid UserId { get; private set; }
    // Why the last build could not be loaded; a build that loads, or a reconnect, clears it.
    public string? BuildError { get; private set; }
    // Goes up when a change is saved or the connection is replaced.
    public int ChangeSetVersion;
    public string ActiveModelKey = "";
    // Build ids, model and plugins: the pair last opened with or read back from the device, and the pair
    // last adopted.
    (string Model, string Plugins)? _lastOpen, _adopted;
    // The live connection; replaced by a new one on each reconnect.
    Connection _connection;
    IRpcObserver? _observer;
    /// <summary>
    /// Continuations run asynchronously, so senders awaiting this never resume inline inside the
    /// TrySetResult call in OpenAsync or the cancel in Dispose.
    /// </summary>
    TaskCompletionSource<RpcEndpoint> _open = new(TaskCreationOptions.RunContinuationsAsynchronously);
    List<DbSession> _drafts = [];
    bool _disposed;
    readonly ScopeSynchronizationContext _parent;
    // Where the last opened build ids are kept on the device, if anywhere.
    readonly (IDeviceStore Store, string Key)? _lastOpenKey;
    readonly IProjectServer _server;
    readonly IModelCodeResolver? _builtInResolver;

    public ClientObjStore ClientObjStore => _connection.ClientObjStore;

    public RpcEndpoint RpcEndpoint => _connection.RpcEndpoint;

    public CompiledPluginSet? Plugins { get; private set; }

    public ModelDocuments? Model { get; private set; }

    // The built-in plugin is part of the client, so its model is fixed.
    static readonly Lazy<ModelCollection> BaseCollection = new(() => ModelCollection.Create(
        [BaseModel.BaseModelPlugin.ReadModelDocument()],
        new AssemblyModelCodeResolver([BaseModel.BaseModelPlugin.ModelAssembly], false)));
    public static ModelCollection BaseModelCollection => BaseCollection.Value;

    ProjectSync(ScopeSynchronizationContext parent, IProjectServer server, SyncSpec spec, IBlobCache disk,
        (IDeviceStore Store, string Key)? lastOpenKey, IRpcObserver? observer)
    {
        _observer = observer;
        _parent = parent;
        _server = server;
        _lastOpenKey = lastOpenKey;
        WhenOpen = new OpenConnectionSender(this);
        ServerProcedures = new GeneratedServerProcedures(WhenOpen);
        DirectoryProcedures = new GeneratedDirectoryProcedures(WhenOpen);
        Spec = spec;
        // Built-in model assemblies resolve the model's code locally.
        if (spec.BuiltIns is { } builtInAssemblies)
            _builtInResolver = new AssemblyModelCodeResolver(builtInAssemblies, false);
        Context = new ScopeSynchronizationContext(parent);
        LiveQueries = new LiveQueries(this);
        // Pinned so each stays live while the sync is open.
        foreach (Query query in spec.Queries)
            LiveQueries.Pin(query.Value);
        Environment = BaseModelDatabase.CreateEmptyClientDb(BaseModelCollection);
        // Guid.Empty stands until OpenAsync sets the user from the server.
        Session = new DbSession(Environment, Guid.Empty, false, true);
        GeneratedLayoutSession = new DbSession(Environment, Guid.Empty, false, true);
        _connection = new Connection(this, observer);
        // Blobs not on disk are read over the live connection.
        Blobs = new CachingBlobStore(disk, new RemoteBlobStore(() => _connection.ServerProcedures));
        // The environment asks this for an object it does not have locally.
        Environment.Fetcher = _connection.ClientObjStore;
    }

    public static ProjectSync Open(ScopeSynchronizationContext parent, IProjectServer server, SyncSpec spec,
        IBlobCache disk, (IDeviceStore Store, string Key)? lastOpenKey, IRpcObserver? observer = null)
    {
        ProjectSync sync = new(parent, server, spec, disk, lastOpenKey, observer);
        sync.Start();
        return sync;
    }

    // A new unsaved edit of the environment.
    public DbSession Edit()
    {
        DbSession session = new(Environment, UserId, false, true);
        _drafts.Add(session);
        return session;
    }

    public void RefreshEditSessions()
    {
        Session.UpdateFromBase();
        // Disposed drafts are dropped here, so the list does not keep every edit ever made.
        _drafts.RemoveAll(session => session.IsDisposed);
        foreach (DbSession session in _drafts)
            session.UpdateFromBase();
    }

    public bool HasUnsavedChanges() => Session.HasChanges();

    // Adopts a build the server sends, unless it is the pair last opened, and keeps its bytes on disk.
    public void ReceiveBuild(string modelId, byte[] model, string pluginsId, byte[] plugins)
    {
        if (_lastOpen is { } open && open.Model == modelId && open.Plugins == pluginsId)
            return; // Already in use.
        // An unreadable build is neither kept on disk nor used to retry.
        if (!Adopt(modelId, model, pluginsId, plugins, false))
            return;
        Context.RunAsync(() => Blobs.Keep(new BlobKey("models", modelId), model));
        Context.RunAsync(() => Blobs.Keep(new BlobKey("plugins", pluginsId), plugins));
        // A connection that failed may open with this build.
        if (State == ConnectionState.Failed) Retry();
    }

    bool Adopt(string modelId, byte[] model, string pluginsId, byte[] plugins, bool fromCache)
    {
        ModelDocuments documents;
        CompiledPluginSet? compiled;
        try
        {
            documents = MessagePackSerializer.Deserialize<ModelDocuments>(model, TorridorSerializer.Options);
            // With a built-in resolver, the plugin bytes are never read, so an empty array is fine
            // here.
            compiled = _builtInResolver is not null
                ? Plugins // Built-in models keep the plugins they have.
                : MessagePackSerializer.Deserialize<CompiledPluginSet>(plugins, TorridorSerializer.Options);
        }
        catch (MessagePackSerializationException exception)
        {
            Logging.LogException(exception);
            if (!fromCache)
            {
                BuildError = UiText.UnreadableBuild(exception.Message);
                return false;
            }
            // An unreadable build from the cache is forgotten, and the connection opens again without it.
            Blobs.Forget(new BlobKey("models", modelId));
            Blobs.Forget(new BlobKey("plugins", pluginsId));
            // The empty pair makes the next open name no held build, and it replaces the
            // unreadable ids in the device file only when a later build is adopted.
            _lastOpen = ("", "");
            // Cancelling ends this connection. Start then reconnects at once, with no delay,
            // because the cancellation was requested.
            _connection.Cancellation.Cancel();
            return false;
        }
        if (_builtInResolver is not null)
        {
            try { ApplyModel(documents, _builtInResolver); }
            catch (Exception exception)
            {
                Logging.LogException(exception);
                BuildError = exception.Message;
                return false;
            }
        }
        BuildError = null; // A loadable build clears whatever the last one said.
        Model = documents;
        Plugins = compiled;
        Build++;
        _adopted = (modelId, pluginsId);
        WriteLastOpen((modelId, pluginsId)); // So a later launch starts here, even offline.
        return true;
    }

    // Replaces the environment's model with the one the documents describe.
    public void ApplyModel(ModelDocuments model, IModelCodeResolver resolver)
    {
        ModelCollection collection = ModelJson.DeserializeCollection(model.Documents, resolver);
        ActiveModelKey = model.ActiveModelKey;
        Environment.AdoptModelCollection(collection, model.ModelVersion);
        Session.UpdateFromBase();
    }

    // Saves a session's changes to the server, and sets the errors it sends back on the session.
    public async Task<SaveResult> SaveAsync(DbSession edit)
    {
        // No round trip is made for an empty session. It reports success with no errors.
        if (!edit.HasChanges())
            return new SaveResult { Success = true, Errors = [] };
        NetworkChangeSetContainer changes = NetworkChangeSetContainer.FromChangeSet(edit.Store.ChangeSet);
        // Read before the await, so the save names the model version the changes were made
        // against.
        int modelVersion = Environment.ModelVersion;
        SaveResult result = await ServerProcedures.Save(changes, modelVersion);
        if (result.Success)
        {
            // The saved changes come back through the environment, so the session takes them off.
            edit.RemoveSentChanges(changes);
            edit.UpdateFromBase();
            ChangeSetVersion++;
        }
        // Errors are set on success too, so a save that succeeds replaces the errors from an
        // earlier failed one.
        edit.SetErrors(result.Errors);
        return result;
    }

    // Runs the live connection and opens the project over it; when the connection ends it reconnects, after a
    // short wait if it never opened.
    void Start()
    {
        // Captured so the closure keeps working with this attempt after Reconnect has replaced
        // _connection and raised Generation.
        Connection connection = _connection;
        int generation = Generation;
        connection.Context.RunAsync(async () =>
        {
            // Opening runs beside the connection loop on the same context, and it waits inside for
            // the endpoint to connect.
            connection.Context.RunAsync(() => OpenAsync(connection, generation));
            Exception? error = null;
            try { await connection.RunAsync(_server, Spec.ProjectId); }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                Logging.LogException(exception);
                error = exception;
            }
            // A connection that opened, or that was cancelled on purpose, reconnects without
            // waiting. Only one that closed on its own before opening waits 500 ms, so it does not
            // spin.
            if (State != ConnectionState.Open && !connection.Cancellation.IsCancellationRequested)
            {
                Problem = error?.Message ?? UiText.ConnectionClosedBeforeOpen;
                await Task.Delay(500);
            }
            // Posted to the parent context. Reconnect drops the call if a retry has already moved
            // Generation on.
            _parent.Post(_ => Reconnect(generation), null);
        });
    }

    // Opens the project over the live connection and adopts what the server sends.
    async Task OpenAsync(Connection connection, int generation)
    {
        using AsyncEventScope systrace = Systrace.BeginAsync("OpenConnection");
        // Taken before the first await. If ReceiveBuild adopts a build meanwhile, Build changes
        // and the build from this open is not applied over the newer one.
        int build = Build;
        await connection.RpcEndpoint.Connected; // Waits until the endpoint is connected.
        // The server is told which build and which objects this client already holds.
        _lastOpen ??= ReadLastOpen();
        Guid[] local;
        // The ids of every object already in the environment are gathered, so the server can be
        // told what is held.
        using (DbSession preread = new(Environment, Guid.Empty, true, true))
            local = preread.EnumerateObjs().Select(x => x.Item1).ToArray();
        try
        {
            OpenProjectResult result = await connection.ServerProcedures.OpenProject(
                new OpenRequest { Queries = LiveQueries.All(), HeldObjs = local, Position = Position,
                    ModelId = _lastOpen!.Value.Model, PluginsId = _lastOpen.Value.Plugins });
            // Each check after an await stops a stale attempt from writing state that belongs to a
            // newer connection.
            if (generation != Generation) return; // A reconnect replaced this one while opening.
            Logging.Log(LogFlags.Infrequent,
                $"Opened {Spec.ProjectId}: model {result.Model.Length} bytes, plugins {result.Plugins.Length} bytes inline");
            // The build is fetched only when nothing else was adopted during the open and the
            // served pair differs from the adopted one.
            if (build == Build && _adopted != (result.ModelId, result.PluginsId))
            {
                byte[]? served = await AcquireAsync("models", result.ModelId, result.Model);
                byte[]? plugins = _builtInResolver is null
                    ? await AcquireAsync("plugins", result.PluginsId, result.Plugins)
                    : [];
                if (generation != Generation) return;
                if (served is null || plugins is null)
                {
                    Logging.Log(LogFlags.Error,
                        $"Opening {Spec.ProjectId}: the model or the plugins could not be fetched; opening again.");
                    connection.Cancellation.Cancel();
                    return;
                }
                // Empty inline bytes mean AcquireAsync read the build from the disk cache. For
                // example, if Model.Length is 0, fromCache is true, and an unreadable model is
                // forgotten and reopened instead of being reported. A built-in model ignores the
                // plugins length because no plugins are fetched.
                bool fromCache = result.Model.Length == 0 || (_builtInResolver is null && result.Plugins.Length == 0);
                if (build == Build && !Adopt(result.ModelId, served, result.PluginsId, plugins, fromCache))
                {
                    // With no BuildError, the cache path has already cancelled the connection and
                    // a reconnect follows, so nothing is marked failed.
                    if (BuildError != null)
                    {
                        State = ConnectionState.Failed;
                        Problem = BuildError;
                    }
                    return;
                }
            }
            // A pinned query that takes one type whole marks that type subscribed.
            foreach (Query query in Spec.Queries)
                if (query.Value is { Filter: null, Sources: [TypeSource source] })
                    Environment.MarkSubscribed(source.TypId);
            // Position, queries and user are applied before State becomes Open and the open task
            // completes, so waiting senders see an opened project.
            Position = result.Position;
            LiveQueries.ApplyOpened(result.Queries);
            connection.ClientProcedures.Opened(result.Position);
            UserId = result.UserId;
            Environment.ServiceUserId = result.ServiceUserId;
            Session.SetCurrentUser(result.UserId);
            State = ConnectionState.Open;
            Problem = null;
            _open.TrySetResult(connection.RpcEndpoint);
        }
        catch (Exception exception) when (generation == Generation)
        {
            if (!connection.RpcEndpoint.IsConnected) return; // The connection ended; it is being replaced.
            Logging.LogException(exception);
            State = ConnectionState.Failed;
            Problem = exception.Message;
        }
    }

    // What opening last used, or the empty pair when there is none or the file cannot be read.
    (string Model, string Plugins) ReadLastOpen()
    {
        if (_lastOpenKey is var (store, storeKey))
        {
            string[]? lines = store.Read(storeKey)?.Split('\n');
            // Needs at least two lines; any lines after the second are ignored. TrimEnd accepts
            // files written with CRLF endings.
            if (lines is [var model, var plugins, ..])
                return (model.TrimEnd('\r'), plugins.TrimEnd('\r'));
        }
        return ("", "");
    }

    void WriteLastOpen((string Model, string Plugins) lastOpen)
    {
        _lastOpen = lastOpen;
        if (_lastOpenKey is var (store, storeKey))
            store.Write(storeKey, lastOpen.Model + "\n" + lastOpen.Plugins);
    }

    // Replaces the live connection with a new one and starts it, unless this sync is disposed or a newer
    // attempt has already started.
    internal void Reconnect(int generation)
    {
        if (_disposed || generation != Generation) return; // A retry or a project change beat it.
        _connection.Dispose();
        // Done after the old connection is disposed and before the new one is made, while nothing
        // is serving reports.
        Environment.ForgetAbsentReports();
        // Open changesets rebuild against the new connection.
        ChangeSetVersion++;
        Generation++;
        BuildError = null; // The server may be serving a build that loads now.
        // OfflineSince is stamped only when an open connection is lost, not after repeated failed
        // attempts.
        if (State == ConnectionState.Open) OfflineSince = ClientData.Time.GetUtcNow().UtcDateTime;
        State = ConnectionState.Connecting;
        // Only a completed open is replaced. A pending one is kept, so its waiters get the next
        // connection's endpoint. The compare-exchange leaves alone an open that ForgetOpen has
        // already swapped.
        TaskCompletionSource<RpcEndpoint> previous = _open;
        if (previous.Task.IsCompleted)
            Interlocked.CompareExchange(ref _open, new TaskCompletionSource<RpcEndpoint>(
                TaskCreationOptions.RunContinuationsAsynchronously), previous);
        _connection = new Connection(this, _observer);
        // The fetcher must follow the live connection, or missing objects would be asked of a
        // disposed one.
        Environment.Fetcher = _connection.ClientObjStore;
        Start();
    }

    // Takes back an open whose endpoint lost its connection, so senders wait for the next one. Only this
    // endpoint's open is taken back, so an open on the current connection is not disturbed.
    void ForgetOpen(RpcEndpoint endpoint)
    {
        TaskCompletionSource<RpcEndpoint> failed = _open;
        if (failed.Task.IsCompletedSuccessfully && failed.Task.Result == endpoint)
            Interlocked.CompareExchange(ref _open, new TaskCompletionSource<RpcEndpoint>(
                TaskCreationOptions.RunContinuationsAsynchronously), failed);
    }

    public void Retry()
    {
        int generation = Generation;
        _parent.Post(_ => Reconnect(generation), null);
    }

    public void Dispose()
    {
        // Reconnect also checks _disposed, so a posted reconnect does nothing after this.
        if (_disposed) return; // Cleanup can reach this through several paths.
        _disposed = true;
        // Senders still waiting for an open end as cancelled rather than hanging.
        _open.TrySetCanceled();
        _connection.Dispose();
        Context.End();
        foreach (DbSession draft in _drafts) draft.Dispose();
        Session.Dispose();
        GeneratedLayoutSession.Dispose();
        Environment.Dispose();
    }

    // Bytes sent inline with the open are kept on disk and used; otherwise the blob store fetches them.
    async Task<byte[]?> AcquireAsync(string bucket, string id, byte[] inline)
    {
        if (inline.Length != 0)
        {
            Context.RunAsync(() => Blobs.Keep(new BlobKey(bucket, id), inline));
            return inline;
        }
        return await Blobs.GetAsync(new(bucket, id));
    }

    // Sends over the current open connection, waiting for one when there is none and sending again when the
    // connection is lost before the answer.
    sealed class OpenConnectionSender : IRpcSender
    {
        readonly ProjectSync _sync;

        public OpenConnectionSender(ProjectSync sync)
        {
            _sync = sync;
        }

        public async Task<T> SendRequest<T>(string methodName, RpcFrame frame, IRpcResultReader<T> reader)
        {
            Activity? activity = Activity.Current;
            CancellationToken cancellation = activity?.Cancellation ?? CancellationToken.None;
            using (frame)
            {
                // The same id on every attempt.
                Guid requestId = Guid.NewGuid();
                bool sent = false;
                while (true)
                {
                    RpcEndpoint endpoint;
                    // Fast path: an open connection is used without starting a wait activity.
                    if (_sync._open.Task.IsCompletedSuccessfully)
                        endpoint = _sync._open.Task.Result;
                    else
                    {
                        // Once a request has been sent, a later wait shows as reconnecting rather
                        // than first connecting.
                        using (activity?.Begin(new ActivityWait(UiText.WaitingForConnection,
                            sent ? WaitKind.Reconnecting : WaitKind.Connecting)))
                            endpoint = await _sync._open.Task.WaitAsync(cancellation);
                    }
                    try
                    {
                        sent = true;
                        // A copy is sent each time, because the frame may go out again after a
                        // lost connection and is disposed only when the loop ends.
                        Task<T> request = endpoint.SendRequest(methodName, frame.Copy(), requestId, reader);
                        try
                        {
                            using (activity?.Begin(new ActivityWait(UiText.WaitingForServer, WaitKind.Server)))
                                return await request.WaitAsync(cancellation);
                        }
                        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
                        {
                            // The abandoned request's failure is observed.
                            _ = request.ContinueWith(abandoned => abandoned.Exception,
                                TaskContinuationOptions.OnlyOnFaulted);
                            throw;
                        }
                    }
                    catch (RpcConnectionLostException)
                    {
                        // The loop then waits on the next open and sends again with the same
                        // request id.
                        _sync.ForgetOpen(endpoint);
                    }
                }
            }
        }

        public void SendNotification(string methodName, RpcFrame frame)
        {
            _sync.Context.RunAsync(async () =>
            {
                (await _sync._open.Task).SendNotification(methodName, frame);
            });
        }
    }
}
