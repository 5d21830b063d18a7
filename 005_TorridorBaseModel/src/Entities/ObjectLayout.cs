/*
 * Gives a handle onto one stored layout object: a struct of DbSession plus object id whose
 * properties read and write that object's fields through the session. The fields cover JSON and
 * card text, a kind, a sort order, naming strings and links to users. Kind is kept as a Guid
 * wrapped in the nested KindEnum, whose four static values are the named kinds. Conversion to
 * RootEntity is unchecked, the way back checks the stored type, and equality and hashing use
 * session plus id. The nested formatter handles MessagePack serialization.
 */
using MessagePack;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Serialization;
using System.Text;

namespace Torridor.BaseModel.Entities
{
  [MessagePackFormatter(typeof(ObjectLayout.EntityWireFormatter<,>))]
  public struct ObjectLayout : IWithObjId, ITransactionObject, IEquatable<ObjectLayout>
  {
    /// <summary>
    /// Type id used by CreateObj and as the target type of the cast checks.
    /// </summary>
    public static Guid TypId { get; } = new Guid("100ea57bcc974cd09a6cfb9265a7faea");
    private DbSession dbSession;
    private Guid objId;
    
    /// <summary>
    /// Guid-backed enumeration compared only by Id. A KindEnum built from any Guid is valid, and it
    /// equals a static member only when its Id matches that member's.
    /// </summary>
    public struct KindEnum : IEquatable<KindEnum>
    {
      public static readonly KindEnum Detail = new KindEnum(new Guid("f40ef4189cfb4f4ebfdd3566c4d79827"));

      public static readonly KindEnum CreateNew = new KindEnum(new Guid("fc8411e545534e1b9720b79bf6ca5b0d"));

      public static readonly KindEnum Sidecar = new KindEnum(new Guid("daba67bc9f9845438df27a31dbaadb82"));

      public static readonly KindEnum Card = new KindEnum(new Guid("3c6f1a528e474d2b9a0e5f7b21c48d93"));

      /// <summary>
      /// Public and mutable; default(KindEnum) has Guid.Empty as Id and equals none of the four
      /// static values.
      /// </summary>
      public Guid Id;
      public KindEnum(Guid id)
      {
        Id = id;
      }

      public static bool operator ==(KindEnum a, KindEnum b)
      {
        return a.Id == b.Id;
      }

      public static bool operator !=(KindEnum a, KindEnum b)
      {
        return a.Id != b.Id;
      }

      public readonly bool Equals(KindEnum other)
      {
        return this == other;
      }

      public readonly override bool Equals(object? obj)
      {
        if (obj is KindEnum value)
        {
          return Equals(value);
        }
        else
        {
          return false;
        }
      }

      public readonly override int GetHashCode()
      {
        // Hashes the Id alone, matching equality.
        return Id.GetHashCode();
      }
    }
    
    /// <summary>
    /// Both fields stay default; assign DbSession and ObjId before any stored property is used.
    /// </summary>
    public ObjectLayout()
    {
      objId = default;
      dbSession = default;
    }
    
    /// <summary>
    /// Sets the session before calling CreateObj, since the call goes through the DbSession
    /// property; the new object's id becomes ObjId.
    /// </summary>
    public ObjectLayout(DbSession dbSession)
    {
      this.dbSession = default;
      this.DbSession = dbSession;
      this.ObjId = this.DbSession.CreateObj(TypId, default);
    }
    
    public DbSession DbSession
    {
      readonly get
      {
        return this.dbSession;
      }
      set
      {
        this.dbSession = value;
      }
    }
    
    public Guid ObjId
    {
      readonly get
      {
        return this.objId;
      }
      set
      {
        this.objId = value;
      }
    }
    
    public DateTime CreatedAt 
    {
      get
      {
        return this.DbSession.GetDateTimeFldValue(this.ObjId, Fields.CreatedAt);
      }
      set
      {
        this.DbSession.SetDateTimeFldValue(this.ObjId, Fields.CreatedAt, value);
      }
    }
    
    public DateTime UpdatedAt 
    {
      get
      {
        return this.DbSession.GetDateTimeFldValue(this.ObjId, Fields.UpdatedAt);
      }
      set
      {
        this.DbSession.SetDateTimeFldValue(this.ObjId, Fields.UpdatedAt, value);
      }
    }
    
