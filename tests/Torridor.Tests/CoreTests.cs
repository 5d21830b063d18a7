using System.Threading.Channels;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Core;
using Torridor.Core.Generated;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Data.Localization;
using Torridor.Data.PluginInterfaces;
using Torridor.BaseModel.Values;
using Torridor.Rpc;

namespace Torridor.Tests;

public sealed class CoreTests
{
    internal static ModelCollection BaseModel() =>
        ModelCollection.Create([BaseModelPlugin.ReadModelDocument()], BaseModelPlugin.ModelAssembly);

    [Fact]
    public void A_new_project_database_holds_its_service_user_and_roles()
    {
        string folder = TestModel.Folder();
        using (BaseModelDatabase.CreateDatabase([], folder, modelCollection: BaseModel())) { }
        using var environment = BaseModelDatabase.CreateDatabase([], folder, overrideExisting: false, modelCollection: BaseModel());
        using var session = new DbSession(environment);
        Assert.Equal("ServiceUser", session.GetObjFromGuid<User>(environment.ServiceUserId)!.Value.Name);
        Assert.Contains(session.Search<Role>(), role => role.ObjId == BuiltInRoles.Everyone);
        Assert.Equal(DataMigrations.FirstVersion + DataMigrations.All.Length, environment.DataVersion);
    }

    [Fact]
    public void An_older_database_is_migrated_to_the_current_version_when_opened()
    {
        string folder = TestModel.Folder();
        Guid settingId, ruleId;
        using (var environment = BaseModelDatabase.CreateDatabase([], folder, modelCollection: BaseModel()))
        using (var session = new DbSession(environment))
        {
            var setting = new Setting(session) { Key = "BaseModel.Pins.List", JsonData = "[\"BaseModel.Name\"]" };
            settingId = setting.ObjId;
            var rule = new ObjectRule(session) { Predicate = "this[$(BaseModel.User)]" };
            ruleId = rule.ObjId;
            // As a version 32 database would hold it: names with dots.
            session.Commit(dataVersion: 32);
        }

        using (var environment = BaseModelDatabase.CreateDatabase([], folder, overrideExisting: false, modelCollection: BaseModel()))
        using (var session = new DbSession(environment))
        {
            Assert.Equal(33, environment.DataVersion);
            var setting = session.GetObjFromGuid<Setting>(settingId)!.Value;
            Assert.Equal(("BaseModel::Pins.List", "[\"BaseModel::Name\"]"), (setting.Key, setting.JsonData));
            Assert.Equal("this[$(BaseModel::User)]", session.GetObjFromGuid<ObjectRule>(ruleId)!.Value.Predicate);
        }
    }

    [Fact]
    public async Task A_server_procedure_call_reaches_its_implementation_through_the_generated_proxy_and_dispatcher()
    {
        var toServer = Channel.CreateUnbounded<RpcFrame>();
        var toClient = Channel.CreateUnbounded<RpcFrame>();
        var implementation = new Server();
        var attachments = new Attachments();
        var server = new RpcEndpoint(new GeneratedServerProceduresDispatcher(implementation), attachments, 7);
        var client = new RpcEndpoint(NullRpcDispatcher.Instance, attachments, 7);
        _ = server.RunAsync(new RpcEndpointTests.MemoryTransport(toServer, toClient), CancellationToken.None);
        _ = client.RunAsync(new RpcEndpointTests.MemoryTransport(toClient, toServer), CancellationToken.None);

        var proxy = new GeneratedServerProcedures(client);
        Guid type = Guid.NewGuid();
        var result = await proxy.Query(new ObjectQuery { Sources = [new TypeSource { TypId = type }] }, 3, 10);
        Assert.Equal((3, 10, type), (result.Start, result.TotalCount, result.Ids[0]));
        Assert.Equal([1, 2, 3], attachments.Received);
    }

    /// The server: a query answers with what it was asked; nothing else is called.
    private sealed class Server : IServerProcedures
    {
        public Task<ObjectQueryResult> Query(ObjectQuery query, int start, int count) => Task.FromResult(new ObjectQueryResult
        {
            Start = start, TotalCount = count, Ids = [((TypeSource)query.Sources[0]).TypId], Groups = [],
        });

        public Task<OpenProjectResult> OpenProject(OpenRequest request) => throw new NotSupportedException();
        public Task<LiveQueryResult> Subscribe(LiveQuery query) => throw new NotSupportedException();
        public Task<EmptyResponse> Unsubscribe(Guid id) => throw new NotSupportedException();
        public Task<Core.SaveResult> Save(NetworkChangeSetContainer changeSet, Int32 modelVersion) => throw new NotSupportedException();
        public Task<ModelSaveResult> SaveModel(ModelEdit[] edits, Int32 baseModelVersion) => throw new NotSupportedException();
        public Task<ModelSaveResult> ApplyProjectPlugin(PluginFile[] files, ModelEdit[] edits, Int32 baseModelVersion) => throw new NotSupportedException();
        public Task<HistoryCommitSummary[]> GetCommits(CommitId before, int count) => throw new NotSupportedException();
        public Task<HistoryObjectChanges[]> GetCommitObjects(CommitId commitId, int start, int count) => throw new NotSupportedException();
        public Task<ObjectHistoryEntry[]> GetObjectHistory(Guid objId, CommitId before, int count) => throw new NotSupportedException();
        public Task<ModelExportResult> ExportModel(string modelKey) => throw new NotSupportedException();
        public Task<EmptyResponse> GetObjData(Guid[] objs) => throw new NotSupportedException();
        public Task<string[]> GetTestDataGenerators() => throw new NotSupportedException();
        public Task<Core.SaveResult> GenerateTestData(string generatorName) => throw new NotSupportedException();
        public Task<Guid[]> GetBreadcrumbsForObj(Guid startEntityId) => throw new NotSupportedException();
        public Task<BlobResponse> GetBlob(string bucket, String key) => throw new NotSupportedException();
        public Task<String[]> GetFileUrls(HeldBlob[] files) => throw new NotSupportedException();
        public Task<EmptyResponse> PutBlob(string bucket, String key, byte[] data, String contentType) => throw new NotSupportedException();
        public Task<BlobHandle> UploadFile(byte[] data, string fileName) => throw new NotSupportedException();
        public Task<byte[]> DownloadBackup() => throw new NotSupportedException();
        public Task<MembershipResult> AddMember(String email) => throw new NotSupportedException();
        public Task<MembershipResult> RemoveMember(Guid accountId) => throw new NotSupportedException();
        public Task<CommandRunResult> RunCommand(string key, Guid objId, NetworkChangeSetContainer input, Int32 modelVersion) => throw new NotSupportedException();
        public Task<CommandOnObj[]> CommandAvailability(Guid[] objIds) => throw new NotSupportedException();
    }

    /// The server's reads travel in the response's attachment.
    private sealed class Attachments : IRpcPipeline
    {
        public byte[] Received { get; private set; } = [];
        public void BeforeRequest() { }
        public byte[] AfterRequest() => [1, 2, 3];
        public void OnResponse(byte[] attachment) => Received = attachment;
    }
}
