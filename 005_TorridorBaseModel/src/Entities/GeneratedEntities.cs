/*
 * Defines four struct handles to objects held in a DbSession: RootEntity, and RoleUsersLink, Rule
 * and SaveAction, which convert to and from it. Each struct stores only a session reference and an
 * object id. Every property read or write calls the session or a helper with that pair and a Guid
 * field key from the nested Fields class, so a handle caches no field values. RootEntity, Rule and
 * SaveAction create their stored object through a constructor taking a DbSession, while
 * RoleUsersLink is created by Of, which registers a link between two existing objects. Equality
 * means the same session instance and the same id.
 */
using System;
using System.Buffers;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using MessagePack;
using SerializerFoundation;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Serialization;

#nullable enable
#pragma warning disable CS0108 // hides inherited members; missing new keyword
#pragma warning disable CS1591 // missing XML comment for publicly visible type or member

namespace Torridor.BaseModel.Entities
{
    /// <summary>
    /// The attribute points MessagePack at the nested open generic formatter, so all wire reading
    /// and writing of this struct comes from the EntityFormatter base class.
    /// </summary>
    [MessagePackFormatter(typeof(RoleUsersLink.EntityWireFormatter<,>))]
    public struct RoleUsersLink : IWithObjId, ITransactionObject, IEquatable<RoleUsersLink>
    {
        /// <summary>
        /// Leaves the handle with no session. Members that call DbSession directly, such as
        /// GetTypId and GetEntityDefinition, throw NullReferenceException until DbSession and ObjId
        /// are assigned.
        /// </summary>
        public RoleUsersLink()
        {
            _objId = new Guid();
            _dbSession = null;
        }

        /// <summary>
        /// This struct has no DbSession constructor, so Of is the only factory it offers. Both
        /// constraints require ITransactionObject, which is what supplies DbSession and ObjId on
        /// source and target.
        /// </summary>
        public static RoleUsersLink Of<TSource, TTarget>(TSource source, TTarget target)
            where TSource : notnull, ITransactionObject
            where TTarget : notnull, ITransactionObject
        {
            // Only the source's session is used: it stores the link and becomes the new handle's
            // session, while the target contributes only its ObjId. The id returned by
            // RegisterLink becomes this link's ObjId, and the two fixed Guids are passed beside
            // the source and target ids.
            return new()
            {
                DbSession = source.DbSession,
                ObjId = source.DbSession.RegisterLink(source.ObjId, new Guid(new byte[]{133, 148, 70, 171, 84, 46, 200, 77, 166, 5, 32, 133, 95, 217, 47, 106}), target.ObjId, new Guid(new byte[]{88, 91, 248, 214, 26, 221, 250, 78, 135, 122, 15, 169, 247, 144, 108, 108})),
            };
        }

        /// <summary>
        /// Because the struct is copied by value, assigning DbSession or ObjId on a copy leaves
        /// other copies pointing at their old values.
        /// </summary>
        private DbSession? _dbSession;
        public DbSession? DbSession
        {
            readonly get => _dbSession;
            set => _dbSession = value;
        }

        /// <summary>
        /// The readonly getters let these properties be read on readonly instances or through in
        /// parameters without the compiler making a defensive copy.
        /// </summary>
        private Guid _objId;
        public Guid ObjId
        {
            readonly get => _objId;
            set => _objId = value;
        }

        /// <summary>
        /// Each access reaches the session: the getter reads the stored value and the setter writes
        /// it straight back. Reading the same property twice can therefore give different results
        /// if the object changes in between.
        /// </summary>
        public DateTime CreatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
            set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
        }

