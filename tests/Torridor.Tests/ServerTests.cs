using System.Net;
using Microsoft.AspNetCore.Builder;
using System.Net.Http.Json;
using System.Net.WebSockets;
using MessagePack;
using Torridor.BaseModel.Entities;
using Torridor.Core;
using Torridor.Core.Generated;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Data.Serialization;
using Torridor.Rpc;
using Project = Torridor.DirectoryModel.Entities.Project;

namespace Torridor.Tests;

/// The server stand-in on a loopback port, reached through the client's own proxies and transport.
public sealed class ServerTests : IAsyncLifetime
{
    private WebApplication _server = null!;
    private Uri _address = null!;

    public async Task InitializeAsync()
    {
        string folder = TestModel.Folder();
        Directory.CreateDirectory(folder);
        string settings = Path.Combine(folder, "settings.json");
        await System.IO.File.WriteAllTextAsync(settings, """
            { "DataFolder": "data", "Accounts": [
              { "Email": "ada@example.com", "Password": "lovelace-1843", "Name": "Ada" },
              { "Email": "bob@example.com", "Password": "bobbobbob", "Name": "Bob" } ] }
            """);
        _server = TorridorServer.ServerApp.Build([settings, "--urls", "http://127.0.0.1:0"]);
        await _server.StartAsync();
        _address = new Uri(_server.Urls.First() + "/");
    }

    public async Task DisposeAsync()
    {
        // Stopping closes the server's databases; disposing alone leaves them to the finalizer.
        await _server.StopAsync();
        await _server.DisposeAsync();
    }

    [Fact]
    public async Task A_signed_in_user_creates_a_project_saves_an_object_reads_it_back_and_another_connection_hears_of_it()
    {
        using var http = new HttpClient { BaseAddress = _address };
        using (var wrong = await http.PostAsJsonAsync(DirectoryPaths.Login, new LoginRequest("ada@example.com", "babbage"), DirectoryJsonContext.Default.LoginRequest))
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        var login = (await (await http.PostAsJsonAsync(DirectoryPaths.Login, new LoginRequest("ada@example.com", "lovelace-1843"), DirectoryJsonContext.Default.LoginRequest))
            .Content.ReadFromJsonAsync(DirectoryJsonContext.Default.LoginResponse))!;

        var (meta, _) = await Connect(ProjectIds.Meta, login.Token);
        var directory = new GeneratedDirectoryProcedures(meta);
        var created = await directory.CreateProject("Garden shed", "", 0, [], ["bob@example.com"]);
        Assert.Null(created.Error);
        string ticket = await directory.GetTicket();

        var (first, _) = await Connect(created.ProjectId, ticket);
        var (second, heard) = await Connect(created.ProjectId, ticket);
        var server = new GeneratedServerProcedures(first);
        var opened = await server.OpenProject(new OpenRequest());
        await new GeneratedServerProcedures(second).OpenProject(new OpenRequest());
        Assert.Equal(login.AccountId, opened.UserId);
        var model = MessagePackSerializer.Deserialize<ModelDocuments>(opened.Model, TorridorSerializer.Options);

        using var replica = BaseModelDatabase.CreateEmptyClientDb(CoreTests.BaseModel());
        Guid tag;
        using (var edit = new DbSession(replica, opened.UserId, false, true))
        {
            tag = new Tag(edit) { Name = "Tools" }.ObjId;
            var saved = await server.Save(NetworkChangeSetContainer.FromChangeSet(edit.Store.ChangeSet!), model.ModelVersion);
            Assert.True(saved.Success, string.Join("; ", saved.Errors ?? []));
        }

        var found = await server.Query(Query.OfType(Tag.TypId).Value, 0, 10);
        Assert.Equal([tag], found.Ids);
        var objs = ((Attachments)first.Pipeline).Last!.Value;
        NetworkObjContainer.Apply(objs, replica);
        using (var read = new DbSession(replica, readOnly: true))
            Assert.Equal("Tools", read.GetObjFromGuid<Tag>(tag)!.Value.Name);

        var pushed = await heard.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Contains(tag, ChangeSetByObject.Parse(pushed.ChangeSet).Select(x => x.objId));
        Assert.Contains(tag, pushed.Objs.AccessIds);
    }

