/*
 * Declares the RPC contracts between a project's client and the server. IServerProcedures lists
 * the calls a client makes against an open project. IClientProcedures lists the server's pushes
 * back to the client, which return void and so get no reply. IDirectoryProcedures covers projects
 * and accounts outside any open project. Saves carry the client's model version, and their results
 * answer a rejection with a newer version and a Stale flag.
 */
using System;
using System.Threading.Tasks;
using MessagePack;

using Torridor.BaseModel.Values;
using Torridor.Data;
using HCS = Torridor.Data.DatabaseLayer.HistoryCommitSummary;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Data.Model;
using Torridor.Rpc;

namespace Torridor.Core;

internal interface IServerProcedures {
    /// <summary>
    /// The request carries the client's live queries, held objects, commit position, and the model
    /// and plugin ids it already holds. The result returns current ids, model and plugin bytes, and
    /// first query results.
    /// </summary>
    [ReadAttribute] Task<OpenProjectResult> OpenProject(OpenRequest request);
    [ReadAttribute] Task<ObjectQueryResult> Query(ObjectQuery query, Int32 start, Int32 count);
    /// <summary>
    /// The Guid set in the LiveQuery is the one Unsubscribe later takes to end it.
    /// </summary>
    [ReadAttribute] Task<LiveQueryResult> Subscribe(LiveQuery query);
    [ReadAttribute] Task<EmptyResponse> Unsubscribe(Guid id);
    Task<SaveResult> Save(NetworkChangeSetContainer changeSet, Int32 modelVersion);
    Task<ModelSaveResult> SaveModel(ModelEdit[] edits, Int32 baseModelVersion);
    Task<ModelSaveResult> ApplyProjectPlugin(PluginFile[] files, ModelEdit[] edits, Int32 baseModelVersion);
    /// <summary>
    /// Pages history by count, starting before the given CommitId.
    /// </summary>
    [ReadAttribute] Task<HCS[]> GetCommits(CommitId before, int count);
    [ReadAttribute] Task<HistoryObjectChanges[]> GetCommitObjects(CommitId commitId, int start, int count);
    [ReadAttribute] Task<ObjectHistoryEntry[]> GetObjectHistory(Guid objId, CommitId before, int count);
    Task<ModelExportResult> ExportModel(string modelKey);

    [ReadAttribute] Task<EmptyResponse> GetObjData(Guid[] objs);

    [ReadAttribute] Task<string[]> GetTestDataGenerators();
    Task<SaveResult> GenerateTestData(string generatorName);
    // walk a start object's $Breadcrumbable relationship towards a root container and answer the chain root-first
    [ReadAttribute] Task<Guid[]> GetBreadcrumbsForObj(Guid startEntityId);

    [ReadAttribute] Task<BlobResponse> GetBlob(string bucket, String key);
    [ReadAttribute] Task<String[]> GetFileUrls(HeldBlob[] files);
    Task<EmptyResponse> PutBlob(string bucket, String key, byte[] data, String contentType);
    Task<BlobHandle> UploadFile(byte[] data, string fileName);
    [ReadAttribute] Task<byte[]> DownloadBackup();
    Task<MembershipResult> AddMember(String email);
    Task<MembershipResult> RemoveMember(Guid accountId);
    Task<CommandRunResult> RunCommand(string key, Guid objId, NetworkChangeSetContainer input, Int32 modelVersion);
    /// <summary>
    /// Each CommandOnObj pairs a command key and an object id with that command's Availability.
    /// </summary>
    [ReadAttribute] Task<CommandOnObj[]> CommandAvailability(Guid[] objIds);
}

internal interface IClientProcedures {
    /// <summary>
    /// Pushes a change set together with object data, refreshed live query results and the commit
    /// it reaches.
    /// </summary>
    void SendChangeSet(NetworkChangeSetContainer changeSet, NetworkObjContainer objs, LiveQueryResult[] queries, CommitId commitId);
    /// <summary>
    /// Pushes model and plugin bytes, each with the id that OpenRequest sends back as ModelId or
    /// PluginsId.
    /// </summary>
    void SendBuild(string modelId, byte[] model, string pluginsId, byte[] plugins);
}

internal interface IDirectoryProcedures {
    [ReadAttribute] Task<string> GetTicket();

    [ReadAttribute] Task<PersonResult> FindPerson(string email);

    Task<CreateProjectResult> CreateProject(String name, String shorthand, UInt32 color, String[] plugins, String[] memberEmails);
    Task<CreateProjectResult> UploadProject(byte[] backup, String fileName);
    // make an account and send its confirmation code
    Task<CreateUserResult> CreateUser(string email, string displayName);
    // rename a user — null after a save
    Task<Text?> RenameUser(Guid userId, string name);
    // the account's own confirmation address
    Task<Text?> ChangeEmail(Guid userId, String email);
    // the account's own password
    Task<Text?> ChangePassword(String currentPassword, String newPassword);
    // resend the account's confirmation
    Task<Text?> SendCode(Guid userId);
    [ReadAttribute] Task<string> GetOpenError(Guid projectId);

    Task<string> UpdatePlugins(Guid projectId);
    Task<string> InstallPlugins(Guid projectId, String[] keys);
}
