/*
 * Defines PluginListing as a struct handle over one stored object: it holds only a DbSession and
 * an ObjId. Every property reads or writes the field with the matching id in Fields through that
 * session. Dates and strings go through BuiltInValueAccessors, and the CreatedBy and UpdatedBy
 * links go through GeneratedCodeHelper with User's inverse fields. Dependencies and Dependents
 * form a self-association. Casts to and from RootEntity check the stored type id, and the nested
 * formatter serializes the struct for MessagePack.
 */
using System;
using System.Text;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.BaseModel.Entities;
using Torridor.Data.Model;
using MessagePack;
using SerializerFoundation;
using Torridor.Data.Serialization;

#nullable enable
namespace Torridor.DirectoryModel.Entities;

/// <summary>
/// The open generic formatter is bound per buffer pair; it is the same type that
/// GeneratedMessagePackFormatterFactory creates.
/// </summary>
[MessagePackFormatter(typeof(PluginListing.EntityWireFormatter<,>))]
public struct PluginListing : IWithObjId, ITransactionObject, IEquatable<PluginListing>
{
    // The wire format for this entity.
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, PluginListing>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct;

    /// <summary>
    /// Leaves DbSession null and ObjId empty; the casts fill in both through object initializers.
    /// </summary>
    public PluginListing()
    {
    }

    public PluginListing( DbSession dbSession )
    {
        DbSession = dbSession;
        // Creates a new stored object of this entity type in the session; the struct keeps only
        // the returned id.
        ObjId = DbSession.CreateObj( TypId, new() );
    }

    /// <summary>
    /// Copies of the struct share the session and the id, so a write through any copy changes the
    /// same stored object.
    /// </summary>
    public DbSession DbSession { readonly get; set; } = null!;
    public Guid ObjId { readonly get; set; }
public static Guid TypId { get; } = new("632A1827-D821-483E-9258-08305FBD1660");
public DateTime CreatedAt
{
    get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, PluginListing.Fields.CreatedAt);
    set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, PluginListing.Fields.CreatedAt, value);
}

public DateTime UpdatedAt
{
    get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, PluginListing.Fields.UpdatedAt);
    set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, PluginListing.Fields.UpdatedAt, value);
}

/// <summary>
/// Read-only here: no setter writes DisplayName.
/// </summary>
public string DisplayName
{
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, PluginListing.Fields.DisplayName);
}

public string Key
{
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, PluginListing.Fields.Key);
    // Stores the UTF-16 bytes from Encoding.Unicode. A null value makes GetBytes throw
    // ArgumentNullException before anything is written.
    set => DbSession.SetFldValue(ObjId, PluginListing.Fields.Key, Encoding.Unicode.GetBytes(value));
}

public string Name
{
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, PluginListing.Fields.Name);
    set => DbSession.SetFldValue(ObjId, PluginListing.Fields.Name, Encoding.Unicode.GetBytes(value));
}

public string Version
{
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, PluginListing.Fields.Version);
    set => DbSession.SetFldValue(ObjId, PluginListing.Fields.Version, Encoding.Unicode.GetBytes(value));
}

public string Author
{
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, PluginListing.Fields.Author);
    set => DbSession.SetFldValue(ObjId, PluginListing.Fields.Author, Encoding.Unicode.GetBytes(value));
}

public string Description
{
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, PluginListing.Fields.Description);
    set => DbSession.SetFldValue(ObjId, PluginListing.Fields.Description, Encoding.Unicode.GetBytes(value));
}

public string Model
{
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, PluginListing.Fields.Model);
    set => DbSession.SetFldValue(ObjId, PluginListing.Fields.Model, Encoding.Unicode.GetBytes(value));
}

public User UpdatedBy
{
    get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, PluginListing.Fields.UpdatedBy);
    // Writes the link by the User's ObjId and passes User.Fields.UpdatedObjs as the other end, so
    // the association is recorded from both sides.
    set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, PluginListing.Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
}

public User CreatedBy
{
    get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, PluginListing.Fields.CreatedBy);
    set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, PluginListing.Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
}

/// <summary>
/// Both collections use the same two field ids in swapped order, so each names the other as the
/// opposite end of one self-association.
/// </summary>
public AssocCollection<PluginListing> Dependencies => new(DbSession, ObjId, PluginListing.Fields.Dependencies, PluginListing.Fields.Dependents);

