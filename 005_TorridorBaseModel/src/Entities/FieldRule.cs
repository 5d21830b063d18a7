/*
 * Represents a field rule as a small handle made of a session reference and an object id. Every
 * data property reads or writes through DbSession calls keyed by that id and a field id from
 * Fields. A handle comes from one of three places: the session constructor, which creates a new
 * object under TypId, a cast down from Rule or RootEntity, which first checks the stored type, or
 * an object initializer. Equality depends only on the session and the id, and MessagePack
 * serialization goes through the nested EntityWireFormatter.
 */
using System;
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
public partial struct FieldRule : IWithObjId, ITransactionObject, IEquatable<FieldRule>
{
    /// <summary>
    /// Gives a detached handle with no session and an empty id, the same state as
    /// default(FieldRule), so it compares equal to any other default FieldRule.
    /// </summary>
    public FieldRule()
    {
        _dbSession = null;
        _objId = Guid.Empty;
    }

    /// <summary>
    /// The session has to be set before ObjId, because the ObjId line reads DbSession back to call
    /// CreateObj. The new object is created under this struct's static TypId, with Guid.Empty as
    /// the second argument.
    /// </summary>
    public FieldRule(DbSession dbSession)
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

    /// <summary>
    /// With _dbSession, this is the whole state of the struct. A copy carries the same session and
    /// id, so its accessors pass the same keys.
    /// </summary>
    private Guid _objId;

    public Guid ObjId
    {
        readonly get => _objId;
        set => _objId = value;
    }

