/*
 * RoleObjectRulesLink is a handle onto a link object that joins a Role to an ObjectRule in a
 * DbSession. It is created by Role.ObjectRulesLink or by the static Of factory through
 * RegisterLink. Its timestamps, audit users and three-valued access level are read and written
 * through the session by field id. RootEntity conversions keep the session and id and check the
 * stored type before narrowing. Equality needs the same session instance and id.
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
  /// Sends MessagePack serialization through the nested formatter.
  /// </summary>
  [MessagePackFormatter(typeof(RoleObjectRulesLink.EntityWireFormatter<,>))]
  public struct RoleObjectRulesLink: IWithObjId, ITransactionObject, IEquatable<RoleObjectRulesLink>
  {
    public DbSession DbSession { get; set; }
    public Guid ObjId { get; set; }

    /// <summary>
    /// Static type id that the explicit cast and TryCastFrom compare with the stored type.
    /// </summary>
    public static Guid TypId { get; } = new Guid(new byte[] { 104, 51, 234, 241, 77, 197, 123, 93, 177, 155, 61, 137, 51, 217, 56, 43 });
    /// <summary>
    /// Registers the link on the source's session. The first field id has the same bytes as
    /// Role.Fields.ObjectRules, matching Role.ObjectRulesLink. The target is used only for its
    /// ObjId. Any IWithObjId type satisfies the constraints, so the source is not checked to be a
    /// Role.
    /// </summary>
    public static RoleObjectRulesLink Of<TSource, TTarget>(TSource source, TTarget target) where TSource: ITransactionObject, IWithObjId where TTarget: ITransactionObject, IWithObjId => new RoleObjectRulesLink {
      DbSession = source.DbSession,
      ObjId = source.DbSession.RegisterLink(source.ObjId, new Guid(new byte[] { 66, 123, 160, 149, 92, 196, 114, 72, 151, 139, 1, 156, 37, 235, 174, 1 }), target.ObjId, new Guid(new byte[] { 53, 103, 78, 90, 62, 132, 144, 66, 138, 64, 88, 184, 79, 122, 60, 240 })),
    };

    /// <summary>
    /// Every id but Level repeats the byte sequence of the same-named field on Role. Level has its
    /// own id, distinct from the Level id on RoleFieldRulesLink.
    /// </summary>
    public static class Fields
    {
      public static readonly Guid CreatedAt = new Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });
      public static readonly Guid UpdatedAt = new Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });
      public static readonly Guid DisplayName = new Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });
      public static readonly Guid Level = new Guid(new byte[] { 74, 66, 158, 229, 236, 113, 36, 67, 185, 89, 196, 246, 56, 29, 158, 155 });
      public static readonly Guid UpdatedBy = new Guid(new byte[] { 134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70 });  // User
      public static readonly Guid CreatedBy = new Guid(new byte[] { 190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156 });  // User
    }

    /// <summary>
    /// Closes EntityFormatter over this link struct; the buffer types must be structs and may be
    /// ref structs.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>: EntityFormatter<TWriteBuffer, TReadBuffer, RoleObjectRulesLink>
      where TWriteBuffer: struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer: struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
      public EntityWireFormatter() { }
    }


    /// <summary>
    /// Leaves DbSession null and ObjId empty until an initialiser sets them.
    /// </summary>
    public RoleObjectRulesLink() { }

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
    /// Only a getter is declared for DisplayName.
    /// </summary>
    public string DisplayName => GetStringFldValue(DbSession, ObjId, Fields.DisplayName);

    /// <summary>
    /// Stored as a Guid in the session. The getter wraps it in LevelEnum, and the setter stores
    /// value.Id.
    /// </summary>
    public LevelEnum Level
    {
      get => new LevelEnum(GetEnumFldValue(DbSession, ObjId, Fields.Level));
      set => SetEnumFldValue(DbSession, ObjId, Fields.Level, value.Id);
    }
    /// <summary>
    /// Guid-backed enumeration with three named values: Read, Edit and Full. Comparison and hashing
    /// use only Id, so the Guid alone decides which named level a value matches.
    /// </summary>
    public struct LevelEnum: IEquatable<LevelEnum>
    {
      public Guid Id;
      public LevelEnum(Guid id) { Id = id; }
      /// <summary>
      /// These Guids differ from the Read and Edit ids on RoleFieldRulesLink.LevelEnum, so levels
      /// from the two link types never compare equal by Id.
      /// </summary>
      public static readonly LevelEnum Read = new LevelEnum(new Guid(new byte[] { 147, 42, 43, 177, 162, 251, 164, 64, 135, 184, 204, 117, 122, 0, 214, 165 }));
      public static readonly LevelEnum Edit = new LevelEnum(new Guid(new byte[] { 162, 210, 83, 172, 104, 36, 111, 65, 154, 184, 1, 105, 244, 245, 103, 92 }));
      public static readonly LevelEnum Full = new LevelEnum(new Guid(new byte[] { 242, 3, 103, 234, 87, 254, 253, 75, 179, 132, 22, 21, 118, 172, 85, 148 }));
      public static bool operator ==(LevelEnum a, LevelEnum b) => a.Id == b.Id;
      public static bool operator !=(LevelEnum a, LevelEnum b) => a.Id != b.Id;
      public bool Equals(LevelEnum other) => this == other;
      public override bool Equals(object? obj) => obj is LevelEnum other && Equals(other);
      public override int GetHashCode() => Id.GetHashCode();
    }

    public User UpdatedBy
    {
      get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
      // Writes the user's id and passes User.Fields.UpdatedObjs so the helper has both ends of the
      // association. CreatedBy below uses CreatedObjs.
      set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
    }

    public User CreatedBy
    {
      get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
      set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }

    public EntityDefinition GetEntityDefinition()
    {
      // Uses the stored type id from GetTypId, not the static TypId, to find the definition in the
      // model collection.
      return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
    }

    public Guid GetTypId()
    {
      return DbSession.GetTypId(ObjId);
    }


    public static implicit operator RootEntity(RoleObjectRulesLink value)
    {
      return new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static explicit operator RoleObjectRulesLink(RootEntity value)
    {
      // Reads the stored type id and throws InvalidCastException if IsAssignableFrom rejects it
      // for this TypId. A null DbSession fails with NullReferenceException first.
      var otherTypId = value.DbSession.GetTypId(value.ObjId);
      if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, otherTypId))
        throw new InvalidCastException("Cannot cast 'RootEntity' to 'RoleObjectRulesLink'");

      return new RoleObjectRulesLink { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static bool TryCastFrom(RootEntity value, out RoleObjectRulesLink result)
    {
      // Same check as the explicit cast; on failure it returns false and sets result to default.
      var otherTypId = value.DbSession.GetTypId(value.ObjId);
      if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, otherTypId))
      {
        result = default(RoleObjectRulesLink);
        return false;
      }

      result = new RoleObjectRulesLink { DbSession = value.DbSession, ObjId = value.ObjId };
      return true;
    }

    /// <summary>
    /// Needs the same DbSession instance and ObjId; the same id under another session is unequal.
    /// </summary>
    public static bool operator ==(RoleObjectRulesLink a, RoleObjectRulesLink b) => ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;
    public static bool operator !=(RoleObjectRulesLink a, RoleObjectRulesLink b) => !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;
    public bool Equals(RoleObjectRulesLink other) => this == other;
    public override bool Equals(object? obj) => obj is RoleObjectRulesLink other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);
    /// <summary>
    /// Prints only the object id.
    /// </summary>
    public override string ToString() => ObjId.ToString();
  }
}
