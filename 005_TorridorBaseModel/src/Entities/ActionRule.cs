/*
 * A struct handle to one ActionRule record, pairing a DbSession with an object id. The struct
 * holds no field values. Each property reads or writes that record's field through the session by
 * the fixed ids in Fields, so copies of a handle all see and change the same record. The session
 * constructor creates a new record. Conversions to Rule and RootEntity only rewrap the same
 * session and id. Conversions back check the record's stored type id first. Equality means the
 * same session object and the same id.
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
/// Serialization goes through the nested formatter, which adds nothing to EntityFormatter's
/// behaviour for this type.
/// </summary>
[MessagePackFormatter(typeof(ActionRule.EntityWireFormatter<,>))]
public struct ActionRule : IWithObjId, ITransactionObject, IEquatable<ActionRule>
{
    /// <summary>
    /// Identifies this record type in the store; the constructor passes it to CreateObj, and casts
    /// compare a record's stored type id against it, so changing it orphans every existing
    /// ActionRule record.
    /// </summary>
    public static Guid TypId { get; } = new Guid([0xF1, 0x72, 0xE7, 0xF5, 0x8E, 0xD4, 0xD3, 0x4F, 0x82, 0x55, 0x51, 0x53, 0x02, 0x29, 0x80, 0x3C]);

    /// <summary>
    /// The session every accessor goes through; it must be set before any field is read or written.
    /// </summary>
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
    /// Leaves a handle with no session and an empty id; it refers to no record until both are set.
    /// </summary>
    public ActionRule()
    {
        objId = default;
        ctx = null;
    }

    [MethodImpl(AggressiveInlining)]
    public ActionRule(
        DbSession dbSession
    )
    {
        ctx = null;
        this.DbSession = dbSession;
        // Creates a new record of this type in the session and binds the handle to it; each call
        // makes a separate record.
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
    /// There is no setter, so this value is only read from the store, never written through this
    /// handle.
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
        [MethodImpl(AggressiveInlining)]
        set => DbSession!.SetFldValue(ObjId, Fields.Name, Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// The command the rule grants, by its key, or "*" for every command that is not restricted.
    /// </summary>
    public string Command
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.Command);
        // Marked readonly because it changes only the stored record, not this struct's fields, so
        // it can be called on a readonly copy.
        [MethodImpl(AggressiveInlining)]
        readonly set => DbSession!.SetFldValue(ObjId, Fields.Command, Encoding.Unicode.GetBytes(value));
    }

    public string Predicate
    {
        [MethodImpl(AggressiveInlining)]
        get => GetStringFldValue(DbSession, ObjId, Fields.Predicate);
        [MethodImpl(AggressiveInlining)]
        readonly set => DbSession!.SetFldValue(ObjId, Fields.Predicate, Encoding.Unicode.GetBytes(value));
    }

    public User UpdatedBy
    {
        [MethodImpl(AggressiveInlining)]
        get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
        // Stores the user's id and names User.Fields.UpdatedObjs as the user-side field of this
        // association.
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
    /// A new collection view is built on each read, bound to this record and to the Role-side field
    /// ActionRules that mirrors it.
    /// </summary>
    public AssocCollection<Role> Roles
    {
        [MethodImpl(AggressiveInlining)]
        get => new AssocCollection<Role>(DbSession, ObjId, Fields.Roles, Role.Fields.ActionRules);
    }

    /// <summary>
    /// Uses the type id stored for the record, read through GetTypId, rather than the static TypId.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public EntityDefinition GetEntityDefinition() => DbSession!.ModelCollection.GetById<EntityDefinition>(GetTypId());

    [MethodImpl(AggressiveInlining)]
    public Guid GetTypId() => DbSession!.GetTypId(ObjId);

    /// <summary>
    /// Widening to Rule or RootEntity copies only the session and id, with no type check.
    /// </summary>
    public static implicit operator Rule(ActionRule value) =>
        new()
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId,
        };

    public static implicit operator RootEntity(ActionRule value) =>
        new()
        {
            DbSession = value.DbSession,
            ObjId = value.ObjId,
        };

    /// <summary>
    /// Narrowing succeeds only when TypId is assignable from the record's stored type id; otherwise
    /// it throws InvalidCastException.
    /// </summary>
    public static explicit operator ActionRule(Rule value) =>
        IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId))
            ? new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            }
            : throw new InvalidCastException("Cannot cast 'Rule' to 'ActionRule'");

    /// <summary>
    /// Makes the same check as the explicit cast, but returns false with a default handle instead
    /// of throwing.
    /// </summary>
    public static bool TryCastFrom(Rule value, out ActionRule result)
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
    /// RootEntity is narrowed with the same stored-type check as Rule.
    /// </summary>
    public static explicit operator ActionRule(RootEntity value) =>
        IsAssignableFrom(value.DbSession, TypId, value.DbSession.GetTypId(value.ObjId))
            ? new()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            }
            : throw new InvalidCastException("Cannot cast 'RootEntity' to 'ActionRule'");

    public static bool TryCastFrom(RootEntity value, out ActionRule result)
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
    /// The object cast makes the session comparison by reference; two default handles, each with a
    /// null session and an empty id, compare equal.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public static bool operator ==(ActionRule a, ActionRule b) =>
        (object?)a.DbSession == b.DbSession && a.ObjId == b.ObjId;

    [MethodImpl(AggressiveInlining)]
    public static bool operator !=(ActionRule a, ActionRule b) =>
        (object?)a.DbSession != b.DbSession || a.ObjId != b.ObjId;

    [MethodImpl(AggressiveInlining)]
    public bool Equals(ActionRule other) => this == other;

    [MethodImpl(AggressiveInlining)]
    public override bool Equals(object? obj)
    {
        return obj is ActionRule value && Equals(value);
    }

    /// <summary>
    /// Hashes the same two values that == compares, so equal handles hash alike.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

    /// <summary>
    /// Prints only the id, so handles with the same id in different sessions look alike.
    /// </summary>
    [MethodImpl(AggressiveInlining)]
    public override string ToString() => $"{ObjId}";

    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, ActionRule>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct
    {
    }

    /// <summary>
    /// The field ids the accessors pass to the session; changing one points its accessor at a
    /// different stored field.
    /// </summary>
    public static class Fields
    {
        public static readonly Guid CreatedAt = new([0xF2, 0x9A, 0xE9, 0x71, 0xCA, 0x1C, 0xF8, 0x4C, 0x83, 0x8B, 0xE0, 0x12, 0x84, 0xF2, 0x43, 0xF0]);
        public static readonly Guid UpdatedAt = new([0x16, 0xEB, 0x49, 0x36, 0x6C, 0xD3, 0x94, 0x49, 0xB0, 0x11, 0xCA, 0x33, 0x46, 0x25, 0xA4, 0x0B]);
        public static readonly Guid DisplayName = new([0x1E, 0x7A, 0x0C, 0x5D, 0x9F, 0x3B, 0x62, 0x4E, 0xA8, 0xD4, 0x91, 0xF2, 0xC6, 0xB7, 0xE0, 0x34]);
        public static readonly Guid Name = new([0xCC, 0xC1, 0x97, 0x47, 0x44, 0xCD, 0x9B, 0x45, 0x99, 0xB0, 0x3A, 0xFA, 0x52, 0x0A, 0xAB, 0xE2]);
        public static readonly Guid Command = new([0xE0, 0xEB, 0x71, 0x5F, 0xA2, 0x61, 0x0E, 0x48, 0xA1, 0xE2, 0x4A, 0x45, 0x8A, 0x5C, 0xCB, 0x50]);
        public static readonly Guid Predicate = new([0x85, 0x34, 0xB3, 0xE6, 0xA7, 0xDC, 0xBF, 0x40, 0xA5, 0xE6, 0xDF, 0xDA, 0x00, 0xA5, 0x77, 0x57]);
        public static readonly Guid UpdatedBy = new([0x86, 0x73, 0x04, 0x3F, 0xB4, 0x0B, 0x41, 0x4A, 0x9E, 0x43, 0xA2, 0xD3, 0xC9, 0x2F, 0x9E, 0x46]);
        public static readonly Guid CreatedBy = new([0xBE, 0xB3, 0xD5, 0xD9, 0x04, 0x21, 0x3C, 0x4B, 0xB8, 0x31, 0xB4, 0x89, 0xBE, 0xBB, 0xAC, 0x9C]);
        public static readonly Guid Roles = new([0xB2, 0xD7, 0xC8, 0x1B, 0x1B, 0x76, 0xB6, 0x4D, 0x83, 0x5E, 0x04, 0xFD, 0xCD, 0x9B, 0xFA, 0x6E]);
    }
}