        public DateTime UpdatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
            set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
        }

        /// <summary>
        /// DisplayName has a getter only, so it cannot be assigned through this handle.
        /// </summary>
        public string DisplayName
        {
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
        }

        public DateTime ValidUntil
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.ValidUntil);
            set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.ValidUntil, value);
        }

        /// <summary>
        /// The getter returns a User handle for the object linked under the UpdatedBy field.
        /// </summary>
        public User UpdatedBy
        {
            get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
            // The setter passes only value.ObjId, not value's session, together with
            // User.Fields.UpdatedObjs, the field on the User side that lists this object. The link
            // is written into this handle's session.
            set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
        }

        public User CreatedBy
        {
            get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
            set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
        }

        /// <summary>
        /// Looks up the definition by the type id stored in the session, not by the static TypId.
        /// For an object whose stored type differs from this struct's TypId, the definition of the
        /// stored type is returned.
        /// </summary>
        public EntityDefinition GetEntityDefinition()
        {
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        /// <summary>
        /// Asks the session for the object's actual stored type on every call. Contrast this with
        /// the static TypId, which is fixed for this struct.
        /// </summary>
        public Guid GetTypId()
        {
            return DbSession.GetTypId(ObjId);
        }

        /// <summary>
        /// Widening to RootEntity needs no check: it copies the session and id into a new
        /// RootEntity handle, and both handles refer to the same stored object.
        /// </summary>
        public static implicit operator RootEntity(RoleUsersLink value)
        {
            return new RootEntity()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
        }

        /// <summary>
        /// Narrowing asks the session for the object's real type and lets
        /// GeneratedCodeHelper.IsAssignableFrom decide whether this struct's TypId accepts it. The
        /// cast throws InvalidCastException when it does not.
        /// </summary>
        public static explicit operator RoleUsersLink(RootEntity value)
        {
            var typId = value.DbSession.GetTypId(value.ObjId);
            // The static TypId is the expected type and typId is the object's actual one; the
            // order of these two arguments matters.
            if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            {
                throw new InvalidCastException($"Cannot cast '{nameof(RootEntity)}' to '{nameof(RoleUsersLink)}'");
            }

            return new RoleUsersLink()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
        }

        /// <summary>
        /// Applies the same check as the explicit cast but reports failure with false instead of
        /// throwing.
        /// </summary>
        public static bool TryCastFrom(RootEntity value, out RoleUsersLink result)
        {
            var typId = value.DbSession.GetTypId(value.ObjId);
            if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            {
                // On failure, result is default, with a null session, so it must not be used when
                // the method returns false.
                result = default;
                return false;
            }

            result = new RoleUsersLink()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
            return true;
        }

        /// <summary>
        /// ReferenceEquals means two handles with the same ObjId but different DbSession instances
        /// compare unequal, and two handles that both have a null session compare by ObjId alone.
        /// </summary>
        public static bool operator ==(RoleUsersLink a, RoleUsersLink b)
        {
            return ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;
        }

        /// <summary>
        /// This is the exact negation of ==, following De Morgan: either the sessions differ or the
        /// ids differ.
        /// </summary>
        public static bool operator !=(RoleUsersLink a, RoleUsersLink b)
        {
            return !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;
        }

        public bool Equals(RoleUsersLink other)
        {
            return this == other;
        }

        public override bool Equals([NotNullWhen(true)] object? obj)
        {
            return obj is RoleUsersLink x && Equals(x);
        }

        /// <summary>
        /// The hash combines the same two members that equality compares, so equal handles share
        /// the same session object and id and therefore the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(DbSession, ObjId);
        }

        /// <summary>
        /// Only the id is printed, so handles from different sessions can print the same text even
        /// though they compare unequal.
        /// </summary>
        public override string ToString()
        {
            return ObjId.ToString();
        }

        /// <summary>
        /// A fixed type id for this struct. It is passed to the assignability check in the casts,
        /// and the constructors of the other structs pass their own TypId to CreateObj.
        /// </summary>
        public static Guid TypId { get; } = new Guid(new byte[]{183, 208, 139, 108, 150, 76, 234, 93, 146, 94, 9, 25, 247, 49, 107, 74});

        /// <summary>
        /// Has no members of its own; it exists to bind EntityFormatter to this struct so the
        /// attribute above can name it.
        /// </summary>
        public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, RoleUsersLink>
            where TWriteBuffer : struct, IWriteBuffer, allows ref struct
            where TReadBuffer : struct, IReadBuffer, allows ref struct
        {
        }

        /// <summary>
        /// Represents all fields defined on <see cref="RoleUsersLink"/> that can be queried.
        /// </summary>
        public static class Fields
        {
            /// <summary>
            /// The CreatedAt, UpdatedAt, DisplayName, UpdatedBy and CreatedBy keys use the same
            /// bytes in every Fields class in this file, so these properties address one shared
            /// field across all four structs.
            /// </summary>
            public static readonly Guid CreatedAt = new(new byte[]{242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240});
            public static readonly Guid UpdatedAt = new(new byte[]{22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11});
            public static readonly Guid DisplayName = new(new byte[]{30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52});
            public static readonly Guid ValidUntil = new(new byte[]{17, 112, 210, 112, 167, 126, 20, 72, 159, 173, 74, 251, 79, 231, 99, 235});
            public static readonly Guid UpdatedBy = new(new byte[]{134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70});
            public static readonly Guid CreatedBy = new(new byte[]{190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156});
        }
    }
}