    /// <summary>
    /// These ids key the session calls below. CreatedAt, UpdatedAt, DisplayName, UpdatedBy and
    /// CreatedBy carry the same bytes as the entries of the same name in File and FileSystemEntry.
    /// </summary>
    public static class Fields
    {
        public static readonly global::System.Guid CreatedAt = new Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });

        public static readonly global::System.Guid UpdatedAt = new Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });

        public static readonly global::System.Guid DisplayName = new Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });

        public static readonly global::System.Guid Name = new Guid(new byte[] { 204, 193, 151, 71, 68, 205, 155, 69, 153, 176, 58, 250, 82, 10, 171, 226 });

        public static readonly global::System.Guid TargetType = new Guid(new byte[] { 184, 129, 98, 92, 161, 32, 0, 71, 160, 45, 151, 43, 162, 11, 249, 218 });

        public static readonly global::System.Guid Field = new Guid(new byte[] { 226, 65, 6, 20, 41, 248, 219, 68, 135, 183, 118, 217, 200, 15, 130, 232 });

        public static readonly global::System.Guid Predicate = new Guid(new byte[] { 8, 114, 169, 39, 99, 137, 80, 64, 148, 67, 45, 166, 183, 206, 191, 89 });

        public static readonly global::System.Guid UpdatedBy = new Guid(new byte[] { 134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70 });

        public static readonly global::System.Guid CreatedBy = new Guid(new byte[] { 190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156 });

        public static readonly global::System.Guid Roles = new Guid(new byte[] { 19, 20, 91, 127, 85, 50, 171, 72, 189, 170, 51, 56, 134, 161, 206, 30 });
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
        // No setter is declared, so this handle can only read the value.
        get => DbSession
            .GetStringFldValue(ObjId, Fields.DisplayName);
    }

    /// <summary>
    /// Stable technical name of the rule.
    /// </summary>
    public string Name
    {
        get => DbSession
            .GetStringFldValue(ObjId, Fields.Name);

        // Encodes with System.Text.Encoding.Unicode, which is UTF-16 little-endian, so "ab"
        // becomes the four bytes 61 00 62 00. A null value makes GetBytes throw
        // ArgumentNullException before the session is reached.
        set => DbSession
            .SetFldValue(ObjId, Fields.Name, System.Text.Encoding.Unicode.GetBytes((string)value));
    }

    /// <summary>
    /// Target type name the rule applies to.
    /// </summary>
    public string TargetType
    {
        get => DbSession
            .GetStringFldValue(ObjId, Fields.TargetType);

        // Uses the same UTF-16 byte encoding as Name.
        set => DbSession
            .SetFldValue(ObjId, Fields.TargetType, System.Text.Encoding.Unicode.GetBytes((string)value));
    }

    /// <summary>
    /// Field name evaluated by this rule.
    /// </summary>
    public string Field
    {
        get => DbSession
            .GetStringFldValue(ObjId, Fields.Field);

        set => DbSession
            .SetFldValue(ObjId, Fields.Field, System.Text.Encoding.Unicode.GetBytes((string)value));
    }

    /// <summary>
    /// Predicate expression evaluated against the target field value.
    /// </summary>
    public string Predicate
    {
        get => DbSession
            .GetStringFldValue(ObjId, Fields.Predicate);

        // Declared readonly, which compiles because the setter only calls the session and writes
        // no field of the struct. It can therefore be used on a readonly FieldRule.
        readonly set => DbSession
            .SetFldValue(ObjId, Fields.Predicate, System.Text.Encoding.Unicode.GetBytes((string)value));
    }

    /// <summary>
    /// User who most recently updated this object.
    /// </summary>
    public User UpdatedBy
    {
        get => DbSession
            .GetAssoc<User>(ObjId, Fields.UpdatedBy);

        // Stores only value.ObjId and passes User.Fields.UpdatedObjs as the field on the user's
        // side, so a default User contributes Guid.Empty.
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

        set => DbSession
            .SetAssoc(ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }

    /// <summary>
    /// Roles that apply this field rule.
    /// </summary>
    public AssocCollection<Role> Roles
    {
        // Builds a new AssocCollection on every read from the session, this id and the two paired
        // field ids; the struct keeps no collection of its own.
        get => new AssocCollection<Role>(DbSession, ObjId, Fields.Roles, Role.Fields.FieldRules);
    }

    /// <summary>
    /// The id that RegisterLink returns becomes the ObjId of the RoleFieldRulesLink, so the link is
    /// addressed like an object in the same session. It uses the same field pairing as Roles.
    /// </summary>
    public RoleFieldRulesLink RolesLink(Role other) => new RoleFieldRulesLink
    {
        DbSession = DbSession,
        ObjId = DbSession.RegisterLink(ObjId, Fields.Roles, other.ObjId, Role.Fields.FieldRules)
    };

    /// <summary>
    /// Gets the concrete type's <c>EntityDefinition</c> for this instance.
    /// </summary>
    public EntityDefinition GetEntityDefinition()
    {
        // Looks the definition up by the per-object id from GetTypId rather than the static TypId,
        // so the result follows what the session has stored for this object.
        return DbSession
            .ModelCollection
            .GetById<EntityDefinition>(GetTypId());
    }

    /// <summary>
    /// This fixed type id is used by the session constructor and as the target of the cast checks,
    /// while GetTypId asks the session separately for each object.
    /// </summary>
    public static Guid TypId { get; } = new Guid(new byte[] { 135, 80, 247, 45, 168, 248, 201, 68, 137, 21, 199, 18, 162, 198, 166, 56 });
    /// <summary>
    /// Gets the runtime type GUID for this instance.
    /// </summary>
    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    /// <summary>
    /// Upcasts copy the session and the id with no check.
    /// </summary>
    public static implicit operator Rule(FieldRule value)
    {
        return new Rule
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    public static implicit operator RootEntity(FieldRule value)
    {
        return new RootEntity
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    /// <summary>
    /// Asks the session for the object's stored type id and tests it against TypId. A failed test
    /// throws InvalidCastException; a passing one copies the session and the id unchanged.
    /// </summary>
    public static explicit operator FieldRule(Rule value)
    {
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            throw new InvalidCastException("Cannot cast 'Rule' to 'FieldRule'");
        }

        return new FieldRule
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    /// <summary>
    /// Runs the same test as the explicit cast, but reports failure by returning false and setting
    /// result to default, a detached handle.
    /// </summary>
    public static bool TryCastFrom(Rule value, out FieldRule result)
    {
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            result = new FieldRule
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId
            };
            return true;
        }

        result = default;
        return false;
    }

    public static explicit operator FieldRule(RootEntity value)
    {
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            throw new InvalidCastException("Cannot cast 'RootEntity' to 'FieldRule'");
        }

        return new FieldRule
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId
        };
    }

    public static bool TryCastFrom(RootEntity value, out FieldRule result)
    {
        var concreteType = value.DbSession.GetTypId(value.ObjId);
        if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, concreteType))
        {
            result = new FieldRule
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
    /// Both the session, compared with DbSession's ==, and the id must match, so the same id under
    /// another session is unequal.
    /// </summary>
    public static bool operator ==(FieldRule a, FieldRule b)
    {
        return a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    }

    public static bool operator !=(FieldRule a, FieldRule b)
    {
        return a.DbSession != b.DbSession || a.ObjId != b.ObjId;
    }

    public bool Equals(FieldRule other)
    {
        return this == other;
    }

    public override bool Equals(object? obj)
    {
        // Only a boxed FieldRule can match, so a Rule with the same session and id returns false.
        return obj is FieldRule other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Hashes the same two parts that == compares.
        return HashCode.Combine(DbSession, ObjId);
    }

    public override string ToString()
    {
        return ObjId.ToString();
    }

    /// <summary>
    /// Has no members of its own, so all behaviour comes from EntityFormatter closed over
    /// FieldRule. The MessagePackFormatter attribute on the struct names this open generic type.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, FieldRule>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
    }

}
