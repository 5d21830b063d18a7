// A stand-in for the directory and project server, written from the client's calls: pages of the
// project's history, read from the tables the database's commits write (DatabaseLayer/History.cs).
using LightningDB;
using MessagePack;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Serialization;

namespace TorridorServer;

internal static class HistoryReads
{
    /// <summary>
    /// Up to <paramref name="count"/> commits before <paramref name="before"/>, newest first, each
    /// counting the objects <see cref="CommitObjects"/> lists to the reader (the stored count holds
    /// every object the commit wrote, those whose events the reader may not see too).
    /// </summary>
    public static HistoryCommitSummary[] Commits(DbSession session, IAccess reader, CommitId before, int count)
    {
        Span<byte> key = stackalloc byte[CommitId.KeySize];
        before.WriteKey(key);
        var commits = Backwards<HistoryCommitSummary>(session.DbEnvironment, session.DbEnvironment.CommitsDb, key, [], count);
        foreach (var commit in commits)
            commit.ObjectCount = CommitObjects(session, reader, commit.CommitId, 0, int.MaxValue).Length;
        return commits;
    }

    /// <summary>The objects a commit changed, each with the events the reader may see.</summary>
    public static HistoryObjectChanges[] CommitObjects(DbSession session, IAccess reader, CommitId commitId, int start, int count)
    {
        byte[] prefix = new byte[CommitId.KeySize];
        commitId.WriteKey(prefix);
        var found = new List<HistoryObjectChanges>();
        using var transaction = session.DbEnvironment.LightningEnvironment.BeginTransaction(TransactionBeginFlags.ReadOnly);
        using var cursor = transaction.CreateCursor(session.DbEnvironment.CommitObjectsDb);
        var (result, key, value) = cursor.SetRange(prefix) == MDBResultCode.Success ? cursor.GetCurrent() : default;
        for (int skipped = 0; result == MDBResultCode.Success && key.AsSpan().StartsWith(prefix) && found.Count < count; (result, key, value) = cursor.Next())
        {
            var objId = new Guid(key.AsSpan()[CommitId.KeySize..]);
            // An object the reader can't see leaves no trace; a deleted one shows what it may.
            if (session.GetTypId(objId) != Guid.Empty && !reader.ShowsHistory(objId)) continue;
            var events = reader.Visible(session.ModelCollection, objId, Read<HistoryEvent[]>(value));
            if (events.Length > 0 && skipped++ >= start)
                found.Add(new HistoryObjectChanges { ObjId = objId, Events = events });
        }
        return found.ToArray();
    }

    /// <summary>Up to <paramref name="count"/> of an object's history entries before <paramref name="before"/>, newest first.</summary>
    public static ObjectHistoryEntry[] ObjectHistory(DbSession session, IAccess reader, Guid objId, CommitId before, int count)
    {
        if (session.GetTypId(objId) != Guid.Empty && !reader.ShowsHistory(objId)) return [];
        Span<byte> key = stackalloc byte[16 + CommitId.KeySize];
        objId.TryWriteBytes(key);
        before.WriteKey(key[16..]);
        return Backwards<ObjectHistoryEntry>(session.DbEnvironment, session.DbEnvironment.ObjectHistoryDb, key, key[..16].ToArray(), count)
            .Select(x => new ObjectHistoryEntry { CommitId = x.CommitId, TimestampUtc = x.TimestampUtc, UserId = x.UserId,
                Events = reader.Visible(session.ModelCollection, objId, x.Events) })
            .ToArray();
    }

    /// <summary>The entries under <paramref name="prefix"/> that sort before <paramref name="before"/>, last first.</summary>
    private static T[] Backwards<T>(DbEnvironment environment, LightningDatabase database, ReadOnlySpan<byte> before, byte[] prefix, int count)
    {
        var found = new List<T>();
        using var transaction = environment.LightningEnvironment.BeginTransaction(TransactionBeginFlags.ReadOnly);
        using var cursor = transaction.CreateCursor(database);
        var (result, key, value) = cursor.SetRange(before) == MDBResultCode.Success ? cursor.Previous() : cursor.Last();
        for (; result == MDBResultCode.Success && key.AsSpan().StartsWith(prefix) && found.Count < count; (result, key, value) = cursor.Previous())
            found.Add(Read<T>(value));
        return found.ToArray();
    }

    private static T Read<T>(MDBValue value) => MessagePackSerializer.Deserialize<T>(value.AsSpan().ToArray(), TorridorSerializer.Options);
}
