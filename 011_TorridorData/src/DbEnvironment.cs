using System.Text;
using LightningDB;
using Torridor.Data.CoreModel;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Diagnostics;

namespace Torridor.Data;

/// <summary>
/// An open database: the LMDB environment with its databases, the metadata kept beside the
/// objects, the published model, and, for a client replica, what the server reported of the
/// objects it holds no rows for.
/// </summary>
internal sealed class DbEnvironment : IDisposable
{
    private readonly Dictionary<Guid, ObjReport> _reports = new();
    private readonly HashSet<Guid> _subscribed = new();
    private readonly string? _deleteOnDispose;

    private DbEnvironment(DbEnvironmentSetup setup, string path, long mapSize, bool isClientReplica, bool deleteOnDispose)
    {
        Setup = setup;
        IsClientReplica = isClientReplica;
        _deleteOnDispose = deleteOnDispose ? path : null;
        Directory.CreateDirectory(path);
        LightningEnvironment = new LightningEnvironment(path, new EnvironmentConfiguration { MapSize = mapSize, MaxDatabases = 16 });
        // Sessions hold read transactions while others write on the same thread.
        LightningEnvironment.Open(EnvironmentOpenFlags.NoThreadLocalStorage);
        using (var transaction = LightningEnvironment.BeginTransaction())
        {
            LightningDatabase Open(string name, bool duplicates = false) => transaction.OpenDatabase(name,
                new DatabaseConfiguration
                {
                    Flags = DatabaseOpenFlags.Create | (duplicates ? DatabaseOpenFlags.DuplicatesSort : DatabaseOpenFlags.None)
                });

            ObjectDb = Open("objects");
            MetadataDb = Open("metadata");
            ModelDb = Open("models");
            LastChangedDb = Open("lastChanged");
            CommitsDb = Open("commits");
            CommitObjectsDb = Open("commitObjects");
            ObjectHistoryDb = Open("objectHistory");
            FieldIndex = Open("fieldIndex", true);
            FieldPresenceIndex = Open("fieldPresence", true);
            FullTextSearchIndex = Open("fullText", true);
            NonStringSearchIndex = Open("nonStringSearch", true);
            transaction.Commit().ThrowOnError();
        }

        LastCommitId = ReadMetadata(Metadata.LastCommitId) is { Length: CommitId.KeySize } last ? CommitId.ReadKey(last) : default;
        ServiceUserId = ReadMetadata(Metadata.ServiceUser) is { Length: 16 } user ? new Guid(user) : Guid.Empty;
    }

    public DbEnvironmentSetup Setup { get; }
    public LightningEnvironment LightningEnvironment { get; }
    public LightningDatabase ObjectDb { get; }
    public LightningDatabase MetadataDb { get; }
    public LightningDatabase ModelDb { get; }
    public LightningDatabase LastChangedDb { get; }
    /// <summary>Commit id → the commit's summary.</summary>
    public LightningDatabase CommitsDb { get; }
    /// <summary>Commit id and object id → the object's events in that commit.</summary>
    public LightningDatabase CommitObjectsDb { get; }
    /// <summary>Object id and commit id → the object's history entry for that commit.</summary>
    public LightningDatabase ObjectHistoryDb { get; }
    public LightningDatabase FieldIndex { get; }
    public LightningDatabase FieldPresenceIndex { get; }
    public LightningDatabase FullTextSearchIndex { get; }
    public LightningDatabase NonStringSearchIndex { get; }

    public CommitId LastCommitId { get; set; }
    public Guid ServiceUserId { get; internal set; }

    /// <summary>The version the data's shape is at; data migrations move it on.</summary>
    public int DataVersion =>
        ReadMetadata(Metadata.DataVersion) is { } bytes ? int.Parse(Encoding.UTF8.GetString(bytes)) : 0;

    public PublishedModel Published { get; private set; } = null!;
    public ModelCollection ModelCollection => Published.Collection;
    public int ModelVersion => Published.Version;

    public void Publish(PublishedModel published) => Published = published;

    public void AdoptModelCollection(ModelCollection collection, int version) =>
        Publish(new PublishedModel { Collection = collection, Version = version, Hooks = Published?.Hooks });

