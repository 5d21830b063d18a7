/*
 * Represents a file as a handle made of a session and an object id. Its timestamps, name, blob
 * content, user links and parent folder are read and written through DbSession calls keyed by that
 * id and a field id from Fields. The session constructor creates a new object under TypId. A cast
 * down from FileSystemEntry or RootEntity instead checks the stored type with
 * GeneratedCodeHelper.IsAssignableFrom. Upcasts copy the session and id unchanged, and File and
 * FileSystemEntry pass the same field ids for every property FileSystemEntry declares. Equality
 * compares only the session and the id.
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
public partial struct File : IWithObjId, ITransactionObject, IEquatable< File>
{
    /// <summary>
    /// Gives a detached handle with no session and an empty id, identical to default(File).
    /// </summary>
    public File()
    {
        _dbSession = null;
        _objId = Guid.Empty;
    }

    /// <summary>
    /// DbSession is assigned first because the next line reads it to call CreateObj for a new
    /// object under TypId.
    /// </summary>
    public File(DbSession dbSession)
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
    /// Name and Parent carry the same bytes as in FileSystemEntry.Fields, and the shared timestamp,
    /// display-name and user fields match FieldRule.Fields too.
    /// </summary>
    public static class Fields
    {
        public static readonly global::System.Guid CreatedAt = new Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });

        public static readonly global::System.Guid UpdatedAt = new Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });

        public static readonly global::System.Guid DisplayName = new Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });

        public static readonly global::System.Guid Name = new Guid(new byte[] { 210, 196, 231, 161, 149, 59, 8, 79, 156, 97, 13, 42, 94, 131, 183, 17 });

        /// <summary>
        /// Content is the one field id here that FileSystemEntry.Fields lacks.
        /// </summary>
        public static readonly global::System.Guid Content = new Guid(new byte[] { 227, 213, 248, 178, 166, 76, 25, 64, 141, 114, 30, 59, 111, 148, 200, 34 });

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
        // Only a getter is declared, so the display name can't be written through a File.
        get => DbSession
            .GetStringFldValue(ObjId, Fields.DisplayName);
    }

    /// <summary>
    /// Technical name of this file entry.
    /// </summary>
    public string Name
    {
        get => DbSession
            .GetStringFldValue(ObjId, Fields.Name);

        // Stored as a string field, matching the getter.
        set => DbSession
            .SetStringFldValue(ObjId, Fields.Name, value);
    }

    /// <summary>
    /// Blob content handle for file body bytes.
    /// </summary>
    public BlobHandle Content
    {
        // The blob handle is read and written as a whole value through the session's blob-handle
        // accessors, not as bytes.
        get => DbSession.GetBlobHandleValue(ObjId, Fields.Content);

        set => DbSession.SetBlobHandleValue(ObjId, Fields.Content, value);
    }

    /// <summary>
    /// User who most recently updated this object.
    /// </summary>
    public User UpdatedBy
    {
        get => DbSession
            .GetAssoc<User>(ObjId, Fields.UpdatedBy);

        // Only the user's ObjId is stored, with User.Fields.UpdatedObjs as the user-side field; a
        // default User contributes Guid.Empty.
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
        // Reads through GetNullableAssoc, so a missing parent can come back as null instead of a
        // Folder.
        get => DbSession
            .GetNullableAssoc<Folder>(ObjId, Fields.Parent);

        // Null is stored as Guid.Empty: setting Parent = null calls SetAssoc with Guid.Empty and
        // Folder.Fields.Children as the folder-side field.
        set => DbSession
            .SetAssoc(ObjId, Fields.Parent, value.HasValue ? value.GetValueOrDefault().ObjId : Guid.Empty, Folder.Fields.Children);
    }

    /// <summary>
    /// Gets the concrete type's <c>EntityDefinition</c> for this instance.
    /// </summary>
    public EntityDefinition GetEntityDefinition()
    {
        // Uses the per-object type id from the session, not the static TypId, to pick the
        // definition.
        return DbSession
            .ModelCollection
            .GetById<EntityDefinition>(GetTypId());
    }

    /// <summary>
    /// This fixed type id is used when creating objects and as the target of every cast check in
    /// this struct.
    /// </summary>
    public static Guid TypId { get; } = new Guid(new byte[] { 227, 213, 248, 178, 166, 76, 25, 64, 141, 114, 30, 59, 111, 148, 200, 32 });
    /// <summary>
    /// Gets the runtime type GUID for this instance.
    /// </summary>
    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    /// <summary>
    /// No check is needed going up: the FileSystemEntry copies the session and the id and addresses
    /// the same object.
    /// </summary>
    public static implicit operator FileSystemEntry(File value)
    {
        return new FileSystemEntry
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    public static implicit operator RootEntity(File value)
    {
        return new RootEntity
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    /// <summary>
    /// Reads the stored type id from the session and tests it against File's TypId. Failure throws
    /// InvalidCastException; success copies the session and the id unchanged.
    /// </summary>
    public static explicit operator File(FileSystemEntry value)
    {
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            throw new InvalidCastException("Cannot cast 'FileSystemEntry' to 'File'");
        }

        return new File
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    /// <summary>
    /// Applies the same test without throwing: on failure it returns false and sets result to a
    /// detached default File.
    /// </summary>
    public static bool TryCastFrom(FileSystemEntry value, out File result)
    {
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            result = new File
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
    /// Performs the same check as the cast from FileSystemEntry, starting from a RootEntity.
    /// </summary>
    public static explicit operator File(RootEntity value)
    {
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            throw new InvalidCastException("Cannot cast 'RootEntity' to 'File'");
        }

        return new File
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    public static bool TryCastFrom(RootEntity value, out File result)
    {
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            result = new File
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
    /// Handles are equal only with the same session, by DbSession's ==, and the same id.
    /// </summary>
    public static bool operator ==(File a, File b)
    {
        return a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    }

    public static bool operator !=(File a, File b)
    {
        return a.DbSession != b.DbSession || a.ObjId != b.ObjId;
    }

    public bool Equals(File other)
    {
        return this == other;
    }

    public override bool Equals(object? obj)
    {
        // Only a boxed File matches, so a FileSystemEntry view of the same object compares unequal
        // here.
        return obj is File other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Hashes the same two parts that == compares.
        return HashCode.Combine(DbSession, ObjId);
    }

    public override string ToString()
    {
        // Prints only the id, so handles in different sessions with the same id print alike.
        return ObjId.ToString();
    }

    /// <summary>
    /// Adds nothing to EntityFormatter closed over File; the attribute on the struct routes
    /// MessagePack to this type.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, File>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
    }

}
