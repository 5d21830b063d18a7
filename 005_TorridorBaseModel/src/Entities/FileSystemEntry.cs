/*
 * Represents a virtual filesystem entry as a handle made of a session and an object id, with every
 * data property going through DbSession calls keyed by that id and a field id from Fields. File
 * converts to this type implicitly and declares the same field ids for name and parent, so such a
 * view passes the same keys. The explicit cast from RootEntity and TryCastFrom test the stored
 * type against TypId before copying the session and the id. Equality and hashing use only the
 * session and the id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.InteropServices;
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Serialization;

namespace Torridor.BaseModel.Entities;

[MessagePackFormatter(typeof(EntityWireFormatter<,>))]
public partial struct FileSystemEntry : IWithObjId, ITransactionObject, IEquatable<FileSystemEntry>
{
    /// <summary>
    /// Gives a detached handle with no session and an empty id, identical to
    /// default(FileSystemEntry).
    /// </summary>
    public FileSystemEntry()
    {
        _dbSession = null;
        _objId = Guid.Empty;
    }

    /// <summary>
    /// DbSession is set before ObjId because CreateObj is called through it, using this struct's
    /// TypId.
    /// </summary>
    public FileSystemEntry(DbSession dbSession)
    {
        _dbSession = null;
        DbSession = dbSession;
        ObjId = DbSession.CreateObj(TypId, Guid.Empty);
    }

    private DbSession? _dbSession;

    public DbSession? DbSession
    {
        readonly get => _dbSession;
        set => _dbSession = value;
    }

    private Guid _objId;

    public Guid ObjId
    {
        readonly get => _objId;
        set => _objId = value;
    }

    /// <summary>
    /// These ids key the session accessors below, and each one also appears with the same bytes in
    /// File.Fields.
    /// </summary>
    public static class Fields
    {
        public static readonly global::System.Guid CreatedAt = new Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });

        public static readonly global::System.Guid UpdatedAt = new Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });

        public static readonly global::System.Guid DisplayName = new Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });

        public static readonly global::System.Guid Name = new Guid(new byte[] { 210, 196, 231, 161, 149, 59, 8, 79, 156, 97, 13, 42, 94, 131, 183, 17 });

        public static readonly global::System.Guid UpdatedBy = new Guid(new byte[] { 134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70 });

        public static readonly global::System.Guid CreatedBy = new Guid(new byte[] { 190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156 });

        public static readonly global::System.Guid Parent = new Guid(new byte[] { 5, 250, 186, 212, 200, 110, 59, 66, 143, 148, 58, 93, 139, 22, 234, 65 });
    }

    /// <summary>
    /// Created-at timestamp.
    /// </summary>
    public DateTime CreatedAt
    {
        get => DbSession
            .GetDateTimeFldValue(ObjId, Fields.CreatedAt);

        set => DbSession
            .SetDateTimeFldValue(ObjId, Fields.CreatedAt, value);
    }

    /// <summary>
    /// Updated-at timestamp.
    /// </summary>
    public DateTime UpdatedAt
    {
        get => DbSession
            .GetDateTimeFldValue(ObjId, Fields.UpdatedAt);

        set => DbSession
            .SetDateTimeFldValue(ObjId, Fields.UpdatedAt, value);
    }

    /// <summary>
    /// Human-readable display name for this row.
    /// </summary>
    public string DisplayName
    {
        // Only a getter is declared, so the display name is read-only through this handle.
        get => DbSession
            .GetStringFldValue(ObjId, Fields.DisplayName);
    }

    /// <summary>
    /// Technical name of this virtual filesystem entry.
    /// </summary>
    public string Name
    {
        get => DbSession
            .GetStringFldValue(ObjId, Fields.Name);

        // Writes UTF-16 little-endian bytes from Encoding.Unicode, for example "ab" as 61 00 62
        // 00. A null name makes GetBytes throw ArgumentNullException before the session is called.
        set => DbSession
            .SetFldValue(ObjId, Fields.Name, System.Text.Encoding.Unicode.GetBytes((string)value));
    }

    /// <summary>
    /// User who most recently updated this object.
    /// </summary>
    public User UpdatedBy
    {
        get => DbSession
            .GetAssoc<User>(ObjId, Fields.UpdatedBy);

        // Stores value.ObjId with User.Fields.UpdatedObjs as the user-side field; a default User
        // gives Guid.Empty.
        set => DbSession
            .SetAssoc(ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
    }

    /// <summary>
    /// User who created this object.
    /// </summary>
    public User CreatedBy
    {
        get => DbSession
            .GetAssoc<User>(ObjId, Fields.CreatedBy);

        // Uses the same pattern as UpdatedBy, paired with User.Fields.CreatedObjs.
        set => DbSession
            .SetAssoc(ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }

    /// <summary>
    /// Parent folder in the virtual filesystem (null for root entries).
    /// </summary>
    public Folder? Parent
    {
        // GetNullableAssoc lets a missing parent come back as null.
        get => DbSession
            .GetNullableAssoc<Folder>(ObjId, Fields.Parent);

        // A null parent is written as Guid.Empty; otherwise the folder's ObjId is stored, with
        // Folder.Fields.Children as the folder-side field.
        set => DbSession
            .SetAssoc(ObjId, Fields.Parent, value.HasValue ? value.GetValueOrDefault().ObjId : Guid.Empty, Folder.Fields.Children);
    }

    /// <summary>
    /// Gets the concrete type's <c>EntityDefinition</c> for this instance.
    /// </summary>
    public EntityDefinition GetEntityDefinition()
    {
        // Chooses the definition by the type id the session reports for this object, which can
        // differ from the static TypId.
        return DbSession
            .ModelCollection
            .GetById<EntityDefinition>(GetTypId());
    }

    /// <summary>
    /// This fixed type id is used by the session constructor and by the cast checks below.
    /// </summary>
    public static Guid TypId { get; } = new Guid(new byte[] { 222, 197, 242, 186, 93, 96, 55, 74, 171, 89, 93, 248, 51, 38, 150, 4 });
    /// <summary>
    /// Gets the runtime type GUID for this instance.
    /// </summary>
    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    public static implicit operator RootEntity(FileSystemEntry value)
    {
        return new RootEntity
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    public static explicit operator FileSystemEntry(RootEntity value)
    {
        // The object's stored type id must pass GeneratedCodeHelper.IsAssignableFrom against
        // TypId, or InvalidCastException is thrown.
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            throw new InvalidCastException("Cannot cast 'RootEntity' to 'FileSystemEntry'");
        }

        return new FileSystemEntry
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    /// <summary>
    /// Runs the same test, returning false with a detached default result instead of throwing.
    /// </summary>
    public static bool TryCastFrom(RootEntity value, out FileSystemEntry result)
    {
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            result = new FileSystemEntry
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId
            };
            return true;
        }

        result = default;
        return false;
    }

    /// <summary>
    /// Equality requires both the same session, by DbSession's ==, and the same id.
    /// </summary>
    public static bool operator ==(FileSystemEntry a, FileSystemEntry b)
    {
        return a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    }

    public static bool operator !=(FileSystemEntry a, FileSystemEntry b)
    {
        return a.DbSession != b.DbSession || a.ObjId != b.ObjId;
    }

    public bool Equals(FileSystemEntry other)
    {
        return this == other;
    }

    public override bool Equals(object? obj)
    {
        // Only a boxed FileSystemEntry can match, so a File or RootEntity for the same object
        // returns false.
        return obj is FileSystemEntry other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Hashes the same two parts that == compares, so equal handles hash alike.
        return HashCode.Combine(DbSession, ObjId);
    }

    public override string ToString()
    {
        return ObjId.ToString();
    }

    /// <summary>
    /// Has no members; serialization comes entirely from EntityFormatter closed over
    /// FileSystemEntry.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, FileSystemEntry>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
    }

}
