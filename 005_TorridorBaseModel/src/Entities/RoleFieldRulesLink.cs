/*
 * RoleFieldRulesLink is a handle onto a link object that joins a Role to a FieldRule inside a
 * DbSession. Such a handle comes either from Role.FieldRulesLink or from the static Of factory,
 * both of which call RegisterLink. The link carries its own timestamps, audit users and a
 * Guid-backed access level, all read and written through the session by field id. Conversions to
 * and from RootEntity, and equality, follow the same handle rules as the entity types.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Immutable;
using SerializerFoundation;
using MessagePack;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Serialization;
using Torridor.Diagnostics;

using static Torridor.BaseModel.Values.BuiltInValueAccessors;
using static Torridor.BaseModel.Values.BuiltInValueCalls;

namespace Torridor.BaseModel.Entities
{
  /// <summary>
  /// Sends MessagePack serialization through the nested formatter for this link type.
  /// </summary>
  [MessagePackFormatter(typeof(RoleFieldRulesLink.EntityWireFormatter<,>))]
  public struct RoleFieldRulesLink: IWithObjId, ITransactionObject, IEquatable<RoleFieldRulesLink>
  {
    public DbSession DbSession { get; set; }
    public Guid ObjId { get; set; }

    /// <summary>
    /// Static type id that both narrowing casts check the stored type against.
    /// </summary>
    public static Guid TypId { get; } = new Guid(new byte[] { 209, 9, 209, 146, 73, 8, 113, 92, 166, 24, 143, 226, 6, 177, 190, 16 });
    /// <summary>
    /// Calls RegisterLink on the source's session. The first field id has the same bytes as
    /// Role.Fields.FieldRules, which is what Role.FieldRulesLink passes. The target's own DbSession
    /// is never read. The constraints only require IWithObjId and ITransactionObject, so nothing
    /// here checks that the source is a Role.
    /// </summary>
    public static RoleFieldRulesLink Of<TSource, TTarget>(TSource source, TTarget target) where TSource: ITransactionObject, IWithObjId where TTarget: ITransactionObject, IWithObjId => new RoleFieldRulesLink {
      DbSession = source.DbSession,
      ObjId = source.DbSession.RegisterLink(source.ObjId, new Guid(new byte[] { 118, 242, 252, 42, 241, 133, 92, 70, 183, 118, 112, 194, 74, 22, 186, 29 }), target.ObjId, new Guid(new byte[] { 19, 20, 91, 127, 85, 50, 171, 72, 189, 170, 51, 56, 134, 161, 206, 30 })),
    };

    /// <summary>
    /// Level is the only id not shared with Role; the other ids repeat Role's byte sequences.
    /// </summary>
    public static class Fields
    {
      public static readonly Guid CreatedAt = new Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });
      public static readonly Guid UpdatedAt = new Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });
      public static readonly Guid DisplayName = new Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });
      public static readonly Guid Level = new Guid(new byte[] { 90, 157, 90, 165, 113, 121, 8, 74, 166, 191, 122, 126, 238, 59, 188, 113 });
      public static readonly Guid UpdatedBy = new Guid(new byte[] { 134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70 });  // User
      public static readonly Guid CreatedBy = new Guid(new byte[] { 190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156 });  // User
    }

    /// <summary>
    /// Closes EntityFormatter over this link struct. Both buffer type arguments must be structs and
    /// may be ref structs.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>: EntityFormatter<TWriteBuffer, TReadBuffer, RoleFieldRulesLink>
      where TWriteBuffer: struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer: struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
      public EntityWireFormatter() { }
    }


    /// <summary>
    /// Leaves both properties unset; Of and the casts fill them through object initialisers.
    /// </summary>
    public RoleFieldRulesLink() { }

    public DateTime CreatedAt
    {
      get => GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
      set => SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
    }

    public DateTime UpdatedAt
    {
      get => GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
      set => SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
    }

    /// <summary>
    /// Only a getter is declared, so DisplayName cannot be written through this handle.
    /// </summary>
    public string DisplayName => GetStringFldValue(DbSession, ObjId, Fields.DisplayName);

    /// <summary>
    /// The session holds the level as a Guid. The getter wraps that Guid in LevelEnum, and the
    /// setter writes back value.Id.
    /// </summary>
    public LevelEnum Level
    {
      get => new LevelEnum(GetEnumFldValue(DbSession, ObjId, Fields.Level));
      readonly set => SetEnumFldValue(DbSession, ObjId, Fields.Level, value.Id);
    }
    /// <summary>
    /// Guid-backed enumeration with two named values, Read and Edit. Equality and hashing look only
    /// at Id, so a LevelEnum built from the same Guid equals the named member.
    /// </summary>
    public struct LevelEnum: IEquatable<LevelEnum>
    {
      public Guid Id;
      public LevelEnum(Guid id) { Id = id; }
      public static readonly LevelEnum Read = new LevelEnum(new Guid(new byte[] { 182, 204, 241, 66, 134, 17, 127, 76, 143, 103, 201, 74, 196, 202, 35, 209 }));
      public static readonly LevelEnum Edit = new LevelEnum(new Guid(new byte[] { 110, 121, 138, 14, 229, 70, 54, 79, 142, 113, 70, 195, 7, 85, 80, 246 }));
      public static bool operator ==(LevelEnum a, LevelEnum b) => a.Id == b.Id;
      public static bool operator !=(LevelEnum a, LevelEnum b) => a.Id != b.Id;
      public bool Equals(LevelEnum other) => this == other;
      public override bool Equals(object? obj) => obj is LevelEnum other && Equals(other);
      public override int GetHashCode() => Id.GetHashCode();
    }

    public User UpdatedBy
    {
      get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
      // Passes User.Fields.UpdatedObjs with the user's id, so the helper gets both ends of the
      // association. CreatedBy uses CreatedObjs the same way.
      set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
    }

    public User CreatedBy
    {
      get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
      set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }

    public EntityDefinition GetEntityDefinition()
    {
      // Resolves the type id stored for this object and looks up its EntityDefinition in the
      // session's model collection.
      return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
    }

    public Guid GetTypId()
    {
      return DbSession.GetTypId(ObjId);
    }


    public static implicit operator RootEntity(RoleFieldRulesLink value)
    {
      return new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static explicit operator RoleFieldRulesLink(RootEntity value)
    {
      // Throws InvalidCastException when the stored type id is not accepted for this link's TypId.
      // A null DbSession throws NullReferenceException before the check.
      var otherTypId = value.DbSession.GetTypId(value.ObjId);
      if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, otherTypId))
        throw new InvalidCastException("Cannot cast 'RootEntity' to 'RoleFieldRulesLink'");

      return new RoleFieldRulesLink { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static bool TryCastFrom(RootEntity value, out RoleFieldRulesLink result)
    {
      // Returns false with result set to default instead of throwing when the type check fails.
      var otherTypId = value.DbSession.GetTypId(value.ObjId);
      if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, otherTypId))
      {
        result = default(RoleFieldRulesLink);
        return false;
      }

      result = new RoleFieldRulesLink { DbSession = value.DbSession, ObjId = value.ObjId };
      return true;
    }

    /// <summary>
    /// Equal only for the same DbSession instance and ObjId. The hash combines the same two values,
    /// so it stays consistent with ==.
    /// </summary>
    public static bool operator ==(RoleFieldRulesLink a, RoleFieldRulesLink b) => ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;
    public static bool operator !=(RoleFieldRulesLink a, RoleFieldRulesLink b) => !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;
    public bool Equals(RoleFieldRulesLink other) => this == other;
    public override bool Equals(object? obj) => obj is RoleFieldRulesLink other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);
    public override string ToString() => ObjId.ToString();
  }
}