namespace Torridor.BaseModel.Entities
{
    /// <summary>
    /// RootEntity is the type the other three structs convert to and from, and it has no conversion
    /// operators of its own.
    /// </summary>
    [MessagePackFormatter(typeof(RootEntity.EntityWireFormatter<,>))]
    public struct RootEntity : IWithObjId, ITransactionObject, IEquatable<RootEntity>
    {
        public RootEntity()
        {
            _objId = new Guid();
            _dbSession = null;
        }

        /// <summary>
        /// DbSession must be assigned before CreateObj is called through it, because the new ObjId
        /// comes from the session.
        /// </summary>
        public RootEntity(DbSession dbSession)
        {
            _dbSession = null;
            DbSession = dbSession;
            // Creates a new stored object of RootEntity's TypId in the session and makes this
            // handle point at it.
            ObjId = DbSession.CreateObj(TypId);
        }

        private DbSession? _dbSession;
        public DbSession? DbSession
        {
            readonly get => _dbSession;
            set => _dbSession = value;
        }

        private Guid _objId;
        public Guid ObjId
        {
            readonly get => _objId;
            set => _objId = value;
        }

        public DateTime CreatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
            set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
        }

        public DateTime UpdatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
            set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
        }

        public string DisplayName
        {
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
        }

        /// <summary>
        /// Returns a new AssocCollection on every read. No collection state is kept in the handle;
        /// the owner id, this field and the back field are handed to the collection.
        /// </summary>
        public AssocCollection<NavigationItem> NavigationItems
        {
            // NavigationItem.Fields.Object is the field on the item side that points back to this
            // object.
            get => new(DbSession, ObjId, Fields.NavigationItems, NavigationItem.Fields.Object);
        }

        public User UpdatedBy
        {
            get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
            set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
        }

        public User CreatedBy
        {
            get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
            set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
        }

        /// <summary>
        /// Validation.Fields.Obj is the back field on the Validation side; as with NavigationItems,
        /// a new collection is built on each read.
        /// </summary>
        public AssocCollection<Validation> Validations
        {
            get => new(DbSession, ObjId, Fields.Validations, Validation.Fields.Obj);
        }

        /// <summary>
        /// Uses the object's stored type, so a RootEntity handle to an object created as Rule
        /// yields the definition for that stored type.
        /// </summary>
        public EntityDefinition GetEntityDefinition()
        {
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        public Guid GetTypId()
        {
            return DbSession.GetTypId(ObjId);
        }

        /// <summary>
        /// As in the other structs, equality requires the same session instance and the same ObjId.
        /// </summary>
        public static bool operator ==(RootEntity a, RootEntity b)
        {
            return ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;
        }

        public static bool operator !=(RootEntity a, RootEntity b)
        {
            return !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;
        }

        public bool Equals(RootEntity other)
        {
            return this == other;
        }

        public override bool Equals([NotNullWhen(true)] object? obj)
        {
            return obj is RootEntity x && Equals(x);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(DbSession, ObjId);
        }

        public override string ToString()
        {
            return ObjId.ToString();
        }

        public static Guid TypId { get; } = new Guid(new byte[]{168, 35, 147, 142, 193, 11, 122, 72, 140, 49, 209, 157, 129, 245, 193, 31});

        /// <summary>
        /// An empty subclass that binds EntityFormatter to RootEntity for the MessagePackFormatter
        /// attribute.
        /// </summary>
        public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, RootEntity>
            where TWriteBuffer : struct, IWriteBuffer, allows ref struct
            where TReadBuffer : struct, IReadBuffer, allows ref struct
        {
        }

        /// <summary>
        /// Represents all fields defined on <see cref="RootEntity"/> that can be queried.
        /// </summary>
        public static class Fields
        {
            public static readonly Guid CreatedAt = new(new byte[]{242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240});
            public static readonly Guid UpdatedAt = new(new byte[]{22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11});
            public static readonly Guid DisplayName = new(new byte[]{30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52});
            /// <summary>
            /// NavigationItems and Validations appear only in this Fields class among the four
            /// structs in this file.
            /// </summary>
            public static readonly Guid NavigationItems = new(new byte[]{158, 126, 132, 12, 221, 152, 164, 66, 179, 176, 158, 140, 69, 75, 125, 89});
            public static readonly Guid UpdatedBy = new(new byte[]{134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70});
            public static readonly Guid CreatedBy = new(new byte[]{190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156});
            public static readonly Guid Validations = new(new byte[]{53, 238, 176, 174, 202, 189, 16, 64, 161, 162, 108, 194, 126, 21, 74, 211});
        }
    }
}

