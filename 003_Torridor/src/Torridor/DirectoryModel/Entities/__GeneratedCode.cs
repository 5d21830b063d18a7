/*
 * Defines two entity handles, ProjectMembersLink and User, that hold only a DbSession and an
 * object id. They read or write every field through that session on each access, so all copies of
 * a handle refer to the same stored object. Scalar fields go through BuiltInValueAccessors, single
 * associations through GeneratedCodeHelper.GetAssoc and SetAssoc, and collections are wrapped in
 * an AssocCollection built from a forward and a reverse field id. A User is made with its
 * constructor, which allocates a new object of its TypId. A ProjectMembersLink comes from
 * User.ProjectsLink or ProjectMembersLink.Of, which register a link between two objects and use
 * the id that comes back as the link's own object id. Both types convert to RootEntity freely, and
 * back only after the stored type id is checked.
 */
namespace Torridor.DirectoryModel.Entities;

using System;
using System.Buffers;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;using System.Diagnostics.CodeAnalysis;using Torridor.Data.Model;using Torridor.BaseModel.Entities;using Torridor.BaseModel.Values;using MessagePack;using Torridor.Data.Serialization;[MessagePackFormatter(typeof(ProjectMembersLink.EntityWireFormatter<,>))]public struct ProjectMembersLink : IWithObjId, ITransactionObject, IEquatable<ProjectMembersLink>
    {
        /// <summary>
        /// Field ids that the accessors below pass to the session. The five ids for CreatedAt,
        /// UpdatedAt, DisplayName, UpdatedBy and CreatedBy hold the same bytes here as in
        /// User.Fields, so both types address the same shared fields.
        /// </summary>
        public static class Fields
        {
            public static readonly System.Guid CreatedAt = new Guid(new byte[] {242,154,233,113,202,28,248,76,131,139,224,18,132,242,67,240});
public static readonly System.Guid UpdatedAt = new Guid(new byte[] {22,235,73,54,108,211,148,73,176,17,202,51,70,37,164,11});
public static readonly System.Guid DisplayName = new Guid(new byte[] {30,122,12,93,159,59,98,78,168,212,145,242,198,183,224,52});
public static readonly System.Guid LastAccessedAt = new Guid(new byte[] {223,168,65,192,50,233,194,64,131,253,195,115,176,254,255,200});
public static readonly System.Guid UpdatedBy = new Guid(new byte[] {134,115,4,63,180,11,65,74,158,67,162,211,201,47,158,70});
public static readonly System.Guid CreatedBy = new Guid(new byte[] {190,179,213,217,4,33,60,75,184,49,180,137,190,187,172,156});
        }

        /// <summary>
        /// The static id of this entity type, checked by the casts from RootEntity. The nested wire
        /// formatter has an empty body, so all MessagePack behaviour comes from the EntityFormatter
        /// base. The Of method after it takes the session from the source only and registers the
        /// link with fixed forward and reverse field ids. It returns a handle to the link object
        /// itself, not to either end.
        /// </summary>
        public static System.Guid TypId { get; } = new Guid(new byte[] {211, 161, 17, 85, 173, 172, 243, 95, 136, 170, 46, 188, 237, 89, 25, 58});public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, ProjectMembersLink> where TWriteBuffer: struct, SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer: struct, SerializerFoundation.IReadBuffer, allows ref struct{
          }public static ProjectMembersLink Of<TSource, TTarget>(TSource source, TTarget target)where TSource: ITransactionObject, IWithObjId
where TTarget: ITransactionObject, IWithObjId
          {var res = new ProjectMembersLink
          {
            DbSession = source.DbSession,
            ObjId = source.DbSession.RegisterLink(source.ObjId, new Guid(new byte[] {206,196,3,79,45,127,54,65,160,164,182,62,84,64,69,94}),target.ObjId,new Guid(new byte[] { 63, 124, 28, 210, 133, 92, 185, 71, 130, 10, 180, 229, 24, 55, 229, 57 })),
          };return res;}private DbSession s;public DbSession DbSession {readonly get {return s;}set {s = value;}}private System.Guid t;public System.Guid ObjId {readonly get {return t;}set {t = value;}}
        /// <summary>
        /// Every accessor rereads or rewrites the store through the session; the struct caches no
        /// value, so a read after a write through another copy sees the new value.
        /// </summary>
        public System.DateTime CreatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
        }
public System.DateTime UpdatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
        }
