/*
 * Defines three value-type handles, ObjectRule, Plugin and ProjectRoot. Each one pairs a DbSession
 * with a Guid object id and holds no field data of its own. Every property reads or writes through
 * the session, keyed by the object id and a Guid from the nested Fields class. Strings are stored
 * as UTF-16 bytes, dates and single associations go through statically imported helpers, and
 * to-many links come back as AssocCollection wrappers. A handle becomes usable once it has a
 * session, either from the session constructor, which creates a new object, or by setting
 * DbSession and ObjId directly. Widening conversions copy the session/id pair without a check,
 * while narrowing conversions first test the stored type id with IsAssignableFrom.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Serialization;
using Torridor.BaseModel.Values;
using MessagePack;
using SerializerFoundation;
using static System.Runtime.CompilerServices.MethodImplOptions;
using static Torridor.BaseModel.Values.BuiltInValueAccessors;
using static Torridor.BaseModel.Values.BuiltInValueCalls;
using static Torridor.Data.GeneratedCodeHelper;
#nullable enable

namespace Torridor.BaseModel.Entities;

/// <summary>
/// Handle to one rule object in a session. Two copies with the same session and id read and write
/// the same stored fields, because nothing but those two values lives in the struct.
/// </summary>
[MessagePackFormatter(typeof(ObjectRule.EntityWireFormatter<,>))]
public struct ObjectRule : IWithObjId, ITransactionObject, IEquatable<ObjectRule>
{
    /// <summary>
    /// Type id passed to CreateObj when a new ObjectRule is made, and the target type in the
    /// checked casts below. It is compared against the id the session has stored for an object,
    /// which GetTypId reads.
    /// </summary>
    public static Guid TypId { get; } = new Guid([0x52, 0x7A, 0x1E, 0x3C, 0x4B, 0x9D, 0x0E, 0x4F, 0x8A, 0x61, 0x2B, 0x7D, 0x5E, 0x9C, 0x0F, 0x14]);

    /// <summary>
    /// Session the object lives in. It is null in a default or parameterless-built value, and such
    /// a handle refers to no object.
    /// </summary>
    private DbSession? ctx;

    public DbSession? DbSession
    {
        readonly get => ctx;
        set => ctx = value;
    }

    /// <summary>
    /// Object id within the session. It stays Guid.Empty until it is assigned.
    /// </summary>
    private Guid objId;

    public Guid ObjId
    {
        readonly get => objId;
        set => objId = value;
    }

    /// <summary>
    /// Leaves the handle detached, with no session and an empty id, the same state as
    /// default(ObjectRule).
    /// </summary>
    public ObjectRule()
    {
        objId = default;
        ctx = null;
    }

    /// <summary>
    /// Creates a new object rather than wrapping an existing one. Every call takes a fresh id from
    /// CreateObj, so calling it twice makes two objects.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public ObjectRule(
        DbSession dbSession
    )
    {
        ctx = null;
        this.DbSession = dbSession;
        // The session must already be set here, since the object is created through it and the
        // returned id becomes this handle's identity.
        ObjId = dbSession.CreateObj(TypId);
    }

    /// <summary>
    /// Date fields go through the shared DateTime helpers, which receive the session and id rather
    /// than this struct, so the stored format is decided there.
    /// </summary>
    public DateTime CreatedAt
    {
        [MethodImpl(AggressiveInlining)]
        get => GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
        [MethodImpl(AggressiveInlining)]
        set => SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
    }

    public DateTime UpdatedAt
    {
        [MethodImpl(AggressiveInlining)]
        get => GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
        [MethodImpl(AggressiveInlining)]
        set => SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
    }

    /// <summary>
    /// Only a getter is exposed, so DisplayName cannot be written through this handle.
    /// </summary>
    public string DisplayName
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
    }

    public string Name
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.Name);
        // Encodes the text with Encoding.Unicode, UTF-16 little-endian at two bytes per code unit,
        // so "Rule" is stored as 8 bytes. A null string makes GetBytes throw ArgumentNullException
        // before the session is reached.
        [MethodImpl(AggressiveInlining)]
        set => DbSession!.SetFldValue(ObjId, Fields.Name, Encoding.Unicode.GetBytes(value));
    }

    public string TargetType
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.TargetType);
        [MethodImpl(AggressiveInlining)]
        set => DbSession!.SetFldValue(ObjId, Fields.TargetType, Encoding.Unicode.GetBytes(value));
    }

    public string Predicate
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.Predicate);
        // Marked readonly because it changes only data held by the session, not ctx or objId, so
        // it can also be called on a readonly ObjectRule value.
        [MethodImpl(AggressiveInlining)]
        readonly set => DbSession!.SetFldValue(ObjId, Fields.Predicate, Encoding.Unicode.GetBytes(value));
    }

    public User UpdatedBy
    {
        [MethodImpl(AggressiveInlining)]
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
        // Passes both this side's field and User.Fields.UpdatedObjs, the matching field on the
        // User side, so the helper is given both ends of the link. Only the id of the given User
        // handle is used.
        [MethodImpl(AggressiveInlining)]
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
    }

    public User CreatedBy
    {
        [MethodImpl(AggressiveInlining)]
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
        [MethodImpl(AggressiveInlining)]
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }

    /// <summary>
    /// Each get builds a new AssocCollection that carries only the session, this id, the Roles
    /// field and the reverse Role.Fields.ObjectRules field.
    /// </summary>
    public AssocCollection<Role> Roles
    {
        [MethodImpl(AggressiveInlining)]
        get => new AssocCollection<Role>(DbSession, ObjId, Fields.Roles, Role.Fields.ObjectRules);
    }

    /// <summary>
    /// Registers a link between this rule and other over Roles and Role.ObjectRules. The id
    /// RegisterLink returns becomes the ObjId of a RoleObjectRulesLink handle on the same session.
    /// </summary>
    public RoleObjectRulesLink RolesLink(Role other) => new()
    {
        DbSession = DbSession,
        ObjId = DbSession!.RegisterLink(ObjId, Fields.Roles, other.ObjId, Role.Fields.ObjectRules)
    };

    /// <summary>
    /// Uses the type id the session records for this object, not the static TypId, so the
    /// definition returned matches the stored type.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public EntityDefinition GetEntityDefinition() => DbSession!.ModelCollection.GetById<EntityDefinition>(GetTypId());

    [MethodImpl(AggressiveInlining)]
    public Guid GetTypId() => DbSession!.GetTypId(ObjId);

    /// <summary>
    /// No type check is made here; the resulting Rule refers to the same object through the same
    /// session and id.
    /// </summary>
    public static implicit operator Rule(ObjectRule value) =>
        new()
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId,
        };

    public static implicit operator RootEntity(ObjectRule value) =>
        new()
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId,
        };

    /// <summary>
    /// Asks IsAssignableFrom whether ObjectRule's TypId accepts the type id stored for value's
    /// object, and throws InvalidCastException when it does not. A Rule whose stored type is
    /// ObjectRule converts, while one stored under an unrelated type throws.
    /// </summary>
    public static explicit operator ObjectRule(Rule value) =>
        IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId))
            ? new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            }
            : throw new InvalidCastException("Cannot cast 'Rule' to 'ObjectRule'");

    /// <summary>
    /// Non-throwing form of the explicit conversion from Rule, using the same IsAssignableFrom
    /// test.
    /// </summary>
    public static bool TryCastFrom(Rule value, out ObjectRule result)
    {
        if (IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId)))
        {
            result = new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
            return true;
        }

        // On failure, result is default: a null session and Guid.Empty, which is a detached
        // handle.
        result = default;
        return false;
    }

    public static explicit operator ObjectRule(RootEntity value) =>
        IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId))
            ? new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            }
            : throw new InvalidCastException("Cannot cast 'RootEntity' to 'ObjectRule'");

    public static bool TryCastFrom(RootEntity value, out ObjectRule result)
    {
        if (IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId)))
        {
            result = new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
            return true;
        }

        result = default;
        return false;
    }

    /// <summary>
    /// Identity equality. The session is compared by reference, since the object? cast keeps any ==
    /// defined on DbSession out of it, and the ids are compared by value. As a result, the same id
    /// in two sessions gives unequal handles.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public static bool operator ==(ObjectRule a, ObjectRule b) =>
        (object?)a.DbSession == b.DbSession && a.ObjId == b.ObjId;

    [MethodImpl(AggressiveInlining)]
    public static bool operator !=(ObjectRule a, ObjectRule b) =>
        (object?)a.DbSession != b.DbSession || a.ObjId != b.ObjId;

    [MethodImpl(AggressiveInlining)]
    public bool Equals(ObjectRule other) => this == other;

    /// <summary>
    /// Only a boxed ObjectRule can be equal. A boxed Rule or RootEntity with the same session and
    /// id returns false.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public override bool Equals(object? obj)
    {
        return obj is ObjectRule value && Equals(value);
    }

    /// <summary>
    /// Hashes the same two values that == compares, so equal handles hash alike.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

    /// <summary>
    /// Prints only the id, so handles from different sessions that share an id print identically.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public override string ToString() => $"{ObjId}";

    /// <summary>
    /// The body is empty, so all reading and writing comes from the EntityFormatter base closed
    /// over ObjectRule. The MessagePackFormatter attribute on the struct names this type with open
    /// generic arguments.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, ObjectRule>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
    }

    /// <summary>
    /// Field ids handed to the session accessors. Each property reads and writes the entry keyed by
    /// one of these.
    /// </summary>
    public static class Fields
    {
        /// <summary>
        /// CreatedAt, UpdatedAt, DisplayName, UpdatedBy and CreatedBy carry the same ids in
        /// Plugin.Fields and ProjectRoot.Fields, so these common fields are addressed alike on all
        /// three types. Changing one here alone would make it a different field from its
        /// counterparts.
        /// </summary>
        public static readonly Guid CreatedAt = new([0xF2, 0x9A, 0xE9, 0x71, 0xCA, 0x1C, 0xF8, 0x4C, 0x83, 0x8B, 0xE0, 0x12, 0x84, 0xF2, 0x43, 0xF0]);
        public static readonly Guid UpdatedAt = new([0x16, 0xEB, 0x49, 0x36, 0x6C, 0xD3, 0x94, 0x49, 0xB0, 0x11, 0xCA, 0x33, 0x46, 0x25, 0xA4, 0x0B]);
        public static readonly Guid DisplayName = new([0x1E, 0x7A, 0x0C, 0x5D, 0x9F, 0x3B, 0x62, 0x4E, 0xA8, 0xD4, 0x91, 0xF2, 0xC6, 0xB7, 0xE0, 0x34]);
        /// <summary>
        /// Name has its own id here, distinct from Plugin.Fields.Name, so the two Name fields are
        /// separate entries.
        /// </summary>
        public static readonly Guid Name = new([0xCC, 0xC1, 0x97, 0x47, 0x44, 0xCD, 0x9B, 0x45, 0x99, 0xB0, 0x3A, 0xFA, 0x52, 0x0A, 0xAB, 0xE2]);
        public static readonly Guid TargetType = new([0xC2, 0x15, 0x45, 0x05, 0xA8, 0x26, 0x61, 0x4E, 0x93, 0x3A, 0x88, 0xD5, 0x72, 0xA2, 0xAF, 0x0A]);
        public static readonly Guid Predicate = new([0xAD, 0x54, 0x8D, 0x78, 0x22, 0xA4, 0xE0, 0x45, 0x89, 0x87, 0x30, 0x8A, 0x85, 0xFF, 0x22, 0xB0]);
        public static readonly Guid UpdatedBy = new([0x86, 0x73, 0x04, 0x3F, 0xB4, 0x0B, 0x41, 0x4A, 0x9E, 0x43, 0xA2, 0xD3, 0xC9, 0x2F, 0x9E, 0x46]);
        public static readonly Guid CreatedBy = new([0xBE, 0xB3, 0xD5, 0xD9, 0x04, 0x21, 0x3C, 0x4B, 0xB8, 0x31, 0xB4, 0x89, 0xBE, 0xBB, 0xAC, 0x9C]);
        /// <summary>
        /// Field used both by the Roles collection and by RolesLink.
        /// </summary>
        public static readonly Guid Roles = new([0x35, 0x67, 0x4E, 0x5A, 0x3E, 0x84, 0x90, 0x42, 0x8A, 0x40, 0x58, 0xB8, 0x4F, 0x7A, 0x3C, 0xF0]);
    }
}

/// <summary>
/// Handle to a plugin object, built like ObjectRule but with text metadata, an optional root Folder
/// and three collections. It converts only to and from RootEntity.
/// </summary>
[MessagePackFormatter(typeof(Plugin.EntityWireFormatter<,>))]
public struct Plugin : IWithObjId, ITransactionObject, IEquatable<Plugin>
{
    public static Guid TypId { get; } = new Guid([0xF4, 0xE6, 0xA9, 0xC3, 0xB7, 0x5D, 0x2A, 0x41, 0x9E, 0x83, 0x2F, 0x4C, 0x7A, 0x05, 0xD9, 0x30]);

    private DbSession? ctx;

    public DbSession? DbSession
    {
        readonly get => ctx;
        set => ctx = value;
    }

    private Guid objId;

    public Guid ObjId
    {
        readonly get => objId;
        set => objId = value;
    }

    /// <summary>
    /// Detached handle; DbSession and ObjId must be assigned before any property reaches the
    /// session.
    /// </summary>
    public Plugin()
    {
        objId = default;
        ctx = null;
    }

    /// <summary>
    /// Same creation path as ObjectRule's session constructor, except the new object is created
    /// under Plugin.TypId.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public Plugin(
        DbSession dbSession
    )
    {
        ctx = null;
        this.DbSession = dbSession;
        ObjId = dbSession.CreateObj(TypId);
    }

    public DateTime CreatedAt
    {
        [MethodImpl(AggressiveInlining)]
        get => GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
        [MethodImpl(AggressiveInlining)]
        set => SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
    }

    public DateTime UpdatedAt
    {
        [MethodImpl(AggressiveInlining)]
        get => GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
        [MethodImpl(AggressiveInlining)]
        set => SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
    }

    public string DisplayName
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
    }

    /// <summary>
    /// A key that uniquely identifies the plugin
    /// </summary>
    public string Key
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.Key);
        [MethodImpl(AggressiveInlining)]
        set => DbSession!.SetFldValue(ObjId, Fields.Key, Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// The C# namespace that generated entity classes will be placed into.
    /// </summary>
    public string GeneratedNamespace
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.GeneratedNamespace);
        [MethodImpl(AggressiveInlining)]
        set => DbSession!.SetFldValue(ObjId, Fields.GeneratedNamespace, Encoding.Unicode.GetBytes(value));
    }

    public string Name
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.Name);
        [MethodImpl(AggressiveInlining)]
        set => DbSession!.SetFldValue(ObjId, Fields.Name, Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// Stored and returned as a plain string; nothing in this struct parses or compares it.
    /// </summary>
    public string Version
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.Version);
        [MethodImpl(AggressiveInlining)]
        set => DbSession!.SetFldValue(ObjId, Fields.Version, Encoding.Unicode.GetBytes(value));
    }

    public string Description
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.Description);
        [MethodImpl(AggressiveInlining)]
        set => DbSession!.SetFldValue(ObjId, Fields.Description, Encoding.Unicode.GetBytes(value));
    }

    public string Author
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.Author);
        [MethodImpl(AggressiveInlining)]
        set => DbSession!.SetFldValue(ObjId, Fields.Author, Encoding.Unicode.GetBytes(value));
    }

    public User UpdatedBy
    {
        [MethodImpl(AggressiveInlining)]
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
        [MethodImpl(AggressiveInlining)]
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
    }

    public User CreatedBy
    {
        [MethodImpl(AggressiveInlining)]
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
        [MethodImpl(AggressiveInlining)]
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }

    /// <summary>
    /// Optional association read with GetNullableAssoc, so a plugin may have no Root and the getter
    /// then returns null.
    /// </summary>
    public Folder? Root
    {
        [MethodImpl(AggressiveInlining)]
        get => GeneratedCodeHelper.GetNullableAssoc<Folder>(DbSession, ObjId, Fields.Root);
        // A null value is sent as Guid.Empty, which is how Root is cleared. Folder.Fields.Plugin
        // is passed as the field on the Folder side.
        [MethodImpl(AggressiveInlining)]
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.Root, value.HasValue ? value.GetValueOrDefault().ObjId : Guid.Empty, Folder.Fields.Plugin);
    }

    /// <summary>
    /// Validators, SaveActions and TestDataGenerators each use their target type's Plugin field as
    /// the reverse side, and each get builds a new collection wrapper.
    /// </summary>
    public AssocCollection<Validator> Validators
    {
        [MethodImpl(AggressiveInlining)]
        get => new AssocCollection<Validator>(DbSession, ObjId, Fields.Validators, Validator.Fields.Plugin);
    }

    public AssocCollection<SaveAction> SaveActions
    {
        [MethodImpl(AggressiveInlining)]
        get => new AssocCollection<SaveAction>(DbSession, ObjId, Fields.SaveActions, SaveAction.Fields.Plugin);
    }

    public AssocCollection<TestDataGenerator> TestDataGenerators
    {
        [MethodImpl(AggressiveInlining)]
        get => new AssocCollection<TestDataGenerator>(DbSession, ObjId, Fields.TestDataGenerators, TestDataGenerator.Fields.Plugin);
    }

    /// <summary>
    /// Like ObjectRule's version, this resolves the definition from the stored type id through the
    /// session's ModelCollection.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public EntityDefinition GetEntityDefinition() => DbSession!.ModelCollection.GetById<EntityDefinition>(GetTypId());

    [MethodImpl(AggressiveInlining)]
    public Guid GetTypId() => DbSession!.GetTypId(ObjId);

    /// <summary>
    /// RootEntity is the only widening conversion Plugin defines, and it copies the pair unchecked.
    /// </summary>
    public static implicit operator RootEntity(Plugin value) =>
        new()
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId,
        };

    /// <summary>
    /// Checked narrowing from RootEntity that throws InvalidCastException when the stored type is
    /// not assignable to Plugin.TypId.
    /// </summary>
    public static explicit operator Plugin(RootEntity value) =>
        IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId))
            ? new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            }
            : throw new InvalidCastException("Cannot cast 'RootEntity' to 'Plugin'");

    /// <summary>
    /// Returns false instead of throwing, using the same IsAssignableFrom test as the explicit
    /// conversion.
    /// </summary>
    public static bool TryCastFrom(RootEntity value, out Plugin result)
    {
        if (IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId)))
        {
            result = new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
            return true;
        }

        // A failed cast leaves result detached, so callers must test the return value rather than
        // rely on the handle.
        result = default;
        return false;
    }

    /// <summary>
    /// Compares session by reference and id by value, so the same id in another session is not
    /// equal.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public static bool operator ==(Plugin a, Plugin b) =>
        (object?)a.DbSession == b.DbSession && a.ObjId == b.ObjId;

    [MethodImpl(AggressiveInlining)]
    public static bool operator !=(Plugin a, Plugin b) =>
        (object?)a.DbSession != b.DbSession || a.ObjId != b.ObjId;

    [MethodImpl(AggressiveInlining)]
    public bool Equals(Plugin other) => this == other;

    [MethodImpl(AggressiveInlining)]
    public override bool Equals(object? obj)
    {
        return obj is Plugin value && Equals(value);
    }

    /// <summary>
    /// Combines exactly the values == compares, keeping hashing consistent with equality.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

    [MethodImpl(AggressiveInlining)]
    public override string ToString() => $"{ObjId}";

    /// <summary>
    /// Empty subclass, so serialization behavior comes entirely from EntityFormatter for Plugin.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, Plugin>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
    }

    /// <summary>
    /// Field ids for Plugin. The three audit fields, UpdatedBy and CreatedBy match the ids used in
    /// the other two Fields classes.
    /// </summary>
    public static class Fields
    {
        public static readonly Guid CreatedAt = new([0xF2, 0x9A, 0xE9, 0x71, 0xCA, 0x1C, 0xF8, 0x4C, 0x83, 0x8B, 0xE0, 0x12, 0x84, 0xF2, 0x43, 0xF0]);
        public static readonly Guid UpdatedAt = new([0x16, 0xEB, 0x49, 0x36, 0x6C, 0xD3, 0x94, 0x49, 0xB0, 0x11, 0xCA, 0x33, 0x46, 0x25, 0xA4, 0x0B]);
        public static readonly Guid DisplayName = new([0x1E, 0x7A, 0x0C, 0x5D, 0x9F, 0x3B, 0x62, 0x4E, 0xA8, 0xD4, 0x91, 0xF2, 0xC6, 0xB7, 0xE0, 0x34]);
        /// <summary>
        /// A key that uniquely identifies the plugin
        /// </summary>
        public static readonly Guid Key = new([0xF4, 0xE6, 0xA9, 0xC3, 0xB7, 0x5D, 0x2A, 0x41, 0x9E, 0x83, 0x2F, 0x4C, 0x7A, 0x05, 0xD9, 0x31]);
        /// <summary>
        /// The C# namespace that generated entity classes will be placed into.
        /// </summary>
        public static readonly Guid GeneratedNamespace = new([0xF4, 0xE6, 0xA9, 0xC3, 0xB7, 0x5D, 0x2A, 0x41, 0x9E, 0x83, 0x2F, 0x4C, 0x7A, 0x05, 0xD9, 0x32]);
        /// <summary>
        /// Name, Version, Description and Author, like Key and GeneratedNamespace, share their
        /// first fifteen bytes with Plugin.TypId and differ only in the last byte. This keeps each
        /// id distinct from TypId and from the others.
        /// </summary>
        public static readonly Guid Name = new([0xF4, 0xE6, 0xA9, 0xC3, 0xB7, 0x5D, 0x2A, 0x41, 0x9E, 0x83, 0x2F, 0x4C, 0x7A, 0x05, 0xD9, 0x33]);
        public static readonly Guid Version = new([0xF4, 0xE6, 0xA9, 0xC3, 0xB7, 0x5D, 0x2A, 0x41, 0x9E, 0x83, 0x2F, 0x4C, 0x7A, 0x05, 0xD9, 0x34]);
        public static readonly Guid Description = new([0xF4, 0xE6, 0xA9, 0xC3, 0xB7, 0x5D, 0x2A, 0x41, 0x9E, 0x83, 0x2F, 0x4C, 0x7A, 0x05, 0xD9, 0x35]);
        public static readonly Guid Author = new([0xF4, 0xE6, 0xA9, 0xC3, 0xB7, 0x5D, 0x2A, 0x41, 0x9E, 0x83, 0x2F, 0x4C, 0x7A, 0x05, 0xD9, 0x36]);
        public static readonly Guid UpdatedBy = new([0x86, 0x73, 0x04, 0x3F, 0xB4, 0x0B, 0x41, 0x4A, 0x9E, 0x43, 0xA2, 0xD3, 0xC9, 0x2F, 0x9E, 0x46]);
        public static readonly Guid CreatedBy = new([0xBE, 0xB3, 0xD5, 0xD9, 0x04, 0x21, 0x3C, 0x4B, 0xB8, 0x31, 0xB4, 0x89, 0xBE, 0xBB, 0xAC, 0x9C]);
        /// <summary>
        /// Key under which Root's single, nullable association is read and written.
        /// </summary>
        public static readonly Guid Root = new([0x27, 0x1C, 0xDC, 0xF6, 0x0A, 0x8E, 0x5D, 0x44, 0x8B, 0x16, 0x5C, 0x7F, 0xAD, 0x38, 0xFC, 0x61]);
        public static readonly Guid Validators = new([0x41, 0xF8, 0x55, 0x3A, 0x9B, 0x03, 0x5E, 0x49, 0x8D, 0xD9, 0xE6, 0x48, 0x78, 0xE9, 0x4D, 0x5E]);
        public static readonly Guid SaveActions = new([0x1E, 0xBC, 0x62, 0xA8, 0x34, 0x70, 0x7C, 0x4E, 0xA6, 0xB2, 0x85, 0x36, 0x06, 0x7B, 0xC8, 0x6D]);
        public static readonly Guid TestDataGenerators = new([0x7D, 0x9E, 0xFF, 0x22, 0x4E, 0x22, 0x04, 0x47, 0xA6, 0x17, 0x16, 0x26, 0x43, 0x26, 0x92, 0x42]);
    }
}

/// <summary>
/// Handle to a project root object with the shared audit fields and a Navigation collection. Like
/// Plugin, it converts only to and from RootEntity.
/// </summary>
[MessagePackFormatter(typeof(ProjectRoot.EntityWireFormatter<,>))]
public struct ProjectRoot : IWithObjId, ITransactionObject, IEquatable<ProjectRoot>
{
    public static Guid TypId { get; } = new Guid([0xF2, 0xA8, 0x71, 0xF9, 0x3C, 0x9D, 0xF7, 0x4A, 0x93, 0x9F, 0x33, 0x8B, 0x01, 0x9B, 0xE1, 0xC2]);

    private DbSession? ctx;

    public DbSession? DbSession
    {
        readonly get => ctx;
        set => ctx = value;
    }

    private Guid objId;

    public Guid ObjId
    {
        readonly get => objId;
        set => objId = value;
    }

    /// <summary>
    /// Detached handle with a null session and an empty id.
    /// </summary>
    public ProjectRoot()
    {
        objId = default;
        ctx = null;
    }

    /// <summary>
    /// Creates a new object under ProjectRoot.TypId in the given session and keeps its id.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public ProjectRoot(
        DbSession dbSession
    )
    {
        ctx = null;
        this.DbSession = dbSession;
        ObjId = dbSession.CreateObj(TypId);
    }

    public DateTime CreatedAt
    {
        [MethodImpl(AggressiveInlining)]
        get => GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
        [MethodImpl(AggressiveInlining)]
        set => SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
    }

    public DateTime UpdatedAt
    {
        [MethodImpl(AggressiveInlining)]
        get => GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
        [MethodImpl(AggressiveInlining)]
        set => SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
    }

    /// <summary>
    /// Read-only through this handle; there is no setter for DisplayName.
    /// </summary>
    public string DisplayName
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
    }

    /// <summary>
    /// Read with GetAssoc rather than GetNullableAssoc, so the property type is a non-nullable
    /// User.
    /// </summary>
    public User UpdatedBy
    {
        [MethodImpl(AggressiveInlining)]
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
        [MethodImpl(AggressiveInlining)]
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
    }

    public User CreatedBy
    {
        [MethodImpl(AggressiveInlining)]
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
        [MethodImpl(AggressiveInlining)]
        set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }

    /// <summary>
    /// Navigation links use NavigationEntry.Fields.NavigationOf as the reverse field, and a new
    /// wrapper is returned on each get.
    /// </summary>
    public AssocCollection<NavigationEntry> Navigation
    {
        [MethodImpl(AggressiveInlining)]
        get => new AssocCollection<NavigationEntry>(DbSession, ObjId, Fields.Navigation, NavigationEntry.Fields.NavigationOf);
    }

    /// <summary>
    /// The lookup uses the stored type id, not ProjectRoot.TypId.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public EntityDefinition GetEntityDefinition() => DbSession!.ModelCollection.GetById<EntityDefinition>(GetTypId());

    [MethodImpl(AggressiveInlining)]
    public Guid GetTypId() => DbSession!.GetTypId(ObjId);

    /// <summary>
    /// Unchecked widening; the RootEntity shares this handle's session and id.
    /// </summary>
    public static implicit operator RootEntity(ProjectRoot value) =>
        new()
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId,
        };

    /// <summary>
    /// Throws InvalidCastException when the session's stored type for the object is not assignable
    /// to ProjectRoot.
    /// </summary>
    public static explicit operator ProjectRoot(RootEntity value) =>
        IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId))
            ? new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            }
            : throw new InvalidCastException("Cannot cast 'RootEntity' to 'ProjectRoot'");

    /// <summary>
    /// Same test as the explicit conversion, but it reports failure through the return value.
    /// </summary>
    public static bool TryCastFrom(RootEntity value, out ProjectRoot result)
    {
        if (IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId)))
        {
            result = new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
            return true;
        }

        // On failure, result is set to a detached default handle.
        result = default;
        return false;
    }

    /// <summary>
    /// Identity comparison by session reference and id, matching the other two types.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public static bool operator ==(ProjectRoot a, ProjectRoot b) =>
        (object?)a.DbSession == b.DbSession && a.ObjId == b.ObjId;

    [MethodImpl(AggressiveInlining)]
    public static bool operator !=(ProjectRoot a, ProjectRoot b) =>
        (object?)a.DbSession != b.DbSession || a.ObjId != b.ObjId;

    [MethodImpl(AggressiveInlining)]
    public bool Equals(ProjectRoot other) => this == other;

    [MethodImpl(AggressiveInlining)]
    public override bool Equals(object? obj)
    {
        return obj is ProjectRoot value && Equals(value);
    }

    /// <summary>
    /// Uses the same two values as equality, so equal handles give the same hash.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

    [MethodImpl(AggressiveInlining)]
    public override string ToString() => $"{ObjId}";

    /// <summary>
    /// Serialization for ProjectRoot is inherited unchanged from EntityFormatter.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, ProjectRoot>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
    }

    /// <summary>
    /// Field ids for ProjectRoot's properties.
    /// </summary>
    public static class Fields
    {
        public static readonly Guid CreatedAt = new([0xF2, 0x9A, 0xE9, 0x71, 0xCA, 0x1C, 0xF8, 0x4C, 0x83, 0x8B, 0xE0, 0x12, 0x84, 0xF2, 0x43, 0xF0]);
        public static readonly Guid UpdatedAt = new([0x16, 0xEB, 0x49, 0x36, 0x6C, 0xD3, 0x94, 0x49, 0xB0, 0x11, 0xCA, 0x33, 0x46, 0x25, 0xA4, 0x0B]);
        public static readonly Guid DisplayName = new([0x1E, 0x7A, 0x0C, 0x5D, 0x9F, 0x3B, 0x62, 0x4E, 0xA8, 0xD4, 0x91, 0xF2, 0xC6, 0xB7, 0xE0, 0x34]);
        public static readonly Guid UpdatedBy = new([0x86, 0x73, 0x04, 0x3F, 0xB4, 0x0B, 0x41, 0x4A, 0x9E, 0x43, 0xA2, 0xD3, 0xC9, 0x2F, 0x9E, 0x46]);
        public static readonly Guid CreatedBy = new([0xBE, 0xB3, 0xD5, 0xD9, 0x04, 0x21, 0x3C, 0x4B, 0xB8, 0x31, 0xB4, 0x89, 0xBE, 0xBB, 0xAC, 0x9C]);
        /// <summary>
        /// Navigation is the only id specific to ProjectRoot; the other five are shared with
        /// ObjectRule and Plugin.
        /// </summary>
        public static readonly Guid Navigation = new([0xB8, 0xC7, 0x50, 0xC4, 0x70, 0xCC, 0x83, 0x4D, 0x98, 0x56, 0x89, 0xF2, 0xF9, 0x72, 0x1C, 0x80]);
    }
}