namespace Torridor.BaseModel.Entities
{
    /// <summary>
    /// Rule handles follow the same session-plus-id pattern and add a Name field.
    /// </summary>
    [MessagePackFormatter(typeof(Rule.EntityWireFormatter<,>))]
    public struct Rule : IWithObjId, ITransactionObject, IEquatable<Rule>
    {
        public Rule()
        {
            _objId = new Guid();
            _dbSession = null;
        }

        /// <summary>
        /// Creates a new stored object of Rule's own TypId, not RootEntity's, so GetTypId on the
        /// result returns Rule.TypId.
        /// </summary>
        public Rule(DbSession dbSession)
        {
            _dbSession = null;
            DbSession = dbSession;
            ObjId = DbSession.CreateObj(TypId);
        }

        private DbSession? _dbSession;
        public DbSession? DbSession
        {
            readonly get => _dbSession;
            set => _dbSession = value;
        }

        private Guid _objId;
        public Guid ObjId
        {
            readonly get => _objId;
            set => _objId = value;
        }

        public DateTime CreatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
            set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
        }

        public DateTime UpdatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
            set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
        }

        public string DisplayName
        {
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
        }

        /// <summary>
        /// The getter decodes through GetStringFldValue, while the setter encodes the string itself
        /// before handing the bytes to the session.
        /// </summary>
        public string Name
        {
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.Name);
            // Encoding.Unicode produces UTF-16 little-endian bytes, so "ab" is stored as the four
            // bytes 61 00 62 00. A null value makes GetBytes throw ArgumentNullException before
            // the session is called.
            set => DbSession.SetFldValue(ObjId, Fields.Name, Encoding.Unicode.GetBytes(value));
        }

        public User UpdatedBy
        {
            get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
            set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
        }

        public User CreatedBy
        {
            get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
            set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
        }

        public EntityDefinition GetEntityDefinition()
        {
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        public Guid GetTypId()
        {
            return DbSession.GetTypId(ObjId);
        }

        /// <summary>
        /// Copies the handle without any check, so the resulting RootEntity refers to the same
        /// stored object as the Rule.
        /// </summary>
        public static implicit operator RootEntity(Rule value)
        {
            return new RootEntity()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
        }

        /// <summary>
        /// Throws InvalidCastException when the stored type of value is not accepted by Rule.TypId,
        /// as decided by GeneratedCodeHelper.IsAssignableFrom.
        /// </summary>
        public static explicit operator Rule(RootEntity value)
        {
            var typId = value.DbSession.GetTypId(value.ObjId);
            if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            {
                throw new InvalidCastException($"Cannot cast '{nameof(RootEntity)}' to '{nameof(Rule)}'");
            }

            return new Rule()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
        }

        /// <summary>
        /// Returns false with a default result when the check fails; on success, result shares
        /// value's session and ObjId.
        /// </summary>
        public static bool TryCastFrom(RootEntity value, out Rule result)
        {
            var typId = value.DbSession.GetTypId(value.ObjId);
            if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            {
                result = default;
                return false;
            }

            result = new Rule()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
            return true;
        }

        /// <summary>
        /// Session identity is part of equality, so a Rule handle from one session never equals a
        /// handle from another session.
        /// </summary>
        public static bool operator ==(Rule a, Rule b)
        {
            return ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;
        }

        public static bool operator !=(Rule a, Rule b)
        {
            return !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;
        }

        public bool Equals(Rule other)
        {
            return this == other;
        }

        public override bool Equals([NotNullWhen(true)] object? obj)
        {
            return obj is Rule x && Equals(x);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(DbSession, ObjId);
        }

        public override string ToString()
        {
            return ObjId.ToString();
        }

        /// <summary>
        /// Rule's fixed type id, used both by the DbSession constructor and by the cast checks.
        /// </summary>
        public static Guid TypId { get; } = new Guid(new byte[]{43, 144, 176, 22, 55, 216, 49, 65, 189, 194, 65, 127, 224, 203, 149, 141});

        public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, Rule>
            where TWriteBuffer : struct, IWriteBuffer, allows ref struct
            where TReadBuffer : struct, IReadBuffer, allows ref struct
        {
        }

        /// <summary>
        /// Represents all fields defined on <see cref="Rule"/> that can be queried.
        /// </summary>
        public static class Fields
        {
            public static readonly Guid CreatedAt = new(new byte[]{242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240});
            public static readonly Guid UpdatedAt = new(new byte[]{22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11});
            public static readonly Guid DisplayName = new(new byte[]{30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52});
            /// <summary>
            /// Name here has different bytes from SaveAction's Name key, so the two Name properties
            /// address separate fields.
            /// </summary>
            public static readonly Guid Name = new(new byte[]{204, 193, 151, 71, 68, 205, 155, 69, 153, 176, 58, 250, 82, 10, 171, 226});
            public static readonly Guid UpdatedBy = new(new byte[]{134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70});
            public static readonly Guid CreatedBy = new(new byte[]{190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156});
        }
    }
}