/// <summary>
/// Read-only here: no setter is exposed for DisplayName on this type or on User.
/// </summary>
public string DisplayName
        {
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
        }
public System.DateTime LastAccessedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.LastAccessedAt);set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.LastAccessedAt, value);
        }
/// <summary>
///             The user who updated this object last.
///         </summary>
public User UpdatedBy
          {
            // The setter passes User.Fields.UpdatedObjs as the reverse field, so the helper can
            // keep the user's UpdatedObjs collection in step with this end. The value is read
            // through its ObjId, so a default User passes its empty id.
            get {return GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);} set {GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);}
          }
/// <summary>
///             The user who created the object. (Null if the object was created by the system.)
///         </summary>
public User CreatedBy
          {
            get {return GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);} set {GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);}
          }
/// <summary>
/// Looks up the definition by the type id stored for this object, not by the static TypId, so it
/// returns whatever type the session records for the object.
/// </summary>
public EntityDefinition GetEntityDefinition()
        {
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        public System.Guid GetTypId()
        {
            return DbSession.GetTypId(ObjId);
        }

        /// <summary>
        /// Widening conversion with no check: the RootEntity shares this handle's session and id,
        /// so it names the same object.
        /// </summary>
        public static implicit operator RootEntity(ProjectMembersLink value)
        {
            return new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };
        }

        /// <summary>
        /// The type is read from the session first, so a RootEntity with no session throws a
        /// NullReferenceException before the type check. IsAssignableFrom decides, from TypId and
        /// the stored type, whether the object may be viewed as this type.
        /// </summary>
        public static explicit operator ProjectMembersLink(RootEntity value)
        {
            var actualTypId = value.DbSession.GetTypId(value.ObjId);
            // Mismatch throws InvalidCastException; TryCastFrom below makes the same check without
            // throwing.
            if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, actualTypId))
            {
                throw new InvalidCastException("Cannot cast 'RootEntity' to 'ProjectMembersLink'");
            }
            return new ProjectMembersLink { DbSession = value.DbSession, ObjId = value.ObjId };
        }

        /// <summary>
        /// Same check as the explicit cast; on failure result is the default handle, whose session
        /// is null and id empty.
        /// </summary>
        public static bool TryCastFrom(RootEntity value, out ProjectMembersLink result)
        {
            var actualTypId = value.DbSession.GetTypId(value.ObjId);
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, actualTypId))
            {
                result = new ProjectMembersLink { DbSession = value.DbSession, ObjId = value.ObjId };
                return true;
            }
            result = default;
            return false;
        }

        /// <summary>
        /// Identity equality: both handles must hold the same DbSession instance, not merely equal
        /// sessions, and the same id. Two default handles compare equal because both sessions are
        /// null.
        /// </summary>
        public static bool operator ==(ProjectMembersLink a, ProjectMembersLink b) => ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;

        /// <summary>
        /// Exact negation of == by De Morgan, so the two operators never disagree.
        /// </summary>
        public static bool operator !=(ProjectMembersLink a, ProjectMembersLink b) => !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;

        public bool Equals(ProjectMembersLink other) => this == other;

        public override bool Equals(object? obj) => obj is ProjectMembersLink other && Equals(other);

        /// <summary>
        /// Built from the same two values that equality compares, so equal handles hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

        /// <summary>
        /// Only the id is printed, so handles to the same id in different sessions print the same
        /// text.
        /// </summary>
        public override string ToString() => ObjId.ToString();
}