public AssocCollection<PluginListing> Dependents => new(DbSession, ObjId, PluginListing.Fields.Dependents, PluginListing.Fields.Dependencies);

/// <summary>
/// Looks up the definition by the stored type id rather than the static TypId, so an object of a
/// derived type yields its own definition.
/// </summary>
public EntityDefinition GetEntityDefinition() => DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());

public Guid GetTypId() => DbSession.GetTypId(ObjId);

public static implicit operator RootEntity(PluginListing value) =>
    new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };

/// <summary>
/// Reads the stored type id and checks it with IsAssignableFrom against this entity's TypId. If the
/// check fails, the cast throws InvalidCastException instead of returning a handle.
/// </summary>
public static explicit operator PluginListing(RootEntity value)
{
    var typId = value.DbSession.GetTypId(value.ObjId);
    if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        throw new InvalidCastException($"Cannot cast 'RootEntity' to '{nameof(PluginListing)}'");
    return new PluginListing { DbSession = value.DbSession, ObjId = value.ObjId };
}

/// <summary>
/// Runs the same check as the explicit cast without throwing; on failure, result is default, with a
/// null DbSession.
/// </summary>
public static bool TryCastFrom(RootEntity value, out PluginListing result)
{
    var typId = value.DbSession.GetTypId(value.ObjId);
    if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
    {
        result = new PluginListing { DbSession = value.DbSession, ObjId = value.ObjId };
        return true;
    }
    result = default;
    return false;
}

    /// <summary>
    /// Equal only when both values refer to the same DbSession instance and the same ObjId. Two
    /// default values are equal, since both sessions are null and both ids are empty.
    /// </summary>
    public static bool operator ==( PluginListing a, PluginListing b ) => ReferenceEquals( a.DbSession, b.DbSession ) && a.ObjId == b.ObjId;

    public static bool operator !=( PluginListing a, PluginListing b ) => !ReferenceEquals( a.DbSession, b.DbSession ) || a.ObjId != b.ObjId;

    public bool Equals( PluginListing other ) => this == other;

    public override bool Equals( object? obj ) => obj is PluginListing other && Equals( other );

    /// <summary>
    /// Hashes the same two members that equality compares.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine( DbSession, ObjId );

    /// <summary>
    /// Gives only the id, not any field value.
    /// </summary>
    public override string ToString() => ObjId.ToString();
/// <summary>
/// Field ids used by the properties. CreatedAt, UpdatedAt, DisplayName, UpdatedBy and CreatedBy
/// share their ids with Project.Fields.
/// </summary>
public static class Fields
{
    public static readonly Guid CreatedAt = new("71E99AF2-1CCA-4CF8-838B-E01284F243F0");
    public static readonly Guid UpdatedAt = new("3649EB16-D36C-4994-B011-CA334625A40B");
    public static readonly Guid DisplayName = new("5D0C7A1E-3B9F-4E62-A8D4-91F2C6B7E034");
    public static readonly Guid Key = new("04C348C9-3133-4AF7-96B3-0AC3AF501390");
    public static readonly Guid Name = new("112AD5DA-A42C-4C6B-AA2A-27F595AA2CD2");
    public static readonly Guid Version = new("8D96085E-861B-4EE6-A757-49A3D71B8A57");
    public static readonly Guid Author = new("593242EF-A4CB-4323-83FD-3683C10176C8");
    public static readonly Guid Description = new("2F4A2E3F-D95F-4EA5-B7E0-2B4AFF0FD94E");
    public static readonly Guid Model = new("EBCB7357-710E-4BC4-9629-40350FCEF19F");
    public static readonly Guid UpdatedBy = new("3F047386-0BB4-4A41-9E43-A2D3C92F9E46");
    public static readonly Guid CreatedBy = new("D9D5B3BE-2104-4B3C-B831-B489BEBBAC9C");
    public static readonly Guid Dependencies = new("022B3AC9-D410-4021-AA28-A2364B8B583E");
    public static readonly Guid Dependents = new("1402EC37-FF41-4EB4-BE01-54CF07D3A621");
}
}
