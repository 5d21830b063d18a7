/*
 * Wraps one stored object as a struct holding only a session reference and an object id. Every
 * field property reads or writes through DbSession on each access, keyed by ObjId and a Guid from
 * Fields, so no field value is cached in the struct. The session-taking constructor creates the
 * stored object. The cast operators and TryCastFrom rewrap an existing RootEntity after checking
 * its stored type. Equality compares the session reference and the id, and MessagePack
 * serialization goes through the nested EntityWireFormatter.
 */
using System;
using MessagePack;
using SerializerFoundation;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Serialization;

namespace Torridor.BaseModel.Entities;

[MessagePackFormatter(typeof(EntityWireFormatter<,>))]
public struct Validator: IWithObjId, ITransactionObject, IEquatable<Validator> {
    /// <summary>
    /// Leaves DbSession null and ObjId empty. Such a value, like default, refers to no stored
    /// object until both are assigned, as the cast operators do with object initializers.
    /// </summary>
    public Validator() {
        _objId = default;
        _dbSession = null;
    }

    public static Guid TypId { get; } = new Guid(new byte[] { 95, 45, 156, 227, 163, 156, 1, 66, 166, 242, 103, 156, 3, 87, 251, 94 });

    /// <summary>
    /// Chaining to this() zeroes both fields first. DbSession is set before CreateObj because the
    /// call goes through the property, and the id CreateObj returns becomes ObjId.
    /// </summary>
    public Validator(DbSession dbSession): this() {
        DbSession = dbSession;
        ObjId     = DbSession.CreateObj(TypId);
    }

    private DbSession?    _dbSession;
    public DbSession? DbSession {
        readonly get => _dbSession;
        set => _dbSession = value;
    }

    private Guid _objId;
    public Guid ObjId {
        readonly get => _objId;
        set => _objId = value;
    }

    public DateTime CreatedAt {
        get => DbSession.GetDateTimeFldValue(ObjId, Fields.CreatedAt);
        set => DbSession.SetDateTimeFldValue(ObjId, Fields.CreatedAt, value);
    }

    public DateTime UpdatedAt {
        get => DbSession.GetDateTimeFldValue(ObjId, Fields.UpdatedAt);
        set => DbSession.SetDateTimeFldValue(ObjId, Fields.UpdatedAt, value);
    }

    public string DisplayName => DbSession.GetStringFldValue(ObjId, Fields.DisplayName);

    /// <summary>
    /// Written as UTF-16 bytes from Encoding.Unicode, so "ab" is stored as the four bytes 61 00 62
    /// 00. Reading goes back through GetStringFldValue.
    /// </summary>
    public string Name {
        get => DbSession.GetStringFldValue(ObjId, Fields.Name);
        set => DbSession.SetFldValue(ObjId, Fields.Name, System.Text.Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// The setter stores only value.ObjId and also passes User.Fields.UpdatedObjs, the field on the
    /// User side of this link; Plugin below passes Plugin.Fields.Validators the same way.
    /// </summary>
    public User UpdatedBy {
        get => DbSession.GetAssoc<User>(ObjId, Fields.UpdatedBy);
        set => DbSession.SetAssoc(ObjId, Fields.UpdatedBy, value.ObjId, Torridor.BaseModel.Entities.User.Fields.UpdatedObjs);
    }

    public User CreatedBy {
        get => DbSession.GetAssoc<User>(ObjId, Fields.CreatedBy);
        set => DbSession.SetAssoc(ObjId, Fields.CreatedBy, value.ObjId, Torridor.BaseModel.Entities.User.Fields.CreatedObjs);
    }

    public Plugin Plugin {
        get => DbSession.GetAssoc<Plugin>(ObjId, Fields.Plugin);
        set => DbSession.SetAssoc(ObjId, Fields.Plugin, value.ObjId, Torridor.BaseModel.Entities.Plugin.Fields.Validators);
    }

    /// <summary>
    /// A new AssocCollection is built on every read and holds only the session, this id and the
    /// field pair.
    /// </summary>
    public AssocCollection<Validation> Findings => new(DbSession, ObjId, Fields.Findings, Validation.Fields.Validator);

    public EntityDefinition GetEntityDefinition() => DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());

    /// <summary>
    /// Asks the session for the object's stored type id instead of returning the static TypId;
    /// GetEntityDefinition looks that id up.
    /// </summary>
    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    public static implicit operator RootEntity(Validator value) =>
        new() { DbSession = value.DbSession, ObjId = value.ObjId };

    /// <summary>
    /// Throws InvalidCastException when the session reports the stored type as not assignable to
    /// TypId. TryCastFrom runs the same test but returns false with a default result.
    /// </summary>
    public static explicit operator Validator(RootEntity value) {
        var typId = value.DbSession.GetTypId(value.ObjId);

        if (!value.DbSession.IsAssignableFrom(TypId, typId)) {
            throw new InvalidCastException("Cannot cast 'RootEntity' to 'Validator'");
        }

        return new() { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static bool TryCastFrom(RootEntity value, out Validator result) {
        var typId = value.DbSession.GetTypId(value.ObjId);

        if (value.DbSession.IsAssignableFrom(TypId, typId)) {
            result = new() { DbSession = value.DbSession, ObjId = value.ObjId };
            return true;
        }

        result = default;
        return false;
    }

    /// <summary>
    /// Two default values compare equal, since both sessions are null and both ids are empty. The
    /// same id under two different session instances compares unequal.
    /// </summary>
    public static bool operator ==(Validator a, Validator b) =>
        ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;

    public static bool operator !=(Validator a, Validator b) =>
        !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;

    public bool Equals(Validator other) => this == other;

    public override bool Equals(object? obj) => obj is Validator other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

    public override string ToString() => ObjId.ToString();

    /// <summary>
    /// Empty body: all behavior comes from EntityFormatter closed over Validator, and the attribute
    /// on the struct names this open generic type.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>:
        EntityFormatter<TWriteBuffer, TReadBuffer, Validator>
        where TWriteBuffer: struct, IWriteBuffer, allows ref struct
        where TReadBuffer: struct, IReadBuffer, allows ref struct {
    }

    /// <summary>
    /// Field ids handed to the session. CreatedAt, UpdatedAt, DisplayName, UpdatedBy and CreatedBy
    /// use the same byte arrays as View.Fields, while Name has its own.
    /// </summary>
    public static class Fields {
        public static readonly Guid CreatedAt = new Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });
        public static readonly Guid UpdatedAt = new Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });
        public static readonly Guid DisplayName = new Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });
        public static readonly Guid Name = new Guid(new byte[] { 88, 8, 175, 67, 16, 114, 23, 64, 152, 126, 182, 225, 25, 158, 187, 127 });
        public static readonly Guid UpdatedBy = new Guid(new byte[] { 134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70 });
        public static readonly Guid CreatedBy = new Guid(new byte[] { 190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156 });
        public static readonly Guid Plugin = new Guid(new byte[] { 223, 203, 101, 227, 29, 177, 211, 71, 161, 241, 137, 23, 96, 93, 112, 108 });
        public static readonly Guid Findings = new Guid(new byte[] { 198, 96, 20, 149, 66, 167, 125, 71, 129, 236, 149, 250, 21, 25, 114, 139 });
    }
}