/// <summary>
/// User is serialized with its own nested formatter, which, like the one above, adds nothing to the
/// EntityFormatter base.
/// </summary>
[MessagePackFormatter(typeof(User.EntityWireFormatter<,>))]
public struct User : IWithObjId, ITransactionObject, IEquatable<User>
    {
        /// <summary>
        /// Includes, besides the shared base fields, the ids of User's own scalars and of the
        /// forward sides of its associations. The Projects id is the one that ProjectsLink passes
        /// to RegisterLink.
        /// </summary>
        public static class Fields
        {
            public static readonly System.Guid CreatedAt = new Guid(new byte[] {242,154,233,113,202,28,248,76,131,139,224,18,132,242,67,240});
public static readonly System.Guid UpdatedAt = new Guid(new byte[] {22,235,73,54,108,211,148,73,176,17,202,51,70,37,164,11});
public static readonly System.Guid DisplayName = new Guid(new byte[] {30,122,12,93,159,59,98,78,168,212,145,242,198,183,224,52});
public static readonly System.Guid Name = new Guid(new byte[] {109,186,99,251,121,215,34,69,169,30,251,215,200,48,137,23});
public static readonly System.Guid Email = new Guid(new byte[] {119,103,99,72,46,135,160,65,143,178,141,136,25,200,181,209});
public static readonly System.Guid RemovedAt = new Guid(new byte[] {65,163,48,210,131,161,134,70,168,59,204,99,247,88,140,96});
public static readonly System.Guid UpdatedBy = new Guid(new byte[] {134,115,4,63,180,11,65,74,158,67,162,211,201,47,158,70});
public static readonly System.Guid CreatedBy = new Guid(new byte[] {190,179,213,217,4,33,60,75,184,49,180,137,190,187,172,156});
public static readonly System.Guid Favorites = new Guid(new byte[] {200,117,150,46,99,14,218,77,168,22,43,44,232,1,224,158});
public static readonly System.Guid UpdatedObjs = new Guid(new byte[] {226,78,31,107,69,203,155,72,190,16,16,119,114,196,119,165});
public static readonly System.Guid CreatedObjs = new Guid(new byte[] {96,9,12,101,114,45,228,76,164,16,238,226,193,181,232,204});
public static readonly System.Guid ObjectLayouts = new Guid(new byte[] {54,205,178,230,2,128,81,66,157,26,170,38,184,176,243,131});
public static readonly System.Guid Settings = new Guid(new byte[] {19,163,230,184,163,227,84,74,191,75,84,1,205,198,111,39});
public static readonly System.Guid Roles = new Guid(new byte[] {88,91,248,214,26,221,250,78,135,122,15,169,247,144,108,108});
public static readonly System.Guid Projects = new Guid(new byte[] {63,124,28,210,133,92,185,71,130,10,180,229,24,55,229,57});
        }

        /// <summary>
        /// The constructor that follows always creates a new stored object of this TypId in the
        /// given session. To wrap an existing object, set DbSession and ObjId in an object
        /// initializer instead, as the casts do.
        /// </summary>
        public static System.Guid TypId { get; } = new Guid(new byte[] {53,224,63,80,230,32,197,79,186,135,246,92,122,9,143,125});public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, User> where TWriteBuffer: struct, SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer: struct, SerializerFoundation.IReadBuffer, allows ref struct{
          }public User(DbSession dbSession){DbSession = dbSession;ObjId = DbSession.CreateObj(TypId);}private DbSession u;public DbSession DbSession {readonly get {return u;}set {u = value;}}private System.Guid v;public System.Guid ObjId {readonly get {return v;}set {v = value;}}
        public System.DateTime CreatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
        }
public System.DateTime UpdatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
        }
public string DisplayName
        {
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
        }
public string Name
        {
            // Unlike the DateTime setters, Name and Email write raw UTF-16 bytes from
            // Encoding.Unicode straight to the session. A null value makes GetBytes throw
            // ArgumentNullException before anything is stored.
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.Name);set => DbSession.SetFldValue(ObjId, Fields.Name, Encoding.Unicode.GetBytes(value));
        }
public string Email
        {
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.Email);set => DbSession.SetFldValue(ObjId, Fields.Email, Encoding.Unicode.GetBytes(value));
        }
public System.DateTime RemovedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.RemovedAt);set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.RemovedAt, value);
        }
/// <summary>
///             The user who updated this object last.
///         </summary>
public User UpdatedBy
          {
            // Self-association: a User's UpdatedBy is itself a User, and setting it also names the
            // UpdatedObjs field of the target user as the reverse side.
            get {return GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);} set {GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);}
          }
/// <summary>
///             The user who created the object. (Null if the object was created by the system.)
///         </summary>
public User CreatedBy
          {
            get {return GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);} set {GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);}
          }
/// <summary>
///             Other entities that the user made a favorite.
///         </summary>
public AssocCollection<Torridor.BaseModel.Entities.Favorite> Favorites
          {
            get
            {
                // Each get builds a fresh collection from this object's forward field and the
                // reverse field on Favorite. Nothing is cached, so the collection reflects the
                // store at the time it is used.
                return new AssocCollection<Torridor.BaseModel.Entities.Favorite>(DbSession, ObjId, Fields.Favorites, Torridor.BaseModel.Entities.Favorite.Fields.FavoriteOf);
            }
          }
