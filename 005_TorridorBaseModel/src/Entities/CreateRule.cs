/*
 * Exposes a stored object of the CreateRule entity type as a struct handle whose only state is a
 * DbSession and an ObjId. Each property reads or writes through that session, using the object id
 * and one of the ids in Fields. The handle therefore needs a session and id before any property is
 * used, either from the session constructor or from an object initializer. Conversions to Rule and
 * RootEntity rewrap the same session and id, while conversions back check the stored type through
 * GeneratedCodeHelper. The Roles collection links rules to roles and is paired with
 * Role.Fields.CreateRules.
 */
using System;
using MessagePack;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;
using Torridor.Data.Serialization;

namespace Torridor.BaseModel.Entities;

/// <summary>
/// The attribute sends MessagePack serialization to the nested EntityWireFormatter. Copying the
/// struct copies only the session reference and the id.
/// </summary>
[MessagePackFormatter(typeof(CreateRule.EntityWireFormatter<,>))]
public struct CreateRule
    : IWithObjId, ITransactionObject, IEquatable<CreateRule>
{
    #region Entity Def Identification
    
    /// <summary>
    /// Type id passed to CreateObj and used as the target type in the checked casts below.
    /// </summary>
    public static Guid TypId { get; } = new Guid((ReadOnlySpan<byte>) [
      0x90, 0x2f, 0x4d, 0x7b, 0x6a, 0x1e, 0x38, 0x4c, 
      0x9f, 0x05, 0x6a, 0x8e, 0x3d, 0x1b, 0x2c, 0x47
    ]);

    #endregion
    #region Constructors
    
    /// <summary>
    /// Used with an object initializer to wrap an existing object. Until DbSession is set, no
    /// property can be read or written.
    /// </summary>
    public CreateRule()
    {
    }

    /// <summary>
    /// Creates a new CreateRule object in the session. DbSession is assigned first because
    /// CreateObj is called through that property.
    /// </summary>
    public CreateRule(DbSession dbSession)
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
        // Stored as UTF-16 little-endian bytes. A null value throws in GetBytes before anything
        // reaches the session.
        set => DbSession.SetFldValue(ObjId, Fields.Name, System.Text.Encoding.Unicode.GetBytes(value));
    }
    
    #endregion
    #region TargetType
    
    /// <summary>
    /// TargetType
    /// </summary>
    public System.String TargetType {
        get => DbSession.GetStringFldValue(ObjId, Fields.TargetType);
        // TargetType is a free string. Nothing here checks that it names an actual entity type.
        set => DbSession.SetFldValue(ObjId, Fields.TargetType, System.Text.Encoding.Unicode.GetBytes(value));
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
        // The setter stores the user's id and names User.Fields.UpdatedObjs as the field on the
        // other end of the link.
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
    #region Roles
    
    /// <summary>
    /// Builds a new collection view on every access, over this object's Roles field, with
    /// Role.Fields.CreateRules as the field on the other end.
    /// </summary>
    public AssocCollection<Role> Roles => new AssocCollection<Role>(DbSession, ObjId, Fields.Roles, Role.Fields.CreateRules);
    
    #endregion
    #region DbSession
    
    public Torridor.Data.DatabaseLayer.DbSession DbSession { get; set; }
    #endregion
    #region ObjId
    public System.Guid ObjId { get; set; }
    #endregion
    #endregion
    #region EntityDefinition
    
    /// <summary>
    /// Resolves the definition of the stored type, which GetTypId reads from the session.
    /// </summary>
    public Torridor.Data.Model.EntityDefinition GetEntityDefinition() => DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
    
    #endregion

    #region Type Id

    public Guid GetTypId() => DbSession.GetTypId(ObjId);

    #endregion

    #region Immedidate Base Entity Properties

    /// <summary>
    /// The upcasts to Rule and RootEntity copy only the session and id and never ask the session
    /// for the stored type.
    /// </summary>
    public static implicit operator Rule(CreateRule value)
        => new Rule { DbSession = value.DbSession, ObjId = value.ObjId };

    public static implicit operator RootEntity(CreateRule value)
        => new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };

    #endregion
    #region Concrete Value Cast

    /// <summary>
    /// Succeeds only when IsAssignableFrom accepts the stored type id for CreateRule's TypId.
    /// Otherwise it throws InvalidCastException and no handle is created.
    /// </summary>
    public static explicit operator CreateRule(Rule value)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            throw new InvalidCastException("Cannot cast 'Rule' to 'CreateRule'");

        return new CreateRule { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    /// <summary>
    /// Same check as the explicit cast from Rule, but it reports failure through the return value
    /// instead of throwing.
    /// </summary>
    public static bool TryCastFrom(Rule value, out CreateRule result)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        {
            result = new CreateRule { DbSession = value.DbSession, ObjId = value.ObjId };
            return true;
        }

        result = default;
        return false;
    }

    public static explicit operator CreateRule(RootEntity value)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            throw new InvalidCastException("Cannot cast 'RootEntity' to 'CreateRule'");

        return new CreateRule { DbSession = value.DbSession, ObjId = value.ObjId };
    }

    /// <summary>
    /// When it fails, result is a default CreateRule with a null DbSession, so its properties must
    /// not be read.
    /// </summary>
    public static bool TryCastFrom(RootEntity value, out CreateRule result)
    {
        var typId = value.DbSession.GetTypId(value.ObjId);
        if(GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        {
            result = new CreateRule { DbSession = value.DbSession, ObjId = value.ObjId };
            return true;
        }

        result = default;
        return false;
    }

    #endregion
    #region Equality
    
    /// <summary>
    /// Equality ignores field values: two handles match when both their session and their object id
    /// match.
    /// </summary>
    public static bool operator ==(CreateRule a, CreateRule b) 
        => a.DbSession == b.DbSession && a.ObjId == b.ObjId;
    
    public static bool operator !=(CreateRule a, CreateRule b) 
        => a.DbSession != b.DbSession || a.ObjId != b.ObjId;

    #endregion
    #region IEquatable<T>

    public bool Equals(CreateRule other)
        => this == other;

    #endregion

    #region Overridden from System.Object

    public override bool Equals(object? obj) => obj is CreateRule t && Equals(t);

    /// <summary>
    /// The hash uses the same pair that == compares.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

    public override string ToString() => ObjId.ToString();

    #endregion

    #region Serialization

    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>
        : EntityFormatter<TWriteBuffer, TReadBuffer, CreateRule>
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct;

    #endregion

    #region Generated

    /// <summary>
    /// CreatedAt, UpdatedAt, DisplayName, UpdatedBy and CreatedBy have the same bytes as in
    /// Dashboard and Favorite. Name, TargetType and Roles are ids that only CreateRule uses.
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
          0xcc, 0xc1, 0x97, 0x47, 0x44, 0xcd, 0x9b, 0x45, 
          0x99, 0xb0, 0x3a, 0xfa, 0x52, 0x0a, 0xab, 0xe2
        ]);
        public static readonly Guid TargetType = new Guid((ReadOnlySpan<byte>) [
          0x14, 0x6b, 0x2c, 0x9e, 0x7d, 0x5a, 0x83, 0x4f, 
          0xb0, 0xe1, 0x4d, 0x6f, 0x8a, 0x2c, 0x3b, 0x95
        ]);
        public static readonly Guid UpdatedBy = new Guid((ReadOnlySpan<byte>) [
          0x86, 0x73, 0x04, 0x3f, 0xb4, 0x0b, 0x41, 0x4a, 
          0x9e, 0x43, 0xa2, 0xd3, 0xc9, 0x2f, 0x9e, 0x46
        ]);
        public static readonly Guid CreatedBy = new Guid((ReadOnlySpan<byte>) [
          0xbe, 0xb3, 0xd5, 0xd9, 0x04, 0x21, 0x3c, 0x4b, 
          0xb8, 0x31, 0xb4, 0x89, 0xbe, 0xbb, 0xac, 0x9c
        ]);
        public static readonly Guid Roles = new Guid((ReadOnlySpan<byte>) [
          0x41, 0x9c, 0x7e, 0x2d, 0x3a, 0x6b, 0x18, 0x4f, 
          0x9c, 0x52, 0x8a, 0x1f, 0x4e, 0x6d, 0x3b, 0x07
        ]);
    }

    #endregion

}