    /// <summary>
    /// No setter; the value comes from the session under the DisplayName id shared with
    /// NavigationItem.
    /// </summary>
    public string DisplayName 
    {
      get
      {
        return this.DbSession.GetStringFldValue(this.ObjId, Fields.DisplayName);
      }
    }
    
    public string JsonData 
    {
      get
      {
        return DbSession.GetStringFldValue(ObjId, Fields.JsonData);
      }
      // The setter changes only the stored object, not this struct's fields, which is why it can
      // be readonly.
      readonly set
      {
        // Stored as UTF-16 bytes via Encoding.Unicode; a null string makes GetBytes throw
        // ArgumentNullException.
        DbSession.SetFldValue(ObjId, Fields.JsonData, Encoding.Unicode.GetBytes(value));
      }
    }
    
    public string CardData 
    {
      get
      {
        return DbSession.GetStringFldValue(ObjId, Fields.CardData);
      }
      readonly set
      {
        DbSession.SetFldValue(ObjId, Fields.CardData, Encoding.Unicode.GetBytes(value));
      }
    }
    
    public KindEnum Kind 
    {
      get
      {
        // Wraps whatever Guid the session returns. For example, a stored Guid that is none of
        // Detail, CreateNew, Sidecar or Card still yields a KindEnum, and each == test against
        // those four then returns false.
        return new ObjectLayout.KindEnum(this.DbSession.GetEnumFldValue(this.ObjId, Fields.Kind));
      }
      set
      {
        // Only the Id is written, through the enum-specific setter.
        this.DbSession.SetEnumFldValue(this.ObjId, Fields.Kind, value.Id);
      }
    }
    
    /// <summary>
    /// Kept as plain text, not as a link; nothing here checks it against an EntityDefinition.
    /// </summary>
    public string EntityDefinitionId 
    {
      get
      {
        return DbSession.GetStringFldValue(ObjId, Fields.EntityDefinitionId);
      }
      set
      {
        DbSession.SetFldValue(ObjId, Fields.EntityDefinitionId, Encoding.Unicode.GetBytes(value));
      }
    }
    
    public string Name 
    {
      get
      {
        return DbSession.GetStringFldValue(ObjId, Fields.Name);
      }
      set
      {
        DbSession.SetFldValue(ObjId, Fields.Name, Encoding.Unicode.GetBytes(value));
      }
    }
    
    public long SortOrder 
    {
      get
      {
        return DbSession.GetIntegerFldValue(ObjId, Fields.SortOrder);
      }
      set
      {
        // Read back through GetIntegerFldValue but written as the span from AsSpan on the long,
        // unlike the string fields, which are encoded to bytes first.
        DbSession.SetFldValue(ObjId, Fields.SortOrder, value.AsSpan());
      }
    }
    
    public string SeededBy 
    {
      get
      {
        return DbSession.GetStringFldValue(ObjId, Fields.SeededBy);
      }
      set
      {
        DbSession.SetFldValue(ObjId, Fields.SeededBy, Encoding.Unicode.GetBytes(value));
      }
    }
    
    public User UpdatedBy
    {
      get
      {
        return this.DbSession.GetAssoc<User>(this.ObjId, Fields.UpdatedBy);
      }
      set
      {
        // Inside this struct the simple name User denotes the property below, so the User type's
        // field ids are reached through the full namespace.
        this.DbSession.SetAssoc(this.ObjId, Fields.UpdatedBy, value.ObjId, Torridor.BaseModel.Entities.User.Fields.UpdatedObjs);
      }
    }
    
    public User CreatedBy
    {
      get
      {
        return this.DbSession.GetAssoc<User>(this.ObjId, Fields.CreatedBy);
      }
      set
      {
        this.DbSession.SetAssoc(this.ObjId, Fields.CreatedBy, value.ObjId, Torridor.BaseModel.Entities.User.Fields.CreatedObjs);
      }
    }
    
    public User? User
    {
      get
      {
        return this.DbSession.GetNullableAssoc<User>(this.ObjId, Fields.User);
      }
      set
      {
        // Optional link to a user: null is stored as Guid.Empty, and the User-side field passed is
        // ObjectLayouts.
        this.DbSession.SetAssoc(this.ObjId, Fields.User, value?.ObjId ?? Guid.Empty, Torridor.BaseModel.Entities.User.Fields.ObjectLayouts);
      }
    }
    