    /// <summary>Whether this database holds a client's copy of what the server let it read.</summary>
    public bool IsClientReplica { get; }

    /// <summary>Where a client replica asks for objects it holds no rows for.</summary>
    public IObjectFetcher? Fetcher { get; set; }

    public Guid[] CreateTargets { get; private set; } = [];
    public string[] Commands { get; private set; } = [];

    public void ReportCreateTargets(Guid[] targets) => CreateTargets = targets;
    public void ReportCommands(string[] commands) => Commands = commands;

    public ObjReport? Report(Guid objId) => _reports.TryGetValue(objId, out var report) ? report : null;

    public void MarkAccess(Guid objId, AccessLevel level) =>
        _reports[objId] = new ObjReport(true, level, Report(objId)?.Fields);

    public void MarkFields(Guid objId, FieldLevel[] levels) =>
        _reports[objId] = new ObjReport(true, Report(objId)?.Level ?? AccessLevel.Full, levels);

    public void MarkNotFound(Guid objId) => _reports[objId] = ObjReport.NotFound;

    /// <summary>Forgets the objects reported missing or unreadable, so they are asked for again.</summary>
    public void ForgetAbsentReports()
    {
        foreach (var (objId, report) in _reports)
            if (!report.Exists || report.Level == AccessLevel.None)
                _reports.Remove(objId);
    }

    /// <summary>A subscription brings every readable object of the type into a client replica.</summary>
    public void MarkSubscribed(Guid typId) => _subscribed.Add(typId);

    public bool HoldsAllObjectsOf(Guid typId) => !IsClientReplica || _subscribed.Contains(typId);

    /// <summary>
    /// What an object this database holds no rows for is to its reader. The server's data is
    /// whole, so there it does not exist; a client replica answers from the server's reports and
    /// asks for the object when it has none.
    /// </summary>
    public ObjPresence AbsentPresence(Guid objId)
    {
        if (!IsClientReplica)
            return ObjPresence.NotFound;
        if (Report(objId) is { } report && (!report.Exists || report.Level == AccessLevel.None))
            return report.Exists ? ObjPresence.NoAccess : ObjPresence.NotFound;
        Fetcher?.Request(objId);
        return ObjPresence.Loading;
    }

    /// <summary>
    /// Opens the database at <paramref name="dbName"/>, creating it when needed: the models are
    /// seeded from the setup's files (or <paramref name="modelCollection"/> is used), a new database
    /// gets the setup's seed data and the objects of <paramref name="dumpFile"/>, and the data
    /// migrations bring older data to the current version. An in-memory database lives in a
    /// temporary folder that is deleted on dispose.
    /// </summary>
    public static DbEnvironment CreateDatabase(DbEnvironmentSetup setup, string dbName, string dumpFile = "",
        bool inMemory = false, bool overrideExisting = true, ModelCollection? modelCollection = null,
        IModelCodeResolver? fieldTypeResolver = null, string activeModelKey = "LocalModel",
        long mapSize = 1024 * 1024 * 1024)
    {
        string path = inMemory ? Path.Combine(Path.GetTempPath(), $"torridor-{Guid.NewGuid():N}") : dbName;
        if (overrideExisting && Directory.Exists(path))
            Directory.Delete(path, true);
        var environment = new DbEnvironment(setup, path, mapSize, isClientReplica: false, deleteOnDispose: inMemory);
        try
        {
            bool isNew = environment.ServiceUserId == Guid.Empty;
            if (isNew && ModelStore.ReadActiveModelKey(environment) == null)
                ModelStore.WriteActiveModelKey(environment, activeModelKey);
            environment.LoadModel(modelCollection, fieldTypeResolver);

            if (isNew)
            {
                environment.ServiceUserId = setup.CreateSeedData(environment);
                using (var transaction = environment.LightningEnvironment.BeginTransaction())
                {
                    transaction.Put(environment.MetadataDb, Encoding.UTF8.GetBytes(Metadata.ServiceUser),
                        environment.ServiceUserId.ToByteArray()).ThrowOnError();
                    transaction.Put(environment.MetadataDb, Encoding.UTF8.GetBytes(Metadata.DataVersion),
                        Encoding.UTF8.GetBytes((setup.FirstDataVersion + setup.DataMigrations.Count).ToString())).ThrowOnError();
                    transaction.Commit().ThrowOnError();
                }

                if (dumpFile.Length > 0)
                    environment.ImportDump(dumpFile);
            }

            environment.MigrateData();
            return environment;
        }
        catch
        {
            environment.Dispose();
            throw;
        }
    }

