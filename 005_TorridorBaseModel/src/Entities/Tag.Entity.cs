/*
 * Tag pairs a DbSession with an object id, and every value of the stored tag is read and written
 * through that session, keyed by the field GUIDs in the nested Fields class. The session
 * constructor creates a new stored object of the Tag type and keeps its id. Other handles come
 * from a RootEntity through a cast that checks the stored type first. Name is stored as UTF-16
 * bytes, the creator and last updater are links to User, and two handles are equal only when both
 * session and object id match.
 */
using MessagePack;
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Serialization;

namespace Torridor.BaseModel.Entities;

[MessagePackFormatter(typeof(Tag.EntityWireFormatter<,>))]
public struct Tag : IWithObjId, ITransactionObject, IEquatable<Tag>
{
    DbSession? dbSession;
    Guid objId;

    public Tag()
    {
        this.objId = default;
        this.dbSession = null;
    }

    public Tag(DbSession dbSession)
    {
        // The backing field is assigned before the DbSession property is read to call CreateObj.
        // The id returned there becomes this handle's ObjId.
        this.dbSession=null;
        this.DbSession = dbSession;
        this.ObjId = DbSession.CreateObj(TypId, default);

    }


    public DbSession DbSession
    {
        readonly get {return dbSession; }
        set {dbSession = value; }
    }

    public Guid ObjId
    {
        readonly get {return objId; }
        set {objId = value; }
    }

    public DateTime CreatedAt
    {
        // Dates go through the shared accessor helpers, which take the session, the object id and
        // the field GUID. The struct caches nothing, so each read asks the session again.
        get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
        set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId,Fields.CreatedAt,value);
    }

    public DateTime UpdatedAt
    {
        get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
        set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId,Fields.UpdatedAt,value);
    }

    /// <summary>
    /// This is invisible. But it needs to exist for technical reasons. But its being filled with content as well.
    /// </summary>
    public string DisplayName
    {
        // The display name is read-only through this handle because no setter is generated.
        get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
    }

    public string Name
    {
        get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.Name);
        // Encoding.Unicode turns the name into UTF-16 bytes before it is stored, so a
        // three-character name becomes six bytes. A null name throws from GetBytes.
        set => DbSession.SetFldValue(ObjId, Fields.Name, Encoding.Unicode.GetBytes(value));
    }

    public User UpdatedBy
    {
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
        // The trailing User field is the inverse side of the link, and it is handed to the helper
        // along with the target's object id.
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId,User.Fields.UpdatedObjs);
    }

    public User CreatedBy
    {
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId,User.Fields.CreatedObjs);
    }
    #region Generated methods

    public EntityDefinition GetEntityDefinition()
    {
        var ec = DbSession.ModelCollection;
        // This uses the type id stored in the session for this object, which can differ from the
        // static TypId of Tag.
        var entityDefinition = ec.GetById<EntityDefinition>(GetTypId());
        return entityDefinition;
    }

    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    public static implicit operator RootEntity(Tag value)
    {
        return new RootEntity() { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static explicit operator Tag(RootEntity value)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        // An object whose stored type is not assignable to Tag is rejected with
        // InvalidCastException. On success, only the session and the id are copied.
        if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        {
            throw new InvalidCastException($"Cannot cast 'RootEntity' to 'Tag'");
        }

        return new Tag() { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static bool TryCastFrom(RootEntity value, out Tag result)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        // This is the non-throwing form of the cast: a mismatch returns false and leaves result at
        // its default value.
        if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        {
            result = new Tag() { DbSession = value.DbSession, ObjId = value.ObjId };
            return true;
        }

        result = default;
        return false;
    }

    public static bool operator ==(Tag a, Tag b)
    {
        // Sessions are compared with ==, so the same tag reached through two sessions gives two
        // unequal handles.
        return a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    }

    public static bool operator !=(Tag a, Tag b)
    {
        return a.DbSession != b.DbSession || a.ObjId != b.ObjId;
    }


    public bool Equals(Tag other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        if (obj is Tag v)
            return Equals(v);
        else
            return false;
    }

    /// <summary>
    /// The hash uses the two values that equality compares, so equal handles always hash alike.
    /// </summary>
    public override int GetHashCode()=> HashCode.Combine(DbSession, ObjId);

    public override string ToString() => ObjId.ToString();
    #endregion

    /// <summary>
    /// This is the Tag type id, used when creating tags and as the target type in the assignability
    /// checks.
    /// </summary>
    public static Guid TypId { get; } = Guid.Parse("ac5dcfe7436b4d6087122a4bb341f95d");

    /// <summary>
    /// This empty subclass ties Tag to the generic EntityFormatter, which the MessagePack attribute
    /// on the struct names.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer,TReadBuffer>:EntityFormatter<TWriteBuffer,TReadBuffer,Tag> where TWriteBuffer: struct, SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer: struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
    }
    /// <summary>
    /// contains GUIDs of all fields
    /// </summary>
    public static class Fields
{
    /// <summary>
    /// The shared fields carry the same GUIDs as in Setting and TestDataGenerator; only Name has an
    /// id of its own in this class.
    /// </summary>
    public static readonly Guid CreatedAt = Guid.Parse("71e99af21cca4cf8838be01284f243f0");

    /// <summary>
    /// Optimistic locking is used so multiple processes can update the same entities concurrently.
    /// (see https://en.wikipedia.org/wiki/Optimistic_concurrency_control).
    /// The value is updated to the current time upon each change.
    /// It is used to check if the object has been updated, since a process last read its value.
    /// </summary>

    public static readonly Guid UpdatedAt = Guid.Parse("3649eb16d36c4994b011ca334625a40b");
    /// <summary>
    /// This is invisible. But it needs to exist for technical reasons. But its being filled with content as well.
    /// </summary>
    public static readonly Guid DisplayName = Guid.Parse("5d0c7a1e3b9f4e62a8d491f2c6b7e034");

    /// <summary>
    /// name is the label of the tag
    /// </summary>

    public static readonly Guid Name = Guid.Parse("15995da35c8e4c0da108de6f93577c42");

    public static readonly Guid UpdatedBy = Guid.Parse("3f0473860bb44a419e43a2d3c92f9e46");

    public static readonly Guid CreatedBy = Guid.Parse("d9d5b3be21044b3cb831b489bebbac9c");
}
}