    /// <summary>
    /// Resolves the definition from the stored type, which the casts allow to be any type
    /// assignable to TypId.
    /// </summary>
    public EntityDefinition GetEntityDefinition()
    {
      return DbSession.ModelCollection.GetById<EntityDefinition>(this.GetTypId());
    }
    
    public readonly Guid GetTypId()
    {
      return DbSession.GetTypId(ObjId);
    }
    
    /// <summary>
    /// Unchecked widening; the RootEntity shares this handle's session and id.
    /// </summary>
    public static implicit operator RootEntity(ObjectLayout value)
    {
      return new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };
    }
    
    /// <summary>
    /// Throws InvalidCastException when TypId is not assignable from the stored type; TryCastFrom
    /// is the non-throwing form.
    /// </summary>
    public static explicit operator ObjectLayout(RootEntity value)
    {
      var typId = value.DbSession.GetTypId(value.ObjId);
      if (!value.DbSession.IsAssignableFrom(TypId, typId))
      {
        throw new InvalidCastException("Cannot cast '" + nameof(RootEntity) + "' to '" + nameof(ObjectLayout) + "'");
      }
      return new ObjectLayout { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    /// <summary>
    /// Returns false, with result set to the default handle (no session, Guid.Empty id), when the
    /// stored type does not fit.
    /// </summary>
    public static bool TryCastFrom(RootEntity value, out ObjectLayout result)
    {
      var typId = value.DbSession.GetTypId(value.ObjId);
      if (value.DbSession.IsAssignableFrom(TypId, typId))
      {
        result = new ObjectLayout { DbSession = value.DbSession, ObjId = value.ObjId };
        return true;
      }
      else
      {
        result = default;
        return false;
      }
    }

    /// <summary>
    /// No members of its own; EntityFormatter specialized for ObjectLayout does the work.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, ObjectLayout> 
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
    }

    /// <summary>
    /// Handles are equal when they share session and id; stored field values are never compared.
    /// </summary>
    public static bool operator ==(ObjectLayout a, ObjectLayout b)
    {
      return a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    }

    public static bool operator !=(ObjectLayout a, ObjectLayout b)
    {
      return a.DbSession != b.DbSession || a.ObjId != b.ObjId;
    }

    public readonly bool Equals(ObjectLayout other)
    {
      return this == other;
    }

    public readonly override bool Equals(object? obj)
    {
      if (obj is ObjectLayout value)
      {
        return Equals(value);
      }
      else
      {
        return false;
      }
    }

    public readonly override int GetHashCode()
    {
      // Uses the same members as ==, so equal handles hash alike.
      return HashCode.Combine(DbSession, ObjId);
    }
    
    public readonly override string ToString()
    {
      // Prints only the id.
      return ObjId.ToString();
    }

    /// <summary>
    /// Field ids passed to the session; CreatedAt, UpdatedAt, DisplayName, UpdatedBy and CreatedBy
    /// repeat NavigationItem's ids, while Name has its own.
    /// </summary>
    public static class Fields
    {
      public static readonly Guid CreatedAt = new Guid("71e99af21cca4cf8838be01284f243f0");

      public static readonly Guid UpdatedAt = new Guid("3649eb16d36c4994b011ca334625a40b");

      public static readonly Guid DisplayName = new Guid("5d0c7a1e3b9f4e62a8d491f2c6b7e034");

      public static readonly Guid JsonData = new Guid("bc5556a883a241b9837caa423c1f2440");

      public static readonly Guid CardData = new Guid("e113ef8d4cae4446a9b25ed008217ef9");

      public static readonly Guid Kind = new Guid("357523c9efc14a58803fe25413f7a1d1");

      public static readonly Guid EntityDefinitionId = new Guid("6cc64dc9577e448c9e2a5b9ac12aa228");

      public static readonly Guid Name = new Guid("d306e50753f0432a9e162975efdf5bc5");

      public static readonly Guid SortOrder = new Guid("2f8a1c6490db4e37b5a2c7e04f6318da");

      public static readonly Guid SeededBy = new Guid("85146b72bf0e4c86b52af559e8da02a1");

      public static readonly Guid UpdatedBy = new Guid("3f0473860bb44a419e43a2d3c92f9e46");

      public static readonly Guid CreatedBy = new Guid("d9d5b3be21044b3cb831b489bebbac9c");

      public static readonly Guid User = new Guid("2529fa5c8c034129a2488659706e8cb7");

    }
  }
}
