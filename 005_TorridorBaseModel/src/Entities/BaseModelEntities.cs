// ReSharper disable RedundantUsingDirective
using System;
using System.ComponentModel;
using MessagePack;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data;
using Torridor.Data.Model;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;
using Torridor.Data.Serialization;

namespace Torridor.BaseModel.Entities;

/// <summary>
/// Dashboard holds no data of its own. It is a handle made of a DbSession and an ObjId, and every
/// property reads or writes the stored object through that session, keyed by the ids in Fields.
/// Copies of the struct point at the same stored object, so a value set through one copy is read
/// back through any other copy with the same session and id. The attribute sends MessagePack
/// serialization to the nested EntityWireFormatter.
/// </summary>
[MessagePackFormatter(typeof(Dashboard.EntityWireFormatter<,>))]
public struct Dashboard
    : IWithObjId, ITransactionObject, IEquatable<Dashboard>
{
    #region Entity Def Identification
    
    /// <summary>
    /// Static id of the Dashboard entity type, built once from 16 bytes using the Guid span
    /// constructor's byte order. The session constructor passes it to CreateObj, and the explicit
    /// cast compares stored types against it.
    /// </summary>
    public static Guid TypId { get; } = new Guid((ReadOnlySpan<byte>) [
      0xef, 0x14, 0x33, 0xe7, 0x11, 0xc9, 0x3f, 0x44, 
      0xb6, 0x96, 0xce, 0x76, 0x3a, 0xa0, 0xb5, 0xe8
    ]);

    #endregion
    #region Constructors
    
    /// <summary>
    /// Leaves DbSession null and ObjId as Guid.Empty. The casts below use this constructor with an
    /// object initializer to wrap an object that already exists, so both properties must be
    /// assigned before any field property is read or written.
    /// </summary>
    public Dashboard()
    {
    }

    /// <summary>
    /// Allocates a new stored object of type TypId in the given session and keeps the id it
    /// returns. DbSession has to be assigned first because the next line calls through that
    /// property, not through the parameter.
    /// </summary>
    public Dashboard(DbSession dbSession)
    {
        DbSession = dbSession;
        ObjId = DbSession.CreateObj(TypId);
    }

    #endregion
    #region Value Fields
    #region CreatedAt
    
    /// <summary>
    /// CreatedAt
    /// </summary>
    public System.DateTime CreatedAt {
        // Date fields use dedicated DateTime accessors on the session, unlike the string fields,
        // which are written as byte arrays through SetFldValue.
        get => DbSession.GetDateTimeFldValue(ObjId, Fields.CreatedAt);
        set => DbSession.SetDateTimeFldValue(ObjId, Fields.CreatedAt, value);
    }
    
    #endregion
    #region UpdatedAt
    
    /// <summary>
    /// UpdatedAt
    /// </summary>
    public System.DateTime UpdatedAt {
        get => DbSession.GetDateTimeFldValue(ObjId, Fields.UpdatedAt);
        set => DbSession.SetDateTimeFldValue(ObjId, Fields.UpdatedAt, value);
    }
    
    #endregion
    #region DisplayName
    
    /// <summary>
    /// DisplayName
    /// </summary>
    public System.String DisplayName {
        // There is no setter, so this struct can only read whatever value the session holds under
        // the DisplayName field id.
        get => DbSession.GetStringFldValue(ObjId, Fields.DisplayName);
    }
    
    #endregion
    #region Name
    
    /// <summary>
    /// Name
    /// </summary>
    public System.String Name {
        get => DbSession.GetStringFldValue(ObjId, Fields.Name);
        // The string is encoded as UTF-16 little-endian bytes with Encoding.Unicode before it is
        // stored. GetBytes throws ArgumentNullException for null, so a null Name never reaches the
        // session.
        set => DbSession.SetFldValue(ObjId, Fields.Name, System.Text.Encoding.Unicode.GetBytes(value));
    }
    
    #endregion
    #region JsonData
    
    /// <summary>
    /// JsonData
    /// </summary>
    public System.String JsonData {
        get => DbSession.GetStringFldValue(ObjId, Fields.JsonData);
        // The readonly modifier is allowed here because the setter only calls into the session and
        // never assigns to this struct's own fields.
        readonly set => DbSession.SetFldValue(ObjId, Fields.JsonData, System.Text.Encoding.Unicode.GetBytes(value));
    }
    
    #endregion
    #endregion
    #region Assoc Fields
    #region UpdatedBy
    
    /// <summary>
    /// UpdatedBy
    /// </summary>
    public User UpdatedBy {
        // The getter resolves the linked User through the session. The setter stores the user's
        // ObjId and names User.Fields.UpdatedObjs as the field on the other end of this link.
        get => DbSession.GetAssoc<User>(ObjId, Fields.UpdatedBy);
        set => DbSession.SetAssoc(ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
    }
    
    #endregion
    #region CreatedBy
    
    /// <summary>
    /// CreatedBy
    /// </summary>
    public User CreatedBy {
        // Same pattern as UpdatedBy, paired with User.Fields.CreatedObjs. Assigning a default User
        // passes Guid.Empty as the id.
        get => DbSession.GetAssoc<User>(ObjId, Fields.CreatedBy);
        set => DbSession.SetAssoc(ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }
    
    #endregion
    #region DbSession
    
    /// <summary>
    /// Together with ObjId this is the whole state of the struct. Equality, hashing and every field
    /// access depend on both.
    /// </summary>
    public Torridor.Data.DatabaseLayer.DbSession DbSession { get; set; }
    #endregion
    #region ObjId
    public System.Guid ObjId { get; set; }
    #endregion
    #endregion
    #region EntityDefinition
    
    /// <summary>
    /// Looks up the definition for the stored type returned by GetTypId, not for the static TypId,
    /// in the session's model collection.
    /// </summary>
    public Torridor.Data.Model.EntityDefinition GetEntityDefinition() => DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
    
    #endregion

    #region Type Id

    /// <summary>
    /// Asks the session which type is recorded for ObjId, so the answer comes from stored data
    /// rather than from the C# type of this wrapper.
    /// </summary>
    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    #endregion

    #region Immedidate Base Entity Properties

    /// <summary>
    /// Upcast with no check. The RootEntity handle reuses this session and object id, so nothing is
    /// copied in the store and no new object is created.
    /// </summary>
    public static implicit operator RootEntity(Dashboard value)
        => new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };

    #endregion
    #region Concrete Value Cast

    /// <summary>
    /// Downcast that checks the stored type first. The session reports the object's type id, and
    /// IsAssignableFrom receives Dashboard's TypId as the target and that stored id as the
    /// candidate. If the check fails, InvalidCastException is thrown and no handle is built.
    /// </summary>
    public static explicit operator Dashboard(RootEntity value)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            throw new InvalidCastException("Cannot cast 'RootEntity' to 'Dashboard'");

        return new Dashboard { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    /// <summary>
    /// Non-throwing form of the explicit cast. When it fails, result is default, with a null
    /// DbSession and an empty ObjId, so result must not be used when false is returned.
    /// </summary>
    public static bool TryCastFrom(RootEntity value, out Dashboard result)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        {
            result = new Dashboard { DbSession = value.DbSession, ObjId = value.ObjId };
            return true;
        }

        result = default;
        return false;
    }

    #endregion
    #region Equality
    
    /// <summary>
    /// Identity equality: two handles are equal only when their sessions compare equal with
    /// DbSession's == operator and their object ids match. Field values are never compared, so the
    /// same id in two different sessions gives unequal handles.
    /// </summary>
    public static bool operator ==(Dashboard a, Dashboard b) 
        => a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    
    public static bool operator !=(Dashboard a, Dashboard b) 
        => a.DbSession != b.DbSession || a.ObjId != b.ObjId;

    #endregion
    #region IEquatable<T>

    public bool Equals(Dashboard other)
        => this == other;

    #endregion

    #region Overridden from System.Object

    public override bool Equals(object? obj) => obj is Dashboard t && Equals(t);

    /// <summary>
    /// Hashes the same two members that == compares, which keeps hash codes consistent with
    /// equality for dictionaries and sets.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

    /// <summary>
    /// Prints only the object id; the session is left out.
    /// </summary>
    public override string ToString() => ObjId.ToString();

    #endregion

    #region Serialization

    /// <summary>
    /// Body-less class that closes the shared EntityFormatter over Dashboard. The buffer type
    /// parameters may be ref structs, and the MessagePackFormatter attribute on the struct names
    /// this open generic class.
    /// </summary>
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>
        : EntityFormatter<TWriteBuffer, TReadBuffer, Dashboard>
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct;

    #endregion

    #region Generated

    /// <summary>
    /// Field ids used as keys for the session's accessors. CreatedAt, UpdatedAt, DisplayName,
    /// UpdatedBy and CreatedBy have the same bytes in all three entities of this document, while
    /// Name has different bytes in each.
    /// </summary>
    public static class Fields
    {
        public static readonly Guid CreatedAt = new Guid((ReadOnlySpan<byte>) [
          0xf2, 0x9a, 0xe9, 0x71, 0xca, 0x1c, 0xf8, 0x4c, 
          0x83, 0x8b, 0xe0, 0x12, 0x84, 0xf2, 0x43, 0xf0
        ]);
        public static readonly Guid UpdatedAt = new Guid((ReadOnlySpan<byte>) [
          0x16, 0xeb, 0x49, 0x36, 0x6c, 0xd3, 0x94, 0x49, 
          0xb0, 0x11, 0xca, 0x33, 0x46, 0x25, 0xa4, 0x0b
        ]);
        public static readonly Guid DisplayName = new Guid((ReadOnlySpan<byte>) [
          0x1e, 0x7a, 0x0c, 0x5d, 0x9f, 0x3b, 0x62, 0x4e, 
          0xa8, 0xd4, 0x91, 0xf2, 0xc6, 0xb7, 0xe0, 0x34
        ]);
        public static readonly Guid Name = new Guid((ReadOnlySpan<byte>) [
          0x65, 0x2f, 0x52, 0x31, 0xf8, 0xaf, 0x1d, 0x49, 
          0xba, 0xc8, 0x41, 0x2a, 0xdf, 0xb1, 0x5f, 0xaa
        ]);
        public static readonly Guid JsonData = new Guid((ReadOnlySpan<byte>) [
          0xda, 0x49, 0x3a, 0xd4, 0x31, 0x18, 0x47, 0x40, 
          0x85, 0xe3, 0xc7, 0x50, 0x5b, 0x43, 0x24, 0x6d
        ]);
        public static readonly Guid UpdatedBy = new Guid((ReadOnlySpan<byte>) [
          0x86, 0x73, 0x04, 0x3f, 0xb4, 0x0b, 0x41, 0x4a, 
          0x9e, 0x43, 0xa2, 0xd3, 0xc9, 0x2f, 0x9e, 0x46
        ]);
        public static readonly Guid CreatedBy = new Guid((ReadOnlySpan<byte>) [
          0xbe, 0xb3, 0xd5, 0xd9, 0x04, 0x21, 0x3c, 0x4b, 
          0xb8, 0x31, 0xb4, 0x89, 0xbe, 0xbb, 0xac, 0x9c
        ]);
    }

    #endregion

}

/// <summary>
/// Favorite is the same kind of session-backed handle as Dashboard. It adds three string fields,
/// optional links to a RootEntity and to a User, and a Parent/Children tree of Favorites. It
/// converts implicitly to both NavigationItem and RootEntity.
/// </summary>
[MessagePackFormatter(typeof(Favorite.EntityWireFormatter<,>))]
public struct Favorite
    : IWithObjId, ITransactionObject, IEquatable<Favorite>
{
    #region Entity Def Identification
    
    public static Guid TypId { get; } = new Guid((ReadOnlySpan<byte>) [
      0xec, 0x21, 0xc1, 0x73, 0x69, 0x5e, 0x51, 0x4c, 
      0x93, 0x9c, 0x0a, 0xae, 0xd7, 0x00, 0xfb, 0x6e
    ]);

    #endregion
    #region Constructors
    
    public Favorite()
    {
    }

    /// <summary>
    /// Creates a new Favorite object in the session. Wrapping an existing id goes through the
    /// parameterless constructor instead.
    /// </summary>
    public Favorite(DbSession dbSession)
    {
        DbSession = dbSession;
        ObjId = DbSession.CreateObj(TypId);
    }

    #endregion
    #region Value Fields
    #region CreatedAt
    
    /// <summary>
    /// CreatedAt
    /// </summary>
    public System.DateTime CreatedAt {
        get => DbSession.GetDateTimeFldValue(ObjId, Fields.CreatedAt);
        set => DbSession.SetDateTimeFldValue(ObjId, Fields.CreatedAt, value);
    }
    
    #endregion
    #region UpdatedAt
    
    /// <summary>
    /// UpdatedAt
    /// </summary>
    public System.DateTime UpdatedAt {
        get => DbSession.GetDateTimeFldValue(ObjId, Fields.UpdatedAt);
        set => DbSession.SetDateTimeFldValue(ObjId, Fields.UpdatedAt, value);
    }
    
    #endregion
    #region DisplayName
    
    /// <summary>
    /// DisplayName
    /// </summary>
    public System.String DisplayName {
        get => DbSession.GetStringFldValue(ObjId, Fields.DisplayName);
    }
    
    #endregion
    #region Name
    
    /// <summary>
    /// Name
    /// </summary>
    public System.String Name {
        get => DbSession.GetStringFldValue(ObjId, Fields.Name);
        // Uses Favorite's own Name field id, whose bytes differ from Dashboard's, so the two
        // entities' names are stored under different keys.
        set => DbSession.SetFldValue(ObjId, Fields.Name, System.Text.Encoding.Unicode.GetBytes(value));
    }
    
    #endregion
    #region Uri
    
    /// <summary>
    /// Uri
    /// </summary>
    public System.String Uri {
        get => DbSession.GetStringFldValue(ObjId, Fields.Uri);
        // Uri, Icon and Position are stored as plain UTF-16 strings. Nothing here checks their
        // format, and a null value fails in GetBytes, as with Name.
        set => DbSession.SetFldValue(ObjId, Fields.Uri, System.Text.Encoding.Unicode.GetBytes(value));
    }
    
    #endregion
    #region Icon
    
    /// <summary>
    /// Icon
    /// </summary>
    public System.String Icon {
        get => DbSession.GetStringFldValue(ObjId, Fields.Icon);
        set => DbSession.SetFldValue(ObjId, Fields.Icon, System.Text.Encoding.Unicode.GetBytes(value));
    }
    
    #endregion
    #region Position
    
    /// <summary>
    /// Position
    /// </summary>
    public System.String Position {
        get => DbSession.GetStringFldValue(ObjId, Fields.Position);
        set => DbSession.SetFldValue(ObjId, Fields.Position, System.Text.Encoding.Unicode.GetBytes(value));
    }
    
    #endregion
    #endregion
    #region Assoc Fields
    #region UpdatedBy
    
    /// <summary>
    /// UpdatedBy
    /// </summary>
    public User UpdatedBy {
        get => DbSession.GetAssoc<User>(ObjId, Fields.UpdatedBy);
        set => DbSession.SetAssoc(ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
    }
    
    #endregion
    #region CreatedBy
    
    /// <summary>
    /// CreatedBy
    /// </summary>
    public User CreatedBy {
        get => DbSession.GetAssoc<User>(ObjId, Fields.CreatedBy);
        set => DbSession.SetAssoc(ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
    }
    
    #endregion
    #region Object
    
    /// <summary>
    /// Optional link: the getter uses GetNullableAssoc, and assigning null stores Guid.Empty. The
    /// field on the other end is RootEntity.Fields.NavigationItems.
    /// </summary>
    public RootEntity? Object {
        get => DbSession.GetNullableAssoc<RootEntity>(ObjId, Fields.Object);
        set => DbSession.SetAssoc(ObjId, Fields.Object, value?.ObjId ?? Guid.Empty, RootEntity.Fields.NavigationItems);
    }
    
    #endregion
    #region FavoriteOf
    
    public User? FavoriteOf {
        get => DbSession.GetNullableAssoc<User>(ObjId, Fields.FavoriteOf);
        // Assigning null stores Guid.Empty. The field on the other end is User.Fields.Favorites.
        set => DbSession.SetAssoc(ObjId, Fields.FavoriteOf, value?.ObjId ?? Guid.Empty, User.Fields.Favorites);
    }
    
    #endregion
    #region Parent
    
    public Favorite? Parent {
        get => DbSession.GetNullableAssoc<Favorite>(ObjId, Fields.Parent);
        // The field on the other end is Favorite's own Children, so Parent and Children are the
        // two ends of a single link between Favorite objects.
        set => DbSession.SetAssoc(ObjId, Fields.Parent, value?.ObjId ?? Guid.Empty, Fields.Children);
    }
    
    #endregion
    #region Children
    
    /// <summary>
    /// Builds a new collection view on every access, bound to this session and object id. Children
    /// is the owning field and Parent is the field on the other end, mirroring the Parent setter.
    /// </summary>
    public AssocCollection<Favorite> Children => new AssocCollection<Favorite>(DbSession, ObjId, Fields.Children, Fields.Parent);
    
    #endregion
    #region DbSession
    
    public Torridor.Data.DatabaseLayer.DbSession DbSession { get; set; }
    #endregion
    #region ObjId
    public System.Guid ObjId { get; set; }
    #endregion
    #endregion
    #region EntityDefinition
    
    public Torridor.Data.Model.EntityDefinition GetEntityDefinition() => DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
    
    #endregion

    #region Type Id

    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    #endregion

    #region Immedidate Base Entity Properties

    /// <summary>
    /// Favorite has two upcasts, one to NavigationItem and one directly to RootEntity. Each one
    /// only rewraps the same session and id.
    /// </summary>
    public static implicit operator NavigationItem(Favorite value)
        => new NavigationItem { DbSession = value.DbSession, ObjId = value.ObjId };

    public static implicit operator RootEntity(Favorite value)
        => new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };

    #endregion
    #region Concrete Value Cast

    /// <summary>
    /// Checked downcast from NavigationItem. The RootEntity overload below runs the same
    /// stored-type test, so either path throws InvalidCastException when IsAssignableFrom rejects
    /// the stored type for Favorite's TypId.
    /// </summary>
    public static explicit operator Favorite(NavigationItem value)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            throw new InvalidCastException("Cannot cast 'NavigationItem' to 'Favorite'");

        return new Favorite { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    /// <summary>
    /// Returns false and a default Favorite when the NavigationItem's stored type fails the check.
    /// </summary>
    public static bool TryCastFrom(NavigationItem value, out Favorite result)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        {
            result = new Favorite { DbSession = value.DbSession, ObjId = value.ObjId };
            return true;
        }

        result = default;
        return false;
    }

    public static explicit operator Favorite(RootEntity value)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            throw new InvalidCastException("Cannot cast 'RootEntity' to 'Favorite'");

        return new Favorite { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    public static bool TryCastFrom(RootEntity value, out Favorite result)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        {
            result = new Favorite { DbSession = value.DbSession, ObjId = value.ObjId };
            return true;
        }

        result = default;
        return false;
    }

    #endregion
    #region Equality
    
    /// <summary>
    /// Same identity rule as Dashboard: only the session and the object id are compared.
    /// </summary>
    public static bool operator ==(Favorite a, Favorite b) 
        => a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    
    public static bool operator !=(Favorite a, Favorite b) 
        => a.DbSession != b.DbSession || a.ObjId != b.ObjId;

    #endregion
    #region IEquatable<T>

    public bool Equals(Favorite other)
        => this == other;

    #endregion

    #region Overridden from System.Object

    public override bool Equals(object? obj) => obj is Favorite t && Equals(t);

    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

    public override string ToString() => ObjId.ToString();

    #endregion

    #region Serialization

    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>
        : EntityFormatter<TWriteBuffer, TReadBuffer, Favorite>
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct;

    #endregion

    #region Generated

    /// <summary>
    /// Apart from the shared ids, Uri, Icon, Position, Object, FavoriteOf, Parent and Children are
    /// keys that only Favorite uses in this document.
    /// </summary>
    public static class Fields
    {
        public static readonly Guid CreatedAt = new Guid((ReadOnlySpan<byte>) [
          0xf2, 0x9a, 0xe9, 0x71, 0xca, 0x1c, 0xf8, 0x4c, 
          0x83, 0x8b, 0xe0, 0x12, 0x84, 0xf2, 0x43, 0xf0
        ]);
        public static readonly Guid UpdatedAt = new Guid((ReadOnlySpan<byte>) [
          0x16, 0xeb, 0x49, 0x36, 0x6c, 0xd3, 0x94, 0x49, 
          0xb0, 0x11, 0xca, 0x33, 0x46, 0x25, 0xa4, 0x0b
        ]);
        public static readonly Guid DisplayName = new Guid((ReadOnlySpan<byte>) [
          0x1e, 0x7a, 0x0c, 0x5d, 0x9f, 0x3b, 0x62, 0x4e, 
          0xa8, 0xd4, 0x91, 0xf2, 0xc6, 0xb7, 0xe0, 0x34
        ]);
        public static readonly Guid Name = new Guid((ReadOnlySpan<byte>) [
          0x2e, 0x18, 0x1f, 0xa6, 0x61, 0xe4, 0x8b, 0x48, 
          0x91, 0xd7, 0x37, 0xaf, 0x45, 0x74, 0x3e, 0xb3
        ]);
        public static readonly Guid Uri = new Guid((ReadOnlySpan<byte>) [
          0x20, 0x15, 0xaf, 0xb2, 0xb5, 0x0c, 0x7b, 0x4e, 
          0x93, 0x77, 0x9f, 0xcf, 0xf6, 0xd7, 0xc3, 0x38
        ]);
        public static readonly Guid Icon = new Guid((ReadOnlySpan<byte>) [
          0xc0, 0x25, 0x00, 0x7b, 0xad, 0x51, 0x05, 0x40, 
          0xa3, 0x48, 0xc7, 0x6e, 0x42, 0x3c, 0x4b, 0xf5
        ]);
        public static readonly Guid Position = new Guid((ReadOnlySpan<byte>) [
          0x16, 0x94, 0xf8, 0x88, 0x40, 0x0d, 0x00, 0x46, 
          0x94, 0xb7, 0x95, 0xf2, 0x7a, 0x77, 0x2f, 0x48
        ]);
        public static readonly Guid UpdatedBy = new Guid((ReadOnlySpan<byte>) [
          0x86, 0x73, 0x04, 0x3f, 0xb4, 0x0b, 0x41, 0x4a, 
          0x9e, 0x43, 0xa2, 0xd3, 0xc9, 0x2f, 0x9e, 0x46
        ]);
        public static readonly Guid CreatedBy = new Guid((ReadOnlySpan<byte>) [
          0xbe, 0xb3, 0xd5, 0xd9, 0x04, 0x21, 0x3c, 0x4b, 
          0xb8, 0x31, 0xb4, 0x89, 0xbe, 0xbb, 0xac, 0x9c
        ]);
        public static readonly Guid Object = new Guid((ReadOnlySpan<byte>) [
          0x25, 0xaa, 0x45, 0x06, 0xfb, 0x05, 0x87, 0x43, 
          0xbc, 0x6f, 0xc3, 0x01, 0x08, 0x35, 0x34, 0x4e
        ]);
        public static readonly Guid FavoriteOf = new Guid((ReadOnlySpan<byte>) [
          0x25, 0x47, 0xaa, 0x49, 0x07, 0xb1, 0x6a, 0x42, 
          0xba, 0x71, 0x81, 0xc7, 0x83, 0xb0, 0x8b, 0x59
        ]);
        public static readonly Guid Parent = new Guid((ReadOnlySpan<byte>) [
          0x20, 0xff, 0xa8, 0x40, 0xa8, 0xe7, 0x9c, 0x4d, 
          0xaa, 0x54, 0x85, 0xe9, 0xd4, 0x3b, 0x30, 0xed
        ]);
        public static readonly Guid Children = new Guid((ReadOnlySpan<byte>) [
          0xcb, 0xb6, 0x57, 0x4b, 0x86, 0x9b, 0x7d, 0x4f, 
          0x82, 0xfc, 0xf6, 0x72, 0x92, 0x19, 0xa1, 0x3a
        ]);
    }

    #endregion

}
