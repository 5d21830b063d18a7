/*
 * Defines Project as a struct handle over one stored object, holding only a DbSession and an
 * ObjId. It reads and writes each field through the session by the ids in Fields. Besides the
 * dates, names and creator links it shares with PluginListing, it has a Shorthand string and a
 * Color read through ColorField. Its Members association has User.Fields.Projects as the other
 * end. ProjectSaveAction fills in Shorthand and Color on new projects, and ProjectValidator warns
 * when Members is empty.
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
using Torridor.DirectoryModel.FieldTypes;

#nullable enable
namespace Torridor.DirectoryModel.Entities;

// A named project people belong to.
[MessagePackFormatter(typeof(Project.EntityWireFormatter<,>))]
public struct Project : IWithObjId, ITransactionObject, IEquatable<Project>
{
    // The wire format for this entity.
    public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, Project>
        where TWriteBuffer : struct, IWriteBuffer, allows ref struct
        where TReadBuffer : struct, IReadBuffer, allows ref struct;

    public Project()
    {
    }

    /// <summary>
    /// Creates the stored object in the session first; the struct keeps the returned id, and later
    /// setters write to that object.
    /// </summary>
    public Project( DbSession dbSession )
    {
        DbSession = dbSession;
        ObjId = DbSession.CreateObj( TypId, new() );
    }

    public DbSession DbSession { readonly get; set; } = null!;
    public Guid ObjId { readonly get; set; }
public static Guid TypId { get; } = new("0F500545-F3B3-4AC5-8C7D-F5C2B6B833BC");
public DateTime CreatedAt
{
    get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Project.Fields.CreatedAt);
    set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Project.Fields.CreatedAt, value);
}

public DateTime UpdatedAt
{
    get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Project.Fields.UpdatedAt);
    set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Project.Fields.UpdatedAt, value);
}

public string DisplayName
{
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Project.Fields.DisplayName);
}

public string Name
{
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Project.Fields.Name);
    // The setter encodes with Encoding.Unicode; a null name throws ArgumentNullException before
    // any write.
    set => DbSession.SetFldValue(ObjId, Project.Fields.Name, Encoding.Unicode.GetBytes(value));
}

// A short abbreviation of the project's name.
public string Shorthand
{
    // An empty string here makes ProjectSaveAction fill in initials from Name when a new project
    // is saved; for example, "Green Field Lab" splits into three words and becomes "GF".
    get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Project.Fields.Shorthand);
    set => DbSession.SetFldValue(ObjId, Project.Fields.Shorthand, Encoding.Unicode.GetBytes(value));
}

// What color to use for this project.
public uint Color
{
    // Colors are uint values such as 0xD4E2FFFF from ProjectSaveAction.Palette. A 0 read here
    // counts as no color, and a new project then gets a random palette entry.
    get => ColorField.Read(DbSession, ObjId, Project.Fields.Color);
    set => DbSession.SetFldValue(ObjId, Project.Fields.Color, value.AsSpan());
}

public User UpdatedBy
{
    get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Project.Fields.UpdatedBy);
    // Passes User.Fields.UpdatedObjs as the opposite end, so the link is recorded with its
    // User-side field too.
    set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Project.Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
}

public User CreatedBy
{
    get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Project.Fields.CreatedBy);
    set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Project.Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
}

// The people belonging to this project; each person may belong to several projects.
public AssocCollection<User> Members => new(DbSession, ObjId, Project.Fields.Members, User.Fields.Projects);

// The link between this project and the given member.
public ProjectMembersLink MembersLink(User other) => new() { DbSession = DbSession, ObjId = DbSession.RegisterLink(ObjId, Project.Fields.Members, other.ObjId, User.Fields.Projects) };

/// <summary>
/// Resolves the definition from the stored type id, which may differ from TypId.
/// </summary>
public EntityDefinition GetEntityDefinition() => DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());

public Guid GetTypId() => DbSession.GetTypId(ObjId);

public static implicit operator RootEntity(Project value) =>
    new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };

/// <summary>
/// Throws InvalidCastException when IsAssignableFrom rejects the stored type id for Project's
/// TypId; otherwise it wraps the same session and id.
/// </summary>
public static explicit operator Project(RootEntity value)
{
    var typId = value.DbSession.GetTypId(value.ObjId);
    if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
        throw new InvalidCastException($"Cannot cast 'RootEntity' to '{nameof(Project)}'");
    return new Project { DbSession = value.DbSession, ObjId = value.ObjId };
}

/// <summary>
/// Non-throwing form of the cast; result is default, with a null DbSession, when the check fails.
/// </summary>
public static bool TryCastFrom(RootEntity value, out Project result)
{
    var typId = value.DbSession.GetTypId(value.ObjId);
    if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
    {
        result = new Project { DbSession = value.DbSession, ObjId = value.ObjId };
        return true;
    }
    result = default;
    return false;
}

    /// <summary>
    /// Compares the session by reference and the id by value, so the same id reached through two
    /// sessions counts as two different projects.
    /// </summary>
    public static bool operator ==( Project a, Project b ) => ReferenceEquals( a.DbSession, b.DbSession ) && a.ObjId == b.ObjId;

    public static bool operator !=( Project a, Project b ) => !ReferenceEquals( a.DbSession, b.DbSession ) || a.ObjId != b.ObjId;

    public bool Equals( Project other ) => this == other;

    public override bool Equals( object? obj ) => obj is Project other && Equals( other );

    public override int GetHashCode() => HashCode.Combine( DbSession, ObjId );

    public override string ToString() => ObjId.ToString();
/// <summary>
/// Ids of Project's fields; Members is the one that ProjectValidator reports its warning against.
/// </summary>
public static class Fields
{
    public static readonly Guid CreatedAt = new("71E99AF2-1CCA-4CF8-838B-E01284F243F0");
    public static readonly Guid UpdatedAt = new("3649EB16-D36C-4994-B011-CA334625A40B");
    public static readonly Guid DisplayName = new("5D0C7A1E-3B9F-4E62-A8D4-91F2C6B7E034");
    public static readonly Guid Name = new("98E8BDD3-D03C-4C06-92F4-C7D1D71DB579");
    public static readonly Guid Shorthand = new("A183D334-917D-4220-9056-13976F4EB1AC");
    public static readonly Guid Color = new("2AC4F8A0-81C3-42F0-9A1D-FBB6E72B3FCE");
    public static readonly Guid UpdatedBy = new("3F047386-0BB4-4A41-9E43-A2D3C92F9E46");
    public static readonly Guid CreatedBy = new("D9D5B3BE-2104-4B3C-B831-B489BEBBAC9C");
    public static readonly Guid Members = new("4F03C4CE-7F2D-4136-A0A4-B63E5440455E");
}
}