/// <summary>
///             The objects the user has updated.
///         </summary>
public AssocCollection<Torridor.BaseModel.Entities.RootEntity> UpdatedObjs
          {
            get
            {
                // The reverse field is on RootEntity, so this collection spans objects of any type
                // whose UpdatedBy points at this user.
                return new AssocCollection<Torridor.BaseModel.Entities.RootEntity>(DbSession, ObjId, Fields.UpdatedObjs, Torridor.BaseModel.Entities.RootEntity.Fields.UpdatedBy);
            }
          }
/// <summary>
///             The objects the user has created.
///         </summary>
public AssocCollection<Torridor.BaseModel.Entities.RootEntity> CreatedObjs
          {
            get
            {
                return new AssocCollection<Torridor.BaseModel.Entities.RootEntity>(DbSession, ObjId, Fields.CreatedObjs, Torridor.BaseModel.Entities.RootEntity.Fields.CreatedBy);
            }
          }
/// <summary>
///             The layouts the user has defined for entity types.
///         </summary>
public AssocCollection<Torridor.BaseModel.Entities.ObjectLayout> ObjectLayouts
          {
            get
            {
                return new AssocCollection<Torridor.BaseModel.Entities.ObjectLayout>(DbSession, ObjId, Fields.ObjectLayouts, Torridor.BaseModel.Entities.ObjectLayout.Fields.User);
            }
          }
/// <summary>
///             The settings of the user.
///         </summary>
public AssocCollection<Torridor.BaseModel.Entities.Setting> Settings
          {
            get
            {
                return new AssocCollection<Torridor.BaseModel.Entities.Setting>(DbSession, ObjId, Fields.Settings, Torridor.BaseModel.Entities.Setting.Fields.User);
            }
          }
/// <summary>
///             The roles of the user.
///         </summary>
public AssocCollection<Torridor.BaseModel.Entities.Role> Roles
          {
            get
            {
                return new AssocCollection<Torridor.BaseModel.Entities.Role>(DbSession, ObjId, Fields.Roles, Torridor.BaseModel.Entities.Role.Fields.Users);
            }
          }
/// <summary>
///             The projects the user is a member of.
///         </summary>
public AssocCollection<Project> Projects
          {
            get
            {
                // Pairs User.Fields.Projects with Project.Fields.Members, the same pair that
                // ProjectsLink registers.
                return new AssocCollection<Project>(DbSession, ObjId, Fields.Projects, Project.Fields.Members);
            }
          }
/// <summary>
/// Registers a link from this user to the project and returns a handle whose ObjId is the id from
/// RegisterLink. The link then has its own CreatedAt, UpdatedBy and other fields, readable through
/// ProjectMembersLink.
/// </summary>
public ProjectMembersLink ProjectsLink(Project other)
          {
            return new ProjectMembersLink
      {
        DbSession = DbSession,
        ObjId = DbSession.RegisterLink(ObjId, Fields.Projects, other.ObjId, Project.Fields.Members)
      };
          }
public EntityDefinition GetEntityDefinition()
        {
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        public System.Guid GetTypId()
        {
            return DbSession.GetTypId(ObjId);
        }

        public static implicit operator RootEntity(User value)
        {
            return new RootEntity { DbSession = value.DbSession, ObjId = value.ObjId };
        }

        /// <summary>
        /// Same check as ProjectMembersLink's explicit cast, against User's TypId.
        /// </summary>
        public static explicit operator User(RootEntity value)
        {
            var actualTypId = value.DbSession.GetTypId(value.ObjId);
            if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, actualTypId))
            {
                throw new InvalidCastException("Cannot cast 'RootEntity' to 'User'");
            }
            return new User { DbSession = value.DbSession, ObjId = value.ObjId };
        }

        public static bool TryCastFrom(RootEntity value, out User result)
        {
            var actualTypId = value.DbSession.GetTypId(value.ObjId);
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, actualTypId))
            {
                result = new User { DbSession = value.DbSession, ObjId = value.ObjId };
                return true;
            }
            result = default;
            return false;
        }

        /// <summary>
        /// As with the link type, equality needs the same session instance and id. A User wrapped
        /// as RootEntity and cast back compares equal to the original.
        /// </summary>
        public static bool operator ==(User a, User b) => ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;

        public static bool operator !=(User a, User b) => !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;

        public bool Equals(User other) => this == other;

        public override bool Equals(object? obj) => obj is User other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);

        public override string ToString() => ObjId.ToString();
}