namespace Torridor.BaseModel.Entities
{
    /// <summary>
    /// SaveAction handles follow the same pattern as Rule and add an association to a Plugin.
    /// </summary>
    [MessagePackFormatter(typeof(SaveAction.EntityWireFormatter<,>))]
    public struct SaveAction : IWithObjId, ITransactionObject, IEquatable<SaveAction>
    {
        public SaveAction()
        {
            _objId = new Guid();
            _dbSession = null;
        }

        /// <summary>
        /// Creates a stored object of SaveAction.TypId; DbSession is assigned first because
        /// CreateObj is called through it.
        /// </summary>
        public SaveAction(DbSession dbSession)
        {
            _dbSession = null;
            DbSession = dbSession;
            ObjId = DbSession.CreateObj(TypId);
        }

        private DbSession? _dbSession;
        public DbSession? DbSession
        {
            readonly get => _dbSession;
            set => _dbSession = value;
        }

        private Guid _objId;
        public Guid ObjId
        {
            readonly get => _objId;
            set => _objId = value;
        }

        public DateTime CreatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt);
            set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.CreatedAt, value);
        }

        public DateTime UpdatedAt
        {
            get => BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt);
            set => BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, Fields.UpdatedAt, value);
        }

        public string DisplayName
        {
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.DisplayName);
        }

        public string Name
        {
            get => BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, Fields.Name);
            set => DbSession.SetFldValue(ObjId, Fields.Name, Encoding.Unicode.GetBytes(value));
        }

        public User UpdatedBy
        {
            get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.UpdatedBy);
            set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
        }

        public User CreatedBy
        {
            get => GeneratedCodeHelper.GetAssoc<User>(DbSession, ObjId, Fields.CreatedBy);
            set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
        }

        /// <summary>
        /// The getter resolves the Plugin linked under this object's Plugin field and returns a
        /// handle to it.
        /// </summary>
        public Plugin Plugin
        {
            get => GeneratedCodeHelper.GetAssoc<Plugin>(DbSession, ObjId, Fields.Plugin);
            // Plugin.Fields.SaveActions is passed as the back field, the Plugin-side field that
            // lists this action. Only value.ObjId is used, and the link is written into this
            // handle's session.
            set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.Plugin, value.ObjId, Plugin.Fields.SaveActions);
        }

        public EntityDefinition GetEntityDefinition()
        {
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        public Guid GetTypId()
        {
            return DbSession.GetTypId(ObjId);
        }

        public static implicit operator RootEntity(SaveAction value)
        {
            return new RootEntity()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
        }

        /// <summary>
        /// Throws InvalidCastException unless SaveAction.TypId accepts the stored type of the
        /// RootEntity.
        /// </summary>
        public static explicit operator SaveAction(RootEntity value)
        {
            var typId = value.DbSession.GetTypId(value.ObjId);
            if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            {
                throw new InvalidCastException($"Cannot cast '{nameof(RootEntity)}' to '{nameof(SaveAction)}'");
            }

            return new SaveAction()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
        }

        /// <summary>
        /// The same assignability check as the explicit cast, returning false and a default handle
        /// instead of throwing.
        /// </summary>
        public static bool TryCastFrom(RootEntity value, out SaveAction result)
        {
            var typId = value.DbSession.GetTypId(value.ObjId);
            if(!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId))
            {
                result = default;
                return false;
            }

            result = new SaveAction()
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId,
            };
            return true;
        }

        /// <summary>
        /// True only when both handles share one DbSession instance and the same ObjId.
        /// </summary>
        public static bool operator ==(SaveAction a, SaveAction b)
        {
            return ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;
        }

        public static bool operator !=(SaveAction a, SaveAction b)
        {
            return !ReferenceEquals(a.DbSession, b.DbSession) || a.ObjId != b.ObjId;
        }

        public bool Equals(SaveAction other)
        {
            return this == other;
        }

        public override bool Equals([NotNullWhen(true)] object? obj)
        {
            return obj is SaveAction x && Equals(x);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(DbSession, ObjId);
        }

        public override string ToString()
        {
            return ObjId.ToString();
        }

        /// <summary>
        /// SaveAction's fixed type id, used by its constructor and its cast checks.
        /// </summary>
        public static Guid TypId { get; } = new Guid(new byte[]{242, 81, 224, 227, 7, 11, 1, 78, 153, 136, 133, 50, 88, 117, 133, 90});

        public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, SaveAction>
            where TWriteBuffer : struct, IWriteBuffer, allows ref struct
            where TReadBuffer : struct, IReadBuffer, allows ref struct
        {
        }

        /// <summary>
        /// Represents all fields defined on <see cref="SaveAction"/> that can be queried.
        /// </summary>
        public static class Fields
        {
            public static readonly Guid CreatedAt = new(new byte[]{242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240});
            public static readonly Guid UpdatedAt = new(new byte[]{22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11});
            public static readonly Guid DisplayName = new(new byte[]{30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52});
            /// <summary>
            /// This key is specific to SaveAction and differs from Rule's Name key.
            /// </summary>
            public static readonly Guid Name = new(new byte[]{33, 146, 133, 49, 120, 246, 241, 67, 177, 108, 206, 190, 5, 242, 214, 88});
            public static readonly Guid UpdatedBy = new(new byte[]{134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70});
            public static readonly Guid CreatedBy = new(new byte[]{190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156});
            /// <summary>
            /// Plugin is the only association key in this file that appears in just SaveAction's
            /// Fields class.
            /// </summary>
            public static readonly Guid Plugin = new(new byte[]{52, 81, 240, 192, 163, 54, 209, 70, 133, 111, 40, 140, 135, 78, 190, 17});
        }
    }
}
