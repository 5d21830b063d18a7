/*
 * Wraps one stored view object as a struct of a session reference and an object id, with the same
 * shape as the other entity structs. Every property reads or writes through DbSession at call
 * time, keyed by ObjId and a Guid from Fields. Kind goes through the nested KindEnum, which wraps
 * the stored Guid. The constructor taking a session creates a new stored object. The cast
 * operators check the stored type before rewrapping a RootEntity, and equality compares the
 * session reference and the id.
 */
using System;
using System.Text;
using MessagePack;
using SerializerFoundation;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Serialization;

namespace Torridor.BaseModel.Entities;

[MessagePackFormatter(typeof(EntityWireFormatter<,>))]
public struct View: IWithObjId, ITransactionObject, IEquatable<View> {
    /// <summary>
    /// A value made this way, or by default, has a null session; DbSession and ObjId must both be
    /// set before any field property is used.
    /// </summary>
    public View() {
        _objId = default;
        _dbSession = null;
    }

    public static Guid TypId { get; } = new Guid(new byte[] { 221, 170, 47, 92, 19, 95, 139, 73, 173, 213, 187, 195, 135, 138, 233, 153 });

    /// <summary>
    /// DbSession is assigned before CreateObj because the call is made through the property. The
    /// new object's id is stored in ObjId.
    /// </summary>
    public View(DbSession dbSession): this() {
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

    /// <summary>
    /// No setter is declared, so this string is only read here.
    /// </summary>
    public string DisplayName => DbSession.GetStringFldValue(ObjId, Fields.DisplayName);

    /// <summary>
    /// Name and Query are written as Encoding.Unicode (UTF-16) bytes, two bytes per character for
    /// "abc"-style text, and read back through GetStringFldValue.
    /// </summary>
    public string Name {
        get => DbSession.GetStringFldValue(ObjId, Fields.Name);
        set => DbSession.SetFldValue(ObjId, Fields.Name, System.Text.Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// The getter wraps whatever Guid is stored. A Guid matching none of List, Grid, Kanban or
    /// Gallery still yields a KindEnum, and that value equals none of the four. The setter stores
    /// only value.Id.
    /// </summary>
    public KindEnum Kind {
        get => new(DbSession.GetEnumFldValue(ObjId, Fields.Kind));
        set => DbSession.SetEnumFldValue(ObjId, Fields.Kind, value.Id);
    }

    public string Query {
        get => DbSession.GetStringFldValue(ObjId, Fields.Query);
        set => DbSession.SetFldValue(ObjId, Fields.Query, System.Text.Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// Only value.ObjId is stored; User.Fields.UpdatedObjs names the field on the User side of the
    /// link, and CreatedBy passes User.Fields.CreatedObjs likewise.
    /// </summary>
    public User UpdatedBy {
        get => DbSession.GetAssoc<User>(ObjId, Fields.UpdatedBy);
        set => DbSession.SetAssoc(ObjId, Fields.UpdatedBy, value.ObjId, Torridor.BaseModel.Entities.User.Fields.UpdatedObjs);
    }

    public User CreatedBy {
        get => DbSession.GetAssoc<User>(ObjId, Fields.CreatedBy);
        set => DbSession.SetAssoc(ObjId, Fields.CreatedBy, value.ObjId, Torridor.BaseModel.Entities.User.Fields.CreatedObjs);
    }

    public EntityDefinition GetEntityDefinition() => DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());

    /// <summary>
    /// Reads the object's type from the session rather than returning the static TypId.
    /// GetEntityDefinition uses this id to find its model entry.
    /// </summary>
    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    /// <summary>
    /// Needs no check, as the RootEntity keeps the same session and id.
    /// </summary>
    public static implicit operator RootEntity(View value) =>
        new() { DbSession = value.DbSession, ObjId = value.ObjId };

    /// <summary>
    /// The session decides whether the stored type is assignable to TypId. On failure this operator
    /// throws, while TryCastFrom returns false and sets result to default.
    /// </summary>
    public static explicit operator View(RootEntity value) {
        var typId = value.DbSession.GetTypId(value.ObjId);

        if (!value.DbSession.IsAssignableFrom(TypId, typId)) {
            throw new InvalidCastException("Cannot cast 'RootEntity' to 'View'");
        }

        return new() { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static bool TryCastFrom(RootEntity value, out View result) {
        var typId = value.DbSession.GetTypId(value.ObjId);

        if (value.DbSession.IsAssignableFrom(TypId, typId)) {
            result = new() { DbSession = value.DbSession, ObjId = value.ObjId };
            return true;
        }

        result = default;
        return false;
    }

    /// <summary>
    /// Sessions are compared by reference, not by value. != is written as the exact negation, so
    /// the two operators always disagree.
    /// </summary>
    public static bool operator ==(View a, View b) =>
        ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;

    public static bool operator !=(View a, View b) =>
        !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;

    public bool Equals(View other) => this == other;

    public override bool Equals(object? obj) => obj is View other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

    public override string ToString() => ObjId.ToString();

    /// <summary>
    /// Adds no members. The MessagePack attribute on View resolves to this type, and
    /// EntityFormatter supplies all reading and writing.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>:
        EntityFormatter<TWriteBuffer, TReadBuffer, View>
        where TWriteBuffer: struct, IWriteBuffer, allows ref struct
        where TReadBuffer: struct, IReadBuffer, allows ref struct {
    }

    /// <summary>
    /// Guid-backed enumeration stored in the Kind field. Equality and hashing use Id only, so
    /// default(KindEnum) carries an empty Guid and equals another default.
    /// </summary>
    public struct KindEnum: IEquatable<KindEnum> {
        public KindEnum(Guid id) => Id = id;

        public Guid Id;

        public static readonly KindEnum List   = new(new Guid(new byte[] { 215, 93, 163, 60, 236, 24, 218, 77, 136, 244, 7, 153, 103, 121, 170, 109 }));
        public static readonly KindEnum Grid   = new(new Guid(new byte[] { 73, 56, 104, 22, 116, 29, 19, 69, 143, 193, 197, 132, 205, 151, 31, 185 }));
        public static readonly KindEnum Kanban = new(new Guid(new byte[] { 124, 237, 110, 126, 133, 4, 56, 68, 168, 224, 79, 26, 93, 172, 156, 129 }));
        public static readonly KindEnum Gallery = new(new Guid(new byte[] { 184, 39, 198, 206, 95, 41, 236, 72, 188, 190, 211, 76, 165, 48, 138, 110 }));

        public static bool operator ==(KindEnum a, KindEnum b) => a.Id == b.Id;

        public static bool operator !=(KindEnum a, KindEnum b) => a.Id != b.Id;

        public bool Equals(KindEnum other) => this == other;

        public override bool Equals(object? obj) => obj is KindEnum other && Equals(other);

        public override int GetHashCode() => Id.GetHashCode();
    }

    /// <summary>
    /// Field ids used as session keys. Name differs from Validator's Name id, while the audit
    /// fields share the same byte arrays.
    /// </summary>
    public static class Fields {
        public static readonly Guid CreatedAt = new Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });
        public static readonly Guid UpdatedAt = new Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });
        public static readonly Guid DisplayName = new Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });
        public static readonly Guid Name = new Guid(new byte[] { 68, 115, 155, 145, 21, 249, 217, 69, 157, 219, 182, 115, 160, 166, 205, 163 });
        public static readonly Guid Kind = new Guid(new byte[] { 5, 163, 96, 160, 121, 172, 35, 79, 146, 181, 182, 214, 109, 217, 45, 188 });
        public static readonly Guid Query = new Guid(new byte[] { 50, 226, 94, 109, 75, 27, 195, 69, 172, 215, 222, 239, 160, 153, 70, 225 });
        public static readonly Guid UpdatedBy = new Guid(new byte[] { 134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70 });
        public static readonly Guid CreatedBy = new Guid(new byte[] { 190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156 });
    }
}