    /// <summary>
    /// A client's empty replica in a temporary folder, filled from what the server sends; its model
    /// is adopted from the server's, <paramref name="modelCollection"/> until then.
    /// </summary>
    public static DbEnvironment CreateEmptyClientDb(DbEnvironmentSetup setup, ModelCollection? modelCollection = null,
        IModelCodeResolver? fieldTypeResolver = null)
    {
        string path = Path.Combine(Path.GetTempPath(), $"torridor-client-{Guid.NewGuid():N}");
        var environment = new DbEnvironment(setup, path, 1024L * 1024 * 1024, isClientReplica: true, deleteOnDispose: true);
        // The replica holds the server's data, which its opening migrated to the current version.
        using (var transaction = environment.LightningEnvironment.BeginTransaction())
        {
            transaction.Put(environment.MetadataDb, Encoding.UTF8.GetBytes(Metadata.DataVersion),
                Encoding.UTF8.GetBytes((setup.FirstDataVersion + setup.DataMigrations.Count).ToString())).ThrowOnError();
            transaction.Commit().ThrowOnError();
        }
        environment.AdoptModelCollection(modelCollection ?? ModelCollection.Create([], fieldTypeResolver
            ?? new AssemblyModelCodeResolver(setup.FieldTypeAssembly)), 0);
        return environment;
    }

    private void LoadModel(ModelCollection? modelCollection, IModelCodeResolver? fieldTypeResolver)
    {
        if (modelCollection != null)
        {
            int version = ModelStore.ReadVersion(this) + 1;
            using (var transaction = LightningEnvironment.BeginTransaction())
            {
                ModelStore.Save(transaction, this, modelCollection, version);
                transaction.Commit().ThrowOnError();
            }

            AdoptModelCollection(modelCollection, version);
            return;
        }

        var (collection, modelVersion, pending) = ModelStore.LoadOrSeed(this, fieldTypeResolver);
        AdoptModelCollection(collection, modelVersion);
        ModelMigrations.Run(this, pending);
    }

    private void ImportDump(string dumpFile)
    {
        using var session = new DbSession(this);
        var result = JsonDump.Import(session, File.ReadAllText(dumpFile));
        foreach (var issue in result.Issues)
            Logging.Log(issue.Severity == JsonDumpIssueSeverity.Error ? LogFlags.Error : LogFlags.WARNING, $"{dumpFile}: {issue}");
        if (result.HasErrors)
            throw new InvalidDataException($"The dump '{dumpFile}' could not be imported.");
        session.Commit();
    }

    /// <summary>Runs the data migrations from the stored data version to the current one, each in its own commit.</summary>
    private void MigrateData()
    {
        int current = Setup.FirstDataVersion + Setup.DataMigrations.Count;
        int version = DataVersion;
        if (version < Setup.FirstDataVersion || version > current)
            throw new UnsupportedDataVersionException(version, current);
        for (; version < current; version++)
        {
            using var session = new DbSession(this);
            Setup.DataMigrations[version - Setup.FirstDataVersion](session);
            session.Commit(dataVersion: version + 1);
        }
    }

    private byte[]? ReadMetadata(string key)
    {
        using var transaction = LightningEnvironment.BeginTransaction(TransactionBeginFlags.ReadOnly);
        var (result, _, value) = transaction.Get(MetadataDb, Encoding.UTF8.GetBytes(key));
        return result == MDBResultCode.Success ? value.CopyToNewArray() : null;
    }

    public void Dispose()
    {
        LightningEnvironment.Dispose();
        if (_deleteOnDispose != null && Directory.Exists(_deleteOnDispose))
            Directory.Delete(_deleteOnDispose, true);
    }
}
