using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Querying;
using static Torridor.Tests.TestModel;

namespace Torridor.Tests;

/// <summary>The database layer over the tests' own model: objects, queries and a client's replica.</summary>
public sealed class DataTests
{
    /// <summary>Objects, their fields and references survive a commit and the database's reopening.</summary>
    [Fact]
    public void ObjectsFieldsAndReferencesSurviveACommitAndAReopen()
    {
        string folder = Folder();
        Guid project, task;
        using (var environment = Open(folder))
        using (var session = new DbSession(environment))
        {
            project = session.CreateObj(ProjectType);
            task = session.CreateObj(TaskType);
            session.SetFldValue(task, Title, Text("Write tests"));
            session.LinkAso(project, Tasks, task, TaskProject);
            session.Commit();
        }

        using (var environment = Open(folder, fresh: false))
        using (var session = new DbSession(environment))
        {
            Assert.Equal(TaskType, session.GetTypId(task));
            Assert.Equal("Write tests", Text(session.GetFldValue(task, Title)));
            Assert.Equal([task], session.GetAsoValues(project, Tasks).ToArray());
            Assert.Equal(project, session.GetSingleAsoValue(task, TaskProject));
            Assert.Equal(ServiceUser, environment.ServiceUserId);
        }
    }

    /// <summary>A query filters and sorts committed and uncommitted objects alike.</summary>
    [Fact]
    public void AQueryFiltersAndSortsCommittedAndUncommittedObjects()
    {
        using var environment = DbEnvironment.CreateDatabase(Setup(), "", inMemory: true, modelCollection: Collection());
        using var session = new DbSession(environment);
        Guid Add(string title)
        {
            Guid id = session.CreateObj(TaskType);
            session.SetFldValue(id, Title, Text(title));
            return id;
        }

        Guid b = Add("beta task"), a = Add("alpha task");
        Add("gamma");
        session.Commit();
        Guid c = Add("charlie task");

        var query = Query.OfType(TaskType)
            .Where(Criterion.Field(Title, new StringSearchFilter { Type = StringMatchType.Contains, Value = "task" }))
            .OrderBy(Title, descending: true);
        Assert.Equal([c, b, a], session.Find(query).ToArray());
        // The index holds only committed rows: a search sees them through the merged view.
        Assert.Equal(3, Searcher.Search(session, TaskType).Length);
    }

    /// <summary>A client's replica applies a change set the server sends, a deletion included.</summary>
    [Fact]
    public void AClientReplicaAppliesAReceivedChangeSet()
    {
        using var server = DbEnvironment.CreateDatabase(Setup(), "", inMemory: true, modelCollection: Collection());
        using var serverSession = new DbSession(server);
        Guid task = serverSession.CreateObj(TaskType);
        serverSession.SetFldValue(task, Title, Text("shared"));
        var sent = NetworkChangeSetContainer.FromChangeSet(serverSession.Store.ChangeSet!);

        using var client = DbEnvironment.CreateEmptyClientDb(Setup(), Collection());
        using var replica = new DbSession(client, onClient: true);
        Assert.Equal(0, replica.ApplyChangeSet(sent));
        replica.Commit();
        Assert.Equal("shared", Text(replica.GetFldValue(task, Title)));

        // Deleting the object on the server reaches the replica, which then reports it missing.
        serverSession.Commit();
        serverSession.DeleteObj(task);
        replica.ApplyChangeSet(NetworkChangeSetContainer.FromChangeSet(serverSession.Store.ChangeSet!));
        Assert.Equal(ObjPresence.NotFound, replica.LookupObj<TaskObject>(task).Presence);
    }

    /// <summary>Discarded changes are gone; on a replica, an object the server withholds reads as unreadable and an
    /// unknown one is fetched.</summary>
    [Fact]
    public void DiscardedChangesAreGoneAndUnreadableObjectsReadAsSuch()
    {
        using var environment = DbEnvironment.CreateDatabase(Setup(), "", inMemory: true, modelCollection: Collection());
        using var session = new DbSession(environment);
        Guid task = session.CreateObj(TaskType);
        session.SetFldValue(task, Title, Text("draft"));
        session.DiscardChanges();
        Assert.Equal(Guid.Empty, session.GetTypId(task));
        Assert.False(session.HasChanges());

        // A replica holds no rows for what it may not read: the server's report decides.
        using var client = DbEnvironment.CreateEmptyClientDb(Setup(), Collection());
        using var replica = new DbSession(client, onClient: true);
        var fetcher = new Fetcher();
        client.Fetcher = fetcher;
        Guid hidden = Guid.NewGuid(), unknown = Guid.NewGuid();
        client.MarkAccess(hidden, AccessLevel.None);
        Assert.Equal(ObjPresence.NoAccess, replica.LookupObj<TaskObject>(hidden).Presence);
        Assert.Equal(ObjPresence.Loading, replica.LookupObj<TaskObject>(unknown).Presence);
        Assert.Equal([unknown], fetcher.Requested);
    }

    /// <summary>A session sees what another committed once it updates from the base.</summary>
    [Fact]
    public void ASessionSeesWhatAnotherCommittedOnceItUpdatesFromTheBase()
    {
        using var environment = DbEnvironment.CreateDatabase(Setup(), "", inMemory: true, modelCollection: Collection());
        using var reader = new DbSession(environment);
        Guid project = reader.CreateObj(ProjectType);
        reader.Commit();
        Assert.Equal(0, reader.GetAsoCount(project, Tasks));

        using (var writer = new DbSession(environment))
        {
            Guid task = writer.CreateObj(TaskType);
            writer.LinkAso(project, Tasks, task, TaskProject);
            writer.Commit();
        }

        reader.UpdateFromBase();
        // The session's own cursor reads through the renewed transaction.
        Assert.Equal(1, reader.GetAsoCount(project, Tasks));
    }

    private sealed class Fetcher : IObjectFetcher
    {
        public List<Guid> Requested { get; } = [];
        public void Request(Guid objId) => Requested.Add(objId);
    }

    private struct TaskObject : ITransactionObject
    {
        public static Guid TypId => TaskType;
        public DbSession DbSession { get; set; }
        public Guid ObjId { get; set; }
        public readonly string DisplayName => "";
    }
}
