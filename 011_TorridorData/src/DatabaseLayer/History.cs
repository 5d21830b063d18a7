/*
 * Records a commit's history inside the commit's own write transaction. WriteCommit walks the
 * change set once and turns each entry into a history event through EventOf, grouping the events
 * by object. It then stores one commit summary and, for each object, the same events twice: keyed
 * by commit then object, and keyed by object then commit. EventOf reads prior rows from the object
 * database in the same transaction, so old values are only correct while those rows are still
 * unchanged.
 */
using LightningDB;
using MessagePack;
using Torridor.Data.Model;
using Torridor.Data.Serialization;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// The project's history: each commit's summary, and the events of each object it changed, kept
/// both by commit and by object. Written in the commit's own write transaction.
/// </summary>
internal static class History
{
    public static void WriteCommit(Arena arena, DbEnvironment environment, LightningTransaction transaction,
        BPlusTree changeSet, DateTime timestamp, Guid userId, ModelCollection model, CommitId commitId)
    {
        // Holds a commit key followed by a 16-byte object id; the same buffer is later refilled in
        // the opposite order.
        Span<byte> key = stackalloc byte[CommitId.KeySize + 16];
        List<(Guid ObjId, List<HistoryEvent> Events)> objects = [];
        foreach (ChangeEntry entry in new ChangeSetEntries(changeSet))
        {
            // A change set is ordered by key, so the entries of one object come together.
            if (objects.Count == 0 || objects[^1].ObjId != entry.ObjId)
                objects.Add((entry.ObjId, []));
            // An object is listed even when none of its entries yields an event, so it counts
            // toward ObjectCount and gets an empty event array.
            if (EventOf(environment, transaction, model, entry) is { } historyEvent)
                objects[^1].Events.Add(historyEvent);
        }

        commitId.WriteKey(key);
        // The summary is keyed by the commit key alone, the first CommitId.KeySize bytes of the
        // buffer.
        Put(transaction, environment.CommitsDb, key[..CommitId.KeySize], new HistoryCommitSummary
        {
            CommitId = commitId, TimestampUtc = timestamp, UserId = userId, ObjectCount = objects.Count,
        });
        foreach (var (objId, events) in objects)
        {
            // One array is shared by both of the object's rows.
            HistoryEvent[] array = events.ToArray();
            commitId.WriteKey(key);
            objId.TryWriteBytes(key[CommitId.KeySize..]);
            Put(transaction, environment.CommitObjectsDb, key, array);
            // Object id first, so one object's history rows sort together, ordered by commit key.
            objId.TryWriteBytes(key);
            commitId.WriteKey(key[16..]);
            Put(transaction, environment.ObjectHistoryDb, key, new ObjectHistoryEntry
            {
                CommitId = commitId, TimestampUtc = timestamp, UserId = userId, Events = array,
            });
        }
    }

    private static HistoryEvent? EventOf(DbEnvironment environment, LightningTransaction transaction,
        ModelCollection model, ChangeEntry entry)
    {
        switch (entry.Kind)
        {
            // The object row is looked up in the object database; it is only a creation when no
            // row exists there yet.
            case ChangeKind.ObjCreated:
                // A row written over an existing object changes its type, not its existence.
                return transaction.ContainsKey(environment.ObjectDb, entry.Key) ? null : HistoryEvent.ObjCreated(entry.ObjTypId);
            case ChangeKind.ObjDeleted:
                return HistoryEvent.ObjDeleted();
            case ChangeKind.AsoAdded:
                return HistoryEvent.AsoAdded(entry.FldId, entry.OtherObjId, entry.OtherFldId);
            case ChangeKind.AsoRemoved:
                return HistoryEvent.AsoRemoved(entry.FldId, entry.OtherObjId, entry.OtherFldId);
            default:
                // Field changes reach this branch; a missing old row or a delete gives an empty
                // string on that side.
                var (result, _, old) = transaction.Get(environment.ObjectDb, entry.Key);
                return HistoryEvent.FldChanged(entry.FldId,
                    result == MDBResultCode.Success ? Text(model, entry.FldId, old.AsSpan()) : "",
                    entry.IsDelete ? "" : Text(model, entry.FldId, entry.Value));
        }
    }

    // A stored field value starts with its value type byte.
    private static string Text(ModelCollection model, Guid fldId, ReadOnlySpan<byte> stored) =>
        stored.Length > 1 && model.TryGetById(fldId, out FieldDefinition field)
            ? field.FieldTypeInstance.ConvertToString(stored[1..])
            : "";

    /// <summary>
    /// Serializes with MessagePack using the project's options and throws when LMDB rejects the
    /// put.
    /// </summary>
    private static void Put<T>(LightningTransaction transaction, LightningDatabase database, ReadOnlySpan<byte> key, T value) =>
        transaction.Put(database, key, MessagePackSerializer.Serialize(value, TorridorSerializer.Options)).ThrowOnError();
}
