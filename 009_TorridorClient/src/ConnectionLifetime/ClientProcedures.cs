using System.Collections.Generic;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Client.ProjectLifetime;

using Torridor.Core;
using Torridor.Data.Serialization;

namespace Torridor.Client.ConnectionLifetime;

/// <summary>
/// <para>The procedures the server runs on this client. Change sets that arrive before the
/// open procedure has gone through are queued, and applied afterwards unless the opened
/// position already holds them.</para>
/// </summary>
class ClientProcedures(ProjectSync sync) : IClientProcedures
{
    /// <summary>
    /// <para>The changes that arrived before the open procedure, in order, with the queries
    /// and commit of each. <see langword="null"/> once the open has gone through.</para>
    /// </summary>
    private List<(NetworkChangeSetContainer, NetworkObjContainer, LiveQueryResult[], CommitId)>? _waiting = [];

    /// <summary>
    /// Until Opened runs, changes are only queued, in arrival order, because the opened state isn't
    /// there yet to apply them on.
    /// </summary>
    public void SendChangeSet(
        NetworkChangeSetContainer changeSet, NetworkObjContainer objs,
        LiveQueryResult[] queries, CommitId commitId)
    {
        if (_waiting is { } waiting)
            waiting.Add((changeSet, objs, queries, commitId));
        else
            Apply(changeSet, objs, queries, commitId);
    }

    public void Opened(CommitId position)
    {
        // A second Opened call finds null and applies nothing.
        var waiting = _waiting ?? [];
        // Cleared before applying, so any change set that arrives after this goes straight to
        // Apply.
        _waiting = null;
        foreach (var (changeSet, objs, queries, commitId) in waiting)
            if (commitId > position)
                Apply(changeSet, objs, queries, commitId);
    }

    private void Apply(
        NetworkChangeSetContainer changeSet, NetworkObjContainer objs,
        LiveQueryResult[] queries, CommitId commitId)
    {
        // The session commits before the live queries and position are updated, so those never run
        // ahead of the data.
        using (var session = new DbSession(sync.Environment))
        {
            session.ApplyChangeSet(changeSet);
            NetworkObjContainer.ApplyTo(objs, session);
            session.Commit();
        }

        foreach (var result in queries)
            sync.LiveQueries.Apply(result);

        // The server's commit this change set brings us up to.
        sync.Position = commitId;

        // The change may touch objects people have open.
        sync.RefreshEditSessions();

        // Bumped last, so anything watching the version sees everything else in place.
        sync.ChangeSetVersion++;
    }

    public void SendBuild(string modelId, byte[] model,
        string pluginsId, byte[] plugins)
        => sync.ReceiveBuild(modelId, model, pluginsId, plugins);
}
