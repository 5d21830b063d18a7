/*
 * Role is a small handle that pairs a DbSession with an object id and reads or writes every value
 * through that session. Scalar fields go through the BuiltInValue helpers, keyed by the Guids in
 * Fields. Single user references go through GeneratedCodeHelper, which is also given the matching
 * field on the User side. Many-to-many relations are exposed as fresh AssocCollection wrappers,
 * and explicit link objects are created with RegisterLink. Conversions to and from RootEntity keep
 * the same session and id; the narrowing ones first check the stored type id. DbSession must be
 * set before any accessor is used.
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
  /// Routes MessagePack serialization of Role through the nested formatter; the attribute names the
  /// open generic type, and the buffer types are filled in later.
  /// </summary>
  [MessagePackFormatter(typeof(Role.EntityWireFormatter<,>))]
  public struct Role: IWithObjId, ITransactionObject, IEquatable<Role>
  {
    /// <summary>
    /// Together with ObjId this is all the struct holds. Because Role is a value type, assigning it
    /// on one copy leaves other copies unchanged.
    /// </summary>
    public DbSession DbSession { get; set; }
    public Guid ObjId { get; set; }

    /// <summary>
    /// Static type id that the session constructor passes to CreateObj and that both casts check
    /// against. It is built once when the type is initialised.
    /// </summary>
    public static Guid TypId { get; } = new Guid(new byte[] { 87, 203, 58, 143, 209, 85, 88, 75, 137, 86, 83, 7, 49, 32, 224, 135 });

    /// <summary>
    /// Field ids that key each stored value and association in the session. CreatedAt through
    /// CreatedBy use the same byte sequences as the matching fields on the link types.
    /// </summary>
    public static class Fields
    {
      public static readonly Guid CreatedAt = new Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });
      public static readonly Guid UpdatedAt = new Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });
      public static readonly Guid DisplayName = new Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });
      public static readonly Guid Name = new Guid(new byte[] { 0, 11, 185, 48, 7, 218, 29, 67, 155, 82, 50, 20, 133, 101, 174, 71 });
      public static readonly Guid UpdatedBy = new Guid(new byte[] { 134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70 });  // User
      public static readonly Guid CreatedBy = new Guid(new byte[] { 190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156 });  // User
      public static readonly Guid Users = new Guid(new byte[] { 133, 148, 70, 171, 84, 46, 200, 77, 166, 5, 32, 133, 95, 217, 47, 106 }); // User
      public static readonly Guid ObjectRules = new Guid(new byte[] { 66, 123, 160, 149, 92, 196, 114, 72, 151, 139, 1, 156, 37, 235, 174, 1 }); // ObjectRule
      public static readonly Guid CreateRules = new Guid(new byte[] { 39, 58, 157, 95, 30, 140, 100, 78, 162, 176, 126, 76, 29, 143, 154, 54 }); // CreateRule
      public static readonly Guid FieldRules = new Guid(new byte[] { 118, 242, 252, 42, 241, 133, 92, 70, 183, 118, 112, 194, 74, 22, 186, 29 }); // FieldRule
      public static readonly Guid ActionRules = new Guid(new byte[] { 103, 120, 75, 251, 70, 87, 28, 72, 154, 85, 113, 243, 240, 151, 192, 97 }); // ActionRule
    }

    /// <summary>
    /// Closes EntityFormatter over Role. Both buffer type arguments must be structs and may be ref
    /// structs.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>: EntityFormatter<TWriteBuffer, TReadBuffer, Role>
      where TWriteBuffer: struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer: struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
      public EntityWireFormatter() { }
    }


    /// <summary>
    /// Leaves DbSession null and ObjId empty; the casts use it through object initialisers that
    /// fill both.
    /// </summary>
    public Role() { }

    public Role(DbSession dbSession)
    {
      DbSession = dbSession;
      // DbSession is assigned on the line above because this line reads it through the property to
      // create the stored object and get its id.
      ObjId = DbSession.CreateObj(TypId);
    }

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
    /// Read-only here: only a getter is declared for DisplayName.
    /// </summary>
    public string DisplayName => GetStringFldValue(DbSession, ObjId, Fields.DisplayName);

    public string Name
    {
      get => GetStringFldValue(DbSession, ObjId, Fields.Name);
      // Encodes with Encoding.Unicode (UTF-16 little-endian) and writes the bytes directly with
      // DbSession.SetFldValue. A null value makes GetBytes throw ArgumentNullException before
      // anything is stored.
      set => DbSession.SetFldValue(ObjId, Fields.Name, System.Text.Encoding.Unicode.GetBytes(value));
    }

    public User UpdatedBy
    {
      get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
      // Stores the user's ObjId under UpdatedBy and passes User.Fields.UpdatedObjs, so the helper
      // is given both ends of the association. CreatedBy below does the same with CreatedObjs.
      set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
    }

    public User CreatedBy
    {
      get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
      set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }

    /// <summary>
    /// Registers a link in the session with Fields.Users on this side and User.Fields.Roles on the
    /// other. The id that RegisterLink returns is wrapped in a RoleUsersLink bound to this role's
    /// session. ObjectRulesLink and FieldRulesLink follow the same pattern with their own field
    /// pairs.
    /// </summary>
    public RoleUsersLink UsersLink(User other)
    {
      return new RoleUsersLink {
        DbSession = this.DbSession,
        ObjId = DbSession.RegisterLink(ObjId, Fields.Users, other.ObjId, User.Fields.Roles),
      };
    }

    public RoleObjectRulesLink ObjectRulesLink(ObjectRule other)
    {
      return new RoleObjectRulesLink {
        DbSession = this.DbSession,
        ObjId = DbSession.RegisterLink(ObjId, Fields.ObjectRules, other.ObjId, ObjectRule.Fields.Roles),
      };
    }

    public RoleFieldRulesLink FieldRulesLink(FieldRule other)
    {
      return new RoleFieldRulesLink {
        DbSession = this.DbSession,
        ObjId = DbSession.RegisterLink(ObjId, Fields.FieldRules, other.ObjId, FieldRule.Fields.Roles),
      };
    }

    /// <summary>
    /// Each access builds a new AssocCollection from the session, this side's field id and the
    /// other type's Roles field.
    /// </summary>
    public AssocCollection<User> Users => new AssocCollection<User>(DbSession, ObjId, Fields.Users, User.Fields.Roles);
    public AssocCollection<ObjectRule> ObjectRules => new AssocCollection<ObjectRule>(DbSession, ObjId, Fields.ObjectRules, ObjectRule.Fields.Roles);
    public AssocCollection<CreateRule> CreateRules => new AssocCollection<CreateRule>(DbSession, ObjId, Fields.CreateRules, CreateRule.Fields.Roles);
    public AssocCollection<FieldRule> FieldRules => new AssocCollection<FieldRule>(DbSession, ObjId, Fields.FieldRules, FieldRule.Fields.Roles);
    public AssocCollection<ActionRule> ActionRules => new AssocCollection<ActionRule>(DbSession, ObjId, Fields.ActionRules, ActionRule.Fields.Roles);

    public EntityDefinition GetEntityDefinition()
    {
      // Looks up the definition by the type id stored in the session, not by the static TypId.
      return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
    }

    public Guid GetTypId()
    {
      // Asks the session which type the object was created with.
      return DbSession.GetTypId(ObjId);
    }


    public static implicit operator RootEntity(Role value)
    {
      // Copies only the session and id, so the conversion never consults the session.
      return new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static explicit operator Role(RootEntity value)
    {
      // Reads the object's stored type id and throws InvalidCastException when IsAssignableFrom
      // rejects it for Role's TypId. A RootEntity whose DbSession is null throws
      // NullReferenceException here first.
      var otherTypId = value.DbSession.GetTypId(value.ObjId);
      if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, otherTypId))
        throw new InvalidCastException("Cannot cast 'RootEntity' to 'Role'");

      return new Role { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static bool TryCastFrom(RootEntity value, out Role result)
    {
      // Runs the same check as the explicit cast, but reports failure by returning false with
      // result set to default(Role), whose DbSession is null.
      var otherTypId = value.DbSession.GetTypId(value.ObjId);
      if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, otherTypId))
      {
        result = default(Role);
        return false;
      }

      result = new Role { DbSession = value.DbSession, ObjId = value.ObjId };
      return true;
    }

    /// <summary>
    /// Two handles are equal only when they hold the same DbSession instance and the same ObjId, so
    /// one id in two sessions compares unequal. Two default values compare equal.
    /// </summary>
    public static bool operator ==(Role a, Role b) => ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;
    public static bool operator !=(Role a, Role b) => !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;
    public bool Equals(Role other) => this == other;
    public override bool Equals(object? obj) => obj is Role other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);
    /// <summary>
    /// Shows only the object id, so handles from different sessions print alike.
    /// </summary>
    public override string ToString() => ObjId.ToString();
  }
}
