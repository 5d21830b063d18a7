/*
 * Wraps one stored object with a name, URI, icon and position as a small handle: a struct holding
 * only a DbSession and an object id. Every data property reads or writes one field of that object
 * through the session, keyed by an id from Fields. Handles convert to RootEntity freely; the way
 * back checks the stored type with IsAssignableFrom. Equality and hashing use the session plus the
 * id, so two handles onto the same object compare equal whatever their fields hold. MessagePack
 * serialization goes through the nested formatter.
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
  /// <summary>
  /// Binds MessagePack to the nested formatter, given as an open generic so both buffer type
  /// arguments are supplied where it is used.
  /// </summary>
  [MessagePackFormatter(typeof(NavigationItem.EntityWireFormatter<,>))]
  public struct NavigationItem : IWithObjId, ITransactionObject, IEquatable<NavigationItem>
  {
    /// <summary>
    /// Type id passed to CreateObj for new objects and used as the target type in both cast checks.
    /// </summary>
    public static Guid TypId { get; } = new Guid("d054f92b-1088-4649-8e2b-f66dd586007f");
    private DbSession dbSession;
    private Guid objId;
    
    /// <summary>
    /// Leaves session and id at their defaults; both must be assigned, as the casts do with
    /// initializers, before any stored property is read.
    /// </summary>
    public NavigationItem()
    {
      objId = default;
      dbSession = default;
    }
    
    /// <summary>
    /// Creates a new stored object. The session is set first because CreateObj is reached through
    /// the DbSession property, and the id it returns becomes ObjId.
    /// </summary>
    public NavigationItem(DbSession dbSession)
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
    /// Read-only here; the value comes from the session under the DisplayName field id.
    /// </summary>
    public string DisplayName 
    {
      get
      {
        return this.DbSession.GetStringFldValue(this.ObjId, Fields.DisplayName);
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
        // Strings are stored as UTF-16 bytes from Encoding.Unicode; a null value makes GetBytes
        // throw ArgumentNullException before the session is called.
        DbSession.SetFldValue(ObjId, Fields.Name, Encoding.Unicode.GetBytes(value));
      }
    }
    
    public string Uri 
    {
      get
      {
        return DbSession.GetStringFldValue(ObjId, Fields.Uri);
      }
      set
      {
        DbSession.SetFldValue(ObjId, Fields.Uri, Encoding.Unicode.GetBytes(value));
      }
    }
    
    public string Icon 
    {
      get
      {
        return DbSession.GetStringFldValue(ObjId, Fields.Icon);
      }
      set
      {
        DbSession.SetFldValue(ObjId, Fields.Icon, Encoding.Unicode.GetBytes(value));
      }
    }
    
    public string Position 
    {
      get
      {
        return DbSession.GetStringFldValue(ObjId, Fields.Position);
      }
      set
      {
        DbSession.SetFldValue(ObjId, Fields.Position, Encoding.Unicode.GetBytes(value));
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
        // Passes the related User field UpdatedObjs along with the target id.
        this.DbSession.SetAssoc(this.ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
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
        this.DbSession.SetAssoc(this.ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
      }
    }
    
    /// <summary>
    /// Optional link: reading goes through GetNullableAssoc, and assigning null stores Guid.Empty
    /// as the target id.
    /// </summary>
    public RootEntity? Object
    {
      get
      {
        return this.DbSession.GetNullableAssoc<RootEntity>(this.ObjId, Fields.Object);
      }
      set
      {
        this.DbSession.SetAssoc(this.ObjId, Fields.Object, value?.ObjId ?? Guid.Empty, RootEntity.Fields.NavigationItems);
      }
    }
    
    /// <summary>
    /// Looks the definition up by this object's stored type, which the casts allow to be any type
    /// assignable to TypId rather than TypId itself.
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
    /// Widening conversion with no type check; the RootEntity shares this handle's session and id.
    /// </summary>
    public static implicit operator RootEntity(NavigationItem value)
    {
      return new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };
    }
    
    /// <summary>
    /// Reads the stored type and throws InvalidCastException unless TypId is assignable from it;
    /// TryCastFrom runs the same test without throwing.
    /// </summary>
    public static explicit operator NavigationItem(RootEntity value)
    {
      var typId = value.DbSession.GetTypId(value.ObjId);
      if (!value.DbSession.IsAssignableFrom(TypId, typId))
      {
        throw new InvalidCastException("Cannot cast '" + nameof(RootEntity) + "' to '" + nameof(NavigationItem) + "'");
      }
      return new NavigationItem { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static bool TryCastFrom(RootEntity value, out NavigationItem result)
    {
      var typId = value.DbSession.GetTypId(value.ObjId);
      if (value.DbSession.IsAssignableFrom(TypId, typId))
      {
        result = new NavigationItem { DbSession = value.DbSession, ObjId = value.ObjId };
        return true;
      }
      else
      {
        // On failure result is the default handle, with no session and Guid.Empty as id.
        result = default;
        return false;
      }
    }

    /// <summary>
    /// Empty body: all serialization comes from EntityFormatter specialized for NavigationItem.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, NavigationItem> 
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
    }

    /// <summary>
    /// Identity is session plus id, not field values: two handles with the same id but different
    /// sessions are unequal.
    /// </summary>
    public static bool operator ==(NavigationItem a, NavigationItem b)
    {
      return a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    }

    public static bool operator !=(NavigationItem a, NavigationItem b)
    {
      return a.DbSession != b.DbSession || a.ObjId != b.ObjId;
    }

    public readonly bool Equals(NavigationItem other)
    {
      return this == other;
    }

    public readonly override bool Equals(object? obj)
    {
      if (obj is NavigationItem value)
      {
        return Equals(value);
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Combines the same two members that equality uses, so equal handles hash alike.
    /// </summary>
    public readonly override int GetHashCode()
    {
      return HashCode.Combine(DbSession, ObjId);
    }
    
    public readonly override string ToString()
    {
      // Only the id is printed.
      return ObjId.ToString();
    }

    /// <summary>
    /// Field ids that the properties pass to the session; CreatedAt, UpdatedAt, DisplayName,
    /// UpdatedBy and CreatedBy carry the same ids in ObjectLayout.Fields.
    /// </summary>
    public static class Fields
    {
      public static readonly Guid CreatedAt = new Guid("71e99af21cca4cf8838be01284f243f0");

      public static readonly Guid UpdatedAt = new Guid("3649eb16d36c4994b011ca334625a40b");

      public static readonly Guid DisplayName = new Guid("5d0c7a1e3b9f4e62a8d491f2c6b7e034");

      public static readonly Guid Name = new Guid("a61f182ee461488b91d737af45743eb3");

      public static readonly Guid Uri = new Guid("b2af15200cb54e7b93779fcff6d7c338");

      public static readonly Guid Icon = new Guid("7b0025c051ad4005a348c76e423c4bf5");

      public static readonly Guid Position = new Guid("88f894160d40460094b795f27a772f48");

      public static readonly Guid UpdatedBy = new Guid("3f0473860bb44a419e43a2d3c92f9e46");

      public static readonly Guid CreatedBy = new Guid("d9d5b3be21044b3cb831b489bebbac9c");

      public static readonly Guid Object = new Guid("0645aa2505fb4387bc6fc3010835344e");

    }
  }
}