    [Fact]
    public async Task The_server_holds_to_the_rules_a_change_to_a_read_only_object_is_refused_and_a_stranger_opens_no_project()
    {
        using var http = new HttpClient { BaseAddress = _address };
        async Task<LoginResponse> SignIn(string email, string password) =>
            (await (await http.PostAsJsonAsync(DirectoryPaths.Login, new LoginRequest(email, password), DirectoryJsonContext.Default.LoginRequest))
                .Content.ReadFromJsonAsync(DirectoryJsonContext.Default.LoginResponse))!;
        var ada = await SignIn("ada@example.com", "lovelace-1843");
        var (meta, _) = await Connect(ProjectIds.Meta, ada.Token);
        var created = await new GeneratedDirectoryProcedures(meta).CreateProject("Garden shed", "", 0, [], []);
        var opened = await new GeneratedServerProcedures(meta).OpenProject(new OpenRequest
            { Queries = [new LiveQuery { Id = Guid.NewGuid(), Query = Query.OfType(Project.TypId).Value }] });
        Assert.Equal([created.ProjectId], opened.Queries[0].Result.Ids);

        // Everyone reads the projects they belong to, and no more.
        var model = MessagePackSerializer.Deserialize<ModelDocuments>(opened.Model, TorridorSerializer.Options);
        using var replica = BaseModelDatabase.CreateEmptyClientDb(ModelJson.DeserializeCollection(model.Documents,
            new AssemblyModelCodeResolver([Torridor.BaseModel.BaseModelPlugin.ModelAssembly, Torridor.DirectoryModel.DirectoryModelPlugin.ModelAssembly])));
        NetworkObjContainer.Apply(((Attachments)meta.Pipeline).Last!.Value, replica);
        using var edit = new DbSession(replica, opened.UserId, false, true);
        var project = edit.GetObjFromGuid<Project>(created.ProjectId)!.Value;
        project.Name = "Tool shed";
        var saved = await new GeneratedServerProcedures(meta).Save(NetworkChangeSetContainer.FromChangeSet(edit.Store.ChangeSet!), model.ModelVersion);
        Assert.False(saved.Success);
        Assert.Contains(saved.Errors, x => x.ObjId == created.ProjectId);
        // Their own settings they may keep, through the field rule on their own account.
        edit.DiscardChanges();
        _ = new Setting(edit) { Key = "BaseModel::NewTabUri", JsonData = "\"search\"", User = edit.GetObjFromGuid<User>(opened.UserId) };
        saved = await new GeneratedServerProcedures(meta).Save(NetworkChangeSetContainer.FromChangeSet(edit.Store.ChangeSet!), model.ModelVersion);
        Assert.True(saved.Success, string.Join("; ", saved.Errors));

        var bob = await SignIn("bob@example.com", "bobbobbob");
        var (bobsMeta, _) = await Connect(ProjectIds.Meta, bob.Token);
        string ticket = await new GeneratedDirectoryProcedures(bobsMeta).GetTicket();
        await Assert.ThrowsAsync<WebSocketException>(() => Connect(created.ProjectId, ticket));
        await Assert.ThrowsAsync<WebSocketException>(() => Connect(ProjectIds.Meta, "not-a-token"));
    }

    private async Task<(Endpoint, TaskCompletionSource<(NetworkChangeSetContainer ChangeSet, NetworkObjContainer Objs)>)> Connect(Guid projectId, string token)
    {
        var socket = new ClientWebSocket();
        var url = new UriBuilder(new Uri(_address, DirectoryPaths.Connect(projectId))) { Scheme = "ws", Query = "token=" + Uri.EscapeDataString(token) };
        await socket.ConnectAsync(url.Uri, CancellationToken.None);
        var client = new Client();
        var attachments = new Attachments();
        var endpoint = new Endpoint(new RpcEndpoint(new GeneratedClientProceduresDispatcher(client), attachments, 7), attachments);
        _ = endpoint.Rpc.RunAsync(new WebSocketFrameTransport(socket), CancellationToken.None);
        return (endpoint, client.Heard);
    }

    /// A client endpoint and what its responses carried.
    private sealed class Endpoint(RpcEndpoint rpc, IRpcPipeline pipeline) : IRpcSender
    {
        public readonly RpcEndpoint Rpc = rpc;
        public readonly IRpcPipeline Pipeline = pipeline;
        public Task<T> SendRequest<T>(string methodName, RpcFrame frame, IRpcResultReader<T> reader) => Rpc.SendRequest(methodName, frame, reader);
        public void SendNotification(string methodName, RpcFrame frame) => Rpc.SendNotification(methodName, frame);
    }

    private sealed class Attachments : IRpcPipeline
    {
        public NetworkObjContainer? Last;
        public void BeforeRequest() { }
        public byte[] AfterRequest() => null!;
        public void OnResponse(byte[] attachment) => Last = MessagePackSerializer.Deserialize<NetworkObjContainer>(attachment, TorridorSerializer.Options);
    }

    private sealed class Client : IClientProcedures
    {
        public readonly TaskCompletionSource<(NetworkChangeSetContainer, NetworkObjContainer)> Heard = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public void SendChangeSet(NetworkChangeSetContainer changeSet, NetworkObjContainer objs, LiveQueryResult[] queries, CommitId commitId) =>
            Heard.TrySetResult((changeSet, objs));
        public void SendBuild(string modelId, byte[] model, string pluginsId, byte[] plugins) { }
    }
}
