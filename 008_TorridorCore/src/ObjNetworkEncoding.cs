using System.Buffers.Binary;
using System.Collections.Frozen;
using System.Runtime.InteropServices;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Diagnostics;
using DatabaseLayer = Torridor.Data.DatabaseLayer;

namespace Torridor.Core;

/// <summary>
/// A command's changes, shipped wholesale: the obj, its fields and the container index, plus the facts the
/// session recorded along the way and whatever the run never found.
/// </summary>
[MessagePack.MessagePackObject]
internal struct NetworkObjContainer {
  /// <summary>
  /// The encoded obj rows as written by EncodeObjRows: length-prefixed key/value pairs ended by -1.
  /// </summary>
  [MessagePack.Key(0)] public required byte[] Data;
  [MessagePack.Key(1)] public required Guid[] AccessIds;
  /// <summary>
  /// Parallel to AccessIds: entry i is the level for AccessIds[i].
  /// </summary>
  [MessagePack.Key(2)] public required DatabaseLayer.AccessLevel[] AccessLevels;
  [MessagePack.Key(3)] public required Guid[] NotFound;
  [MessagePack.Key(4)] public Guid[]? CreateTargets;
  [MessagePack.Key(5)] public Dictionary<Guid, DatabaseLayer.FieldLevel[]>? FieldLevels;
  [MessagePack.Key(6)] public string[]? RunnableCommands;

  /// <summary>Applies a network payload to a destination.</summary>
  public static void Apply(NetworkObjContainer container, DbEnvironment environment) {
    using DatabaseLayer.DbSession session = new(environment, Guid.Empty);
    ApplyTo(container, session);
    session.Commit();
  }

  /// <summary>Applies a network payload to a session the caller commits.</summary>
  public static void ApplyTo(NetworkObjContainer container, DatabaseLayer.DbSession session) {
    // Rows are replaced before the access and field reports, so those reports apply to the obj as
    // shipped.
    using (MemoryStream stream = new(container.Data)) session.ReplaceObjRows(stream);
    session.ApplyAccessReports(container.AccessIds, container.AccessLevels);
    if (container.FieldLevels is { } fieldLevels) session.ApplyFieldReports(fieldLevels);
    foreach (Guid missing in container.NotFound) {
      // Only deleted when something of it is stored locally, and marked not found either way.
      if (session.GetTypId(missing) != Guid.Empty) session.DeleteObj(missing);
      session.DbEnvironment.MarkNotFound(missing);
    }
    // optional, so an older side that doesn't send it leaves the creatable types to be learned locally
    if (container.CreateTargets is { } creatables) session.DbEnvironment.ReportCreateTargets(creatables);
    if (container.RunnableCommands is { } commands) session.DbEnvironment.ReportCommands(commands);
  }
}

public static class ObjNetworkEncoding {
  /// <summary>
  /// Writes an obj and its fields into <paramref name="stream"/>, filtering by access.
  /// </summary>
  internal static bool EncodeObjRows(
    this DatabaseLayer.DbSession session, Guid objId, MemoryStream stream,
    DatabaseLayer.IAccess reader) {
    using BinaryWriter writer = new(stream, System.Text.Encoding.Unicode, leaveOpen: true);
    void AddKv(ReadOnlySpan<byte> key, ReadOnlySpan<byte> value) {
      writer.Write7BitEncodedInt(key.Length);
      writer.Write(key);
      writer.Write7BitEncodedInt(value.Length);
      writer.Write(value);
    }

    // The obj id's raw 16 bytes are the key prefix shared by all of the obj's rows.
    ReadOnlySpan<byte> objKeyBytes = MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref objId, 1));
    // A false result means the cursor reached no key at or after the obj's prefix; nothing is
    // written, not even the -1 terminator.
    if (session.Cursor.SetRange(objKeyBytes) != ResultCode.Success) return false;
    FrozenSet<Guid> lazyFields = session.ModelCollection.LazyFieldIds;

    // room to move the cursor past the current field's keys when a lazy field is encountered
    Span<byte> nextFieldKeyBuf = stackalloc byte[64];

    while (true) {
      TransactionalKvStore.Cursor.CursorResult current = session.Cursor.GetCurrent();
      if (current.ResultCode != ResultCode.Success) break;

      ReadOnlySpan<byte> key = current.Key, value = current.Value;
      // Keys shorter than 16 bytes are not expected under an obj; the slice that follows would
      // throw on them.
      if (key.Length < 16) Logging.WaitForDebugger();
      // Sorted keys: the first key without this obj's prefix ends the obj.
      if (!key[..16].SequenceEqual(objKeyBytes)) break;

      // Only 64-byte keys carry a field id, in bytes 16 to 32, that is checked against the lazy
      // fields.
      if (key.Length == 64 && lazyFields.Contains(MemoryMarshal.Read<Guid>(key[16..32]))) {
        // lazy fields are not shipped: skip all of this field's keys
        key[..32].CopyTo(nextFieldKeyBuf);
        // Obj id and field id followed by 32 bytes of 0xFF sorts after every 64-byte key of that
        // field, so SetRange lands on the next field.
        nextFieldKeyBuf[32..].Fill(0xFF);
        if (session.Cursor.SetRange(nextFieldKeyBuf) != ResultCode.Success) break;
        continue;
      }

      // Hidden rows are skipped without ending the scan; later rows may still be visible.
      if (!HiddenReferences.Hides(reader, session.ModelCollection, key)) AddKv(key, value);
      if (session.Cursor.Next().ResultCode != ResultCode.Success) break;
    }

    // -1 cannot be a key length, so it marks the end of the rows.
    writer.Write7BitEncodedInt(-1);
    return true;
  }
}
