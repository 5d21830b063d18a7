/*
 * Setting is a small handle made of a database session and an object id. It holds no field data
 * itself: every property reads or writes the stored object through that session, keyed by a fixed
 * field GUID from the nested Fields class. A new stored object is made by the session constructor.
 * An existing one is reached by casting a RootEntity, which first checks the stored type. Text is
 * stored as UTF-16 bytes, and links to User go through the association helper along with the
 * inverse field on User. Equality and hashing use only the session and the object id.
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

[MessagePackFormatter(typeof(Setting.EntityWireFormatter<,>))]
public struct Setting : IWithObjId, ITransactionObject, IEquatable<Setting>
{
    /// <summary>
    /// These two fields together identify the stored object. A default instance has neither, so its
    /// field accessors have no session to read through.
    /// </summary>
    DbSession? dbSession;
    Guid objId;

    public Setting()
    {
        this.objId = default;
        this.dbSession = null;
    }

    public Setting(DbSession dbSession)
    {
        // The backing field is assigned before the DbSession property is read to call CreateObj.
        // CreateObj receives this type's TypId, and the id it returns becomes the handle's ObjId.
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
        get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
        set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId,Fields.CreatedAt,value);
    }

    public DateTime UpdatedAt
    {
        get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
        set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId,Fields.UpdatedAt,value);
    }

    /// <summary>
    /// Only a getter is generated, so the display name can be read through this handle but not set.
    /// </summary>
    public string DisplayName
    {
        get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
    }

    /// <summary>
    /// specifies the kind of a setting,
    /// so it can be identified by its key
    /// </summary>
    public string Key
    {
        get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.Key);
        // The string is written as UTF-16 bytes straight into the session. The setter can be
        // readonly because it changes only the stored object, not this handle. A null value throws
        // from GetBytes.
        readonly set => DbSession.SetFldValue(ObjId, Fields.Key, Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// the value of the setting
    /// </summary>
    public string JsonData
    {
        get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.JsonData);
        readonly set => DbSession.SetFldValue(ObjId, Fields.JsonData, Encoding.Unicode.GetBytes(value));
    }

    public User UpdatedBy
    {
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
        // The last argument is the field on User that holds the other side of this link; it is
        // passed to the helper together with the target's object id.
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId,Torridor.BaseModel.Entities.User.Fields.UpdatedObjs);
    }

    public User CreatedBy
    {
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId,Torridor.BaseModel.Entities.User.Fields.CreatedObjs);
    }

    public User? User
    {
        get => GeneratedCodeHelper.GetNullableAssoc<User>(DbSession, ObjId, Fields.User);
        // Assigning null stores Guid.Empty as the target id. Reads go through the nullable helper,
        // which returns User?.
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.User, value?.ObjId ?? Guid.Empty,Torridor.BaseModel.Entities.User.Fields.Settings);
    }
    #region Generated methods

    public EntityDefinition GetEntityDefinition()
    {
        var ec = DbSession.ModelCollection;
        // The definition is looked up by the type id stored for this object, not by the static
        // TypId, so the two can differ when the casts admit an assignable type.
        var entityDefinition = ec.GetById<EntityDefinition>(GetTypId());
        return entityDefinition;
    }

    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    public static implicit operator RootEntity(Setting value)
    {
        // This widening cast always succeeds. It copies only the session and the object id, so
        // both handles point at the same stored object.
        return new RootEntity() { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static explicit operator Setting(RootEntity value)
    {
        // The check uses the type stored in the session, not the handle's static type. An object
        // that is not assignable to Setting throws InvalidCastException.
        var typId = value.DbSession.GetTypId(value.ObjId);
        if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        {
            throw new InvalidCastException($"Cannot cast 'RootEntity' to 'Setting'");
        }

        return new Setting() { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static bool TryCastFrom(RootEntity value, out Setting result)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        // This makes the same check as the explicit cast, but a mismatch returns false and a
        // default Setting instead of throwing.
        if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        {
            result = new Setting() { DbSession = value.DbSession, ObjId = value.ObjId };
            return true;
        }

        result = default;
        return false;
    }

    public static bool operator ==(Setting a, Setting b)
    {
        // Two handles are equal only when they share the session and the object id. The same
        // object opened through two sessions compares unequal.
        return a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    }

    public static bool operator !=(Setting a, Setting b)
    {
        return a.DbSession != b.DbSession || a.ObjId != b.ObjId;
    }


    public bool Equals(Setting other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        if (obj is Setting v)
            return Equals(v);
        else
            return false;
    }

    /// <summary>
    /// The hash combines the same two values that == compares, so equal handles hash alike.
    /// </summary>
    public override int GetHashCode()=> HashCode.Combine(DbSession, ObjId);

    /// <summary>
    /// Only the object id is printed; the session is left out.
    /// </summary>
    public override string ToString() => ObjId.ToString();
    #endregion

    /// <summary>
    /// This is the fixed id of the Setting type. It is passed to CreateObj and used as the target
    /// in the assignability checks.
    /// </summary>
    public static Guid TypId { get; } = Guid.Parse("0582efc4-1a5e-4758-ae9b-d936eabf7b66");

    /// <summary>
    /// The MessagePack attribute on the struct names this formatter. Its body is empty, so all
    /// reading and writing comes from EntityFormatter.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer,TReadBuffer>:EntityFormatter<TWriteBuffer,TReadBuffer,Setting> where TWriteBuffer: struct, SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer: struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
    }
    /// <summary>
    /// contains GUIDs of all fields
    /// </summary>
    public static class Fields
{
    /// <summary>
    /// CreatedAt, UpdatedAt, DisplayName, UpdatedBy and CreatedBy carry the same GUIDs in Tag and
    /// TestDataGenerator, so these fields are shared across entity types.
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
    /// This is invisible
    /// </summary>
    public static readonly Guid DisplayName = Guid.Parse("5d0c7a1e3b9f4e62a8d491f2c6b7e034");

    /// <summary>
    /// specifies the kind of a setting,
    /// so it can be identified by its key
    /// </summary>

    public static readonly Guid Key = Guid.Parse("bfb34d41af0542e7b5fd0c41753a4b88");

    /// <summary>
    /// the value of the setting
    /// </summary>

    public static readonly Guid JsonData = Guid.Parse("3f9f72e794dd4b5bae8a1ca72063f677");

    public static readonly Guid UpdatedBy = Guid.Parse("3f0473860bb44a419e43a2d3c92f9e46");

    public static readonly Guid CreatedBy = Guid.Parse("d9d5b3be21044b3cb831b489bebbac9c");

    /// <summary>
    /// This field holds the optional link to User; its inverse on User is the Settings field.
    /// </summary>
    public static readonly Guid User = Guid.Parse("8e9a81548f93400892c03459e4b281ca");
}
}
