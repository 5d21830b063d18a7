/*
 * Defines two entity handles, User and Validation, each a small struct that holds only a DbSession
 * reference and an object id. Every property reads or writes the stored value through the session
 * on each access, so nothing is cached in the struct and copies of a handle see the same data.
 * Field identities are fixed Guids in each nested Fields class. Association setters pass both the
 * forward field and the field on the other entity that points back. A handle must be bound before
 * any accessor runs, either by the session constructor, which also creates the object, or by
 * setting DbSession and ObjId by hand as the cast operators do. Handles widen freely to RootEntity
 * and narrow back only after the session confirms the stored type, and equality, hashing and text
 * form all come from the session reference and the id.
 */
namespace Torridor.BaseModel.Entities
{
    using Torridor.BaseModel.Values;
    using Torridor.Data;
    using Torridor.Data.DatabaseLayer;
    using Torridor.Data.Model;
    using Torridor.Data.Serialization;
    using System;
    using System.Text;

    /// <summary>Struct type for DbObject entities accessed through a specific DbSession.</summary>
    [MessagePack.MessagePackFormatter(typeof(User.EntityWireFormatter<,>))]
    public partial struct User : IWithObjId, ITransactionObject, IEquatable<User>
    {
        /// <summary>
        /// Fixed 16-byte type identifier for User. The session constructor passes it to CreateObj,
        /// and the downcast operators test it against an object's stored type id. The property has
        /// only a getter and an initializer, so the Guid is built once, when the type is
        /// initialised.
        /// </summary>
        public static System.Guid TypId { get; } = new System.Guid(new byte[16]
        {
            (byte)53,
            (byte)224,
            (byte)63,
            (byte)80,
            (byte)230,
            (byte)32,
            (byte)197,
            (byte)79,
            (byte)186,
            (byte)135,
            (byte)246,
            (byte)92,
            (byte)122,
            (byte)9,
            (byte)143,
            (byte)125});

        /// <summary>Wire-format formatter for this entity type.</summary>
        public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>
            : EntityFormatter<TWriteBuffer, TReadBuffer, User>
            where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
            where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
        {
        }

        /// <summary>
        /// Field keys used on every session call in this struct. The CreatedAt, UpdatedAt,
        /// DisplayName, UpdatedBy and CreatedBy entries hold the same bytes as the like-named
        /// entries in Validation.Fields, so those ids address a field both types share. The
        /// remaining entries appear only here.
        /// </summary>
        public static class Fields
        {
            public static readonly System.Guid CreatedAt = new System.Guid(new byte[16]
            {
                 (byte)242,
                 (byte)154,
                 (byte)233,
                 (byte)113,
                 (byte)202,
                 (byte)28,
                 (byte)248,
                 (byte)76,
                 (byte)131,
                 (byte)139,
                 (byte)224,
                 (byte)18,
                 (byte)132,
                 (byte)242,
                 (byte)67,
                 (byte)240 });
            public static readonly System.Guid UpdatedAt = new System.Guid(new byte[16]
            {
                 (byte)22,
                 (byte)235,
                 (byte)73,
                 (byte)54,
                 (byte)108,
                 (byte)211,
                 (byte)148,
                 (byte)73,
                 (byte)176,
                 (byte)17,
                 (byte)202,
                 (byte)51,
                 (byte)70,
                 (byte)37,
                 (byte)164,
                 (byte)11 });
            public static readonly System.Guid DisplayName = new System.Guid(new byte[16]
            {
                 (byte)30,
                 (byte)122,
                 (byte)12,
                 (byte)93,
                 (byte)159,
                 (byte)59,
                 (byte)98,
                 (byte)78,
                 (byte)168,
                 (byte)212,
                 (byte)145,
                 (byte)242,
                 (byte)198,
                 (byte)183,
                 (byte)224,
                 (byte)52 });
            public static readonly System.Guid Name = new System.Guid(new byte[16]
            {
                 (byte)109,
                 (byte)186,
                 (byte)99,
                 (byte)251,
                 (byte)121,
                 (byte)215,
                 (byte)34,
                 (byte)69,
                 (byte)169,
                 (byte)30,
                 (byte)251,
                 (byte)215,
                 (byte)200,
                 (byte)48,
                 (byte)137,
                 (byte)23 });
            public static readonly System.Guid Email = new System.Guid(new byte[16]
            {
                 (byte)119,
                 (byte)103,
                 (byte)99,
                 (byte)72,
                 (byte)46,
                 (byte)135,
                 (byte)160,
                 (byte)65,
                 (byte)143,
                 (byte)178,
                 (byte)141,
                 (byte)136,
                 (byte)25,
                 (byte)200,
                 (byte)181,
                 (byte)209 });
            public static readonly System.Guid RemovedAt = new System.Guid(new byte[16]
            {
                 (byte)65,
                 (byte)163,
                 (byte)48,
                 (byte)210,
                 (byte)131,
                 (byte)161,
                 (byte)134,
                 (byte)70,
                 (byte)168,
                 (byte)59,
                 (byte)204,
                 (byte)99,
                 (byte)247,
                 (byte)88,
                 (byte)140,
                 (byte)96 });
            public static readonly System.Guid UpdatedBy = new System.Guid(new byte[16]
            {
                 (byte)134,
                 (byte)115,
                 (byte)4,
                 (byte)63,
                 (byte)180,
                 (byte)11,
                 (byte)65,
                 (byte)74,
                 (byte)158,
                 (byte)67,
                 (byte)162,
                 (byte)211,
                 (byte)201,
                 (byte)47,
                 (byte)158,
                 (byte)70 });
            public static readonly System.Guid CreatedBy = new System.Guid(new byte[16]
            {
                 (byte)190,
                 (byte)179,
                 (byte)213,
                 (byte)217,
                 (byte)4,
                 (byte)33,
                 (byte)60,
                 (byte)75,
                 (byte)184,
                 (byte)49,
                 (byte)180,
                 (byte)137,
                 (byte)190,
                 (byte)187,
                 (byte)172,
                 (byte)156 });
            public static readonly System.Guid Favorites = new System.Guid(new byte[16]
            {
                 (byte)200,
                 (byte)117,
                 (byte)150,
                 (byte)46,
                 (byte)99,
                 (byte)14,
                 (byte)218,
                 (byte)77,
                 (byte)168,
                 (byte)22,
                 (byte)43,
                 (byte)44,
                 (byte)232,
                 (byte)1,
                 (byte)224,
                 (byte)158 });
            /// <summary>
            /// Counterpart key for UpdatedBy. The UpdatedBy setters in both User and Validation
            /// pass this id as the back-pointing field, and the UpdatedObjs collection reads it
            /// with RootEntity.Fields.UpdatedBy as its other side.
            /// </summary>
            public static readonly System.Guid UpdatedObjs = new System.Guid(new byte[16]
            {
                 (byte)226,
                 (byte)78,
                 (byte)31,
                 (byte)107,
                 (byte)69,
                 (byte)203,
                 (byte)155,
                 (byte)72,
                 (byte)190,
                 (byte)16,
                 (byte)16,
                 (byte)119,
                 (byte)114,
                 (byte)196,
                 (byte)119,
                 (byte)165 });
            /// <summary>
            /// Counterpart key for CreatedBy, used the same way UpdatedObjs is used for UpdatedBy.
            /// </summary>
            public static readonly System.Guid CreatedObjs = new System.Guid(new byte[16]
            {
                 (byte)96,
                 (byte)9,
                 (byte)12,
                 (byte)101,
                 (byte)114,
                 (byte)45,
                 (byte)228,
                 (byte)76,
                 (byte)164,
                 (byte)16,
                 (byte)238,
                 (byte)226,
                 (byte)193,
                 (byte)181,
                 (byte)232,
                 (byte)204 });
            public static readonly System.Guid ObjectLayouts = new System.Guid(new byte[16]
            {
                 (byte)54,
                 (byte)205,
                 (byte)178,
                 (byte)230,
                 (byte)2,
                 (byte)128,
                 (byte)81,
                 (byte)66,
                 (byte)157,
                 (byte)26,
                 (byte)170,
                 (byte)38,
                 (byte)184,
                 (byte)176,
                 (byte)243,
                 (byte)131 });
            public static readonly System.Guid Settings = new System.Guid(new byte[16]
            {
                 (byte)19,
                 (byte)163,
                 (byte)230,
                 (byte)184,
                 (byte)163,
                 (byte)227,
                 (byte)84,
                 (byte)74,
                 (byte)191,
                 (byte)75,
                 (byte)84,
                 (byte)1,
                 (byte)205,
                 (byte)198,
                 (byte)111,
                 (byte)39 });
            public static readonly System.Guid Roles = new System.Guid(new byte[16]
            {
                 (byte)88,
                 (byte)91,
                 (byte)248,
                 (byte)214,
                 (byte)26,
                 (byte)221,
                 (byte)250,
                 (byte)78,
                 (byte)135,
                 (byte)122,
                 (byte)15,
                 (byte)169,
                 (byte)247,
                 (byte)144,
                 (byte)108,
                 (byte)108 });
        }

        /// <summary>Creates a struct instance without initializing the backing entity.</summary>
        public User()
        {
            // Leaves an unbound handle with a null session and an empty id, the same state as
            // default(User) and as the failure result of TryCastFrom.
            this.onm_ObjId = default;
            this.onm_DbSession = null;
        }

        /// <summary>Creates a struct instance for the specified database session and new entity.</summary>
        public User(DbSession dbSession)
        {
            this.onm_DbSession = null;
            // The session is stored before CreateObj is called, because that call goes through the
            // DbSession property. With the two lines swapped, the call would run on a null
            // reference.
            this.DbSession = dbSession;
            // CreateObj receives this type's TypId and default(Guid) as its second argument. The
            // id it returns becomes ObjId, so each use of this constructor asks the session for a
            // new object.
            this.ObjId = DbSession.CreateObj(User.TypId, default(System.Guid));
        }

        /// <summary>
        /// Besides the id, this is the only state. Copying the struct copies this reference, so
        /// both copies address the same session.
        /// </summary>
        DbSession onm_DbSession;

        /// <summary>The session to which this struct is bound.</summary>
        public DbSession DbSession
        {
            readonly get
            {
                return onm_DbSession;
            }
            set
            {
                onm_DbSession = value;
            }
        }
        /// <summary>
        /// Identity of the entity within the session. Setting it rebinds the handle with no check
        /// that the object exists or has this type. The explicit cast and TryCastFrom are the paths
        /// that check the type first.
        /// </summary>
        System.Guid onm_ObjId;

        /// <summary>The underlying object identifier.</summary>
        public System.Guid ObjId
        {
            readonly get
            {
                return onm_ObjId;
            }
            set
            {
                onm_ObjId = value;
            }
        }

        /// <summary>
        /// Timestamps go through BuiltInValueAccessors with the session, id and field key. Each get
        /// is a fresh session lookup, and each set is passed straight to the session.
        /// </summary>
        public System.DateTime CreatedAt
        {
            get
            {
                return BuiltInValueAccessors.GetDateTimeFldValue(DbSession, this.ObjId, User.Fields.CreatedAt);
            }
            set
            {
                BuiltInValueAccessors.SetDateTimeFldValue(DbSession, this.ObjId, User.Fields.CreatedAt, value);
            }
        }

        public System.DateTime UpdatedAt
        {
            get
            {
                return BuiltInValueAccessors.GetDateTimeFldValue(DbSession, this.ObjId, User.Fields.UpdatedAt);
            }
            set
            {
                BuiltInValueAccessors.SetDateTimeFldValue(DbSession, this.ObjId, User.Fields.UpdatedAt, value);
            }
        }

        /// <summary>
        /// This property has a getter only, so this struct offers no way to write DisplayName,
        /// unlike Name and Email.
        /// </summary>
        public System.String DisplayName
        {
            get
            {
                return BuiltInValueAccessors.GetStringFldValue(DbSession, this.ObjId, User.Fields.DisplayName);
            }
        }

        public System.String Name
        {
            get
            {
                return BuiltInValueAccessors.GetStringFldValue(DbSession, this.ObjId, User.Fields.Name);
            }
            set
            {
                // Text is stored as Encoding.Unicode (UTF-16 little-endian) bytes, two per
                // character in the basic range, so "Ann" becomes six bytes. An empty string stores
                // an empty array. A null value makes GetBytes throw ArgumentNullException before
                // the session is reached. Reads decode through GetStringFldValue.
                DbSession.SetFldValue(this.ObjId, User.Fields.Name, Encoding.Unicode.GetBytes(value));
            }
        }

        public System.String Email
        {
            get
            {
                return BuiltInValueAccessors.GetStringFldValue(DbSession, this.ObjId, User.Fields.Email);
            }
            set
            {
                DbSession.SetFldValue(this.ObjId, User.Fields.Email, Encoding.Unicode.GetBytes(value));
            }
        }

        /// <summary>
        /// Uses the same timestamp path as CreatedAt, under its own field key.
        /// </summary>
        public System.DateTime RemovedAt
        {
            get
            {
                return BuiltInValueAccessors.GetDateTimeFldValue(DbSession, this.ObjId, User.Fields.RemovedAt);
            }
            set
            {
                BuiltInValueAccessors.SetDateTimeFldValue(DbSession, this.ObjId, User.Fields.RemovedAt, value);
            }
        }
        /// <summary>
        /// Single-valued reference to another User. The getter wraps the id stored under UpdatedBy
        /// into a User handle. The setter passes the target's ObjId together with
        /// User.Fields.UpdatedObjs, the target's field that points back.
        /// </summary>
        public User UpdatedBy
        {
            get
            {
                return GeneratedCodeHelper.GetAssoc<User>(DbSession, this.ObjId, User.Fields.UpdatedBy);
            }
            set
            {
                // Only value.ObjId is passed, not value.DbSession, so the target id is used
                // against this handle's session even if the value was bound to another one.
                GeneratedCodeHelper.SetAssoc(DbSession, this.ObjId, User.Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
            }
        }

        public User CreatedBy
        {
            get
            {
                return GeneratedCodeHelper.GetAssoc<User>(DbSession, this.ObjId, User.Fields.CreatedBy);
            }
            set
            {
                GeneratedCodeHelper.SetAssoc(DbSession, this.ObjId, User.Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
            }
        }

        /// <summary>
        /// Each read builds a new AssocCollection over the session rather than caching one. It
        /// pairs this side's field with Favorite.Fields.FavoriteOf as the other side. The
        /// collections below follow the same pattern with their own field pairs.
        /// </summary>
        public AssocCollection<Favorite> Favorites
        {
            get
            {
                return new AssocCollection<Favorite>(DbSession, this.ObjId, User.Fields.Favorites, Favorite.Fields.FavoriteOf);
            }
        }

        public AssocCollection<RootEntity> UpdatedObjs
        {
            get
            {
                // UpdatedObjs and CreatedObjs are typed as RootEntity, so items come back as base
                // handles. To reach type-specific fields, narrow each one with the explicit
                // operator or TryCastFrom of the concrete type.
                return new AssocCollection<RootEntity>(DbSession, this.ObjId, User.Fields.UpdatedObjs, RootEntity.Fields.UpdatedBy);
            }
        }

        public AssocCollection<RootEntity> CreatedObjs
        {
            get
            {
                return new AssocCollection<RootEntity>(DbSession, this.ObjId, User.Fields.CreatedObjs, RootEntity.Fields.CreatedBy);
            }
        }

        public AssocCollection<ObjectLayout> ObjectLayouts
        {
            get
            {
                return new AssocCollection<ObjectLayout>(DbSession, this.ObjId, User.Fields.ObjectLayouts, ObjectLayout.Fields.User);
            }
        }

        public AssocCollection<Setting> Settings
        {
            get
            {
                return new AssocCollection<Setting>(DbSession, this.ObjId, User.Fields.Settings, Setting.Fields.User);
            }
        }

        public AssocCollection<Role> Roles
        {
            get
            {
                // Roles pairs with Role.Fields.Users, the same pair that RolesLink registers
                // below.
                return new AssocCollection<Role>(DbSession, this.ObjId, User.Fields.Roles, Role.Fields.Users);
            }
        }

        /// <summary>
        /// Builds a link handle for one user-role pair. RegisterLink receives both ends and both
        /// field keys, and the Guid it returns becomes the link's ObjId. The link shares this
        /// handle's session, and only other.ObjId is taken from the role.
        /// </summary>
        public RoleUsersLink RolesLink(Role other)
        {
            var result = new RoleUsersLink();
            result.DbSession = DbSession;
            result.ObjId = this.DbSession.RegisterLink(this.ObjId, User.Fields.Roles, other.ObjId, Role.Fields.Users);
            return result;
        }
        /// <summary>
        /// Looks up the definition for the object's stored type by asking the session, not by using
        /// the static TypId. An object whose stored type is a type assignable to User therefore
        /// gets its own definition.
        /// </summary>
        public EntityDefinition GetEntityDefinition()
        {
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        /// <summary>
        /// Returns what the session records for ObjId. This can differ from TypId, which is why the
        /// downcasts compare the two through IsAssignableFrom rather than by equality.
        /// </summary>
        public System.Guid GetTypId()
        {
            return DbSession.GetTypId(ObjId);
        }

        /// <summary>Creates a base-type struct for the same session and object id.</summary>
        public static implicit operator RootEntity(User value)
        {
            // Widening never consults the session. It only copies the pair, so it also works for
            // an unbound handle.
            var result = new RootEntity();
            result.DbSession = value.DbSession;
            result.ObjId = value.ObjId;
            return result;
        }

        /// <summary>Converts a base-type struct to this type when the runtime type is assignable.</summary>
        public static explicit operator User(RootEntity value)
        {
            // The stored type is read first and must be assignable to User. IsAssignableFrom also
            // takes the session, so the type hierarchy is resolved there. On failure the cast
            // throws InvalidCastException and builds no handle.
            var objTypId = value.DbSession.GetTypId(value.ObjId);
            if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, objTypId))
            {
                throw new InvalidCastException($"Cannot cast 'RootEntity' to 'User'");
            }
            var result = new User();
            result.DbSession = value.DbSession;
            result.ObjId = value.ObjId;
            return result;
        }

        public static bool TryCastFrom(RootEntity value, out User result)
        {
            // Runs the same test as the explicit operator but reports the outcome through the
            // return value. The RootEntity must be bound, since GetTypId is called on
            // value.DbSession before the check.
            var objTypId = value.DbSession.GetTypId(value.ObjId);
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, objTypId))
            {
                result = new User();
                result.DbSession = value.DbSession;
                result.ObjId = value.ObjId;
                return true;
            }
            else
            {
                // On failure the out value is default(User), which compares equal to any other
                // unbound handle.
                result = default;
                return false;
            }
        }

        /// <summary>Checks whether both structs point to the same session and object.</summary>
        public static bool operator ==(User a, User b)
        {
            // Sessions are compared by reference, not with Equals. The same ObjId opened in two
            // session instances therefore gives two unequal handles. Two unbound handles compare
            // equal because both sessions are null and both ids are empty.
            return object.ReferenceEquals(a.DbSession, b.DbSession)
                && a.ObjId == b.ObjId;
        }

        /// <summary>Checks whether the structs differ by session or object id.</summary>
        public static bool operator !=(User a, User b)
        {
            // This is the De Morgan negation of ==, so for any pair exactly one of the two
            // operators returns true.
            return !object.ReferenceEquals(a.DbSession, b.DbSession)
                || a.ObjId != b.ObjId;
        }

        /// <summary>Determines whether another <see cref="User"/> refers to the same entity.</summary>
        public readonly bool Equals(User other)
        {
            return this == other;
        }

        /// <summary>Determines whether another object refers to the same entity.</summary>
        public readonly override bool Equals(object? obj)
        {
            return obj is User other && Equals(other);
        }

        /// <summary>Gets a hash code for session-aware entity identity.</summary>
        public readonly override int GetHashCode()
        {
            // Combines the session's own hash with the id. Equal handles hold the same session
            // reference and the same id, so they always hash alike, as dictionary and set keys
            // require.
            return HashCode.Combine(DbSession, ObjId);
        }

        /// <summary>Returns the object identifier as text.</summary>
        public readonly override string ToString()
        {
            // Only the id is printed. Handles from different sessions for the same object produce
            // the same text even though == treats them as different.
            return ObjId.ToString();
        }
    }
    /// <summary>Struct type for DbObject entities accessed through a specific DbSession.</summary>
    [MessagePack.MessagePackFormatter(typeof(Validation.EntityWireFormatter<,>))]
    public partial struct Validation : IWithObjId, ITransactionObject, IEquatable<Validation>
    {
        /// <summary>
        /// Fixed type identifier for Validation. It serves the same roles as User.TypId: the
        /// argument to CreateObj and the target of the downcast checks.
        /// </summary>
        public static System.Guid TypId { get; } = new System.Guid(new byte[16]
        {
            (byte)62,
            (byte)29,
            (byte)26,
            (byte)144,
            (byte)149,
            (byte)87,
            (byte)55,
            (byte)73,
            (byte)160,
            (byte)133,
            (byte)120,
            (byte)93,
            (byte)27,
            (byte)24,
            (byte)245,
            (byte)104});

        /// <summary>Wire-format formatter for this entity type.</summary>
        public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>
            : EntityFormatter<TWriteBuffer, TReadBuffer, Validation>
            where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
            where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
        {
        }

        /// <summary>
        /// Field keys for Validation. CreatedAt, UpdatedAt, DisplayName, UpdatedBy and CreatedBy
        /// hold the same bytes as in User.Fields. Severity through Validator belong to this type
        /// only.
        /// </summary>
        public static class Fields
        {
            public static readonly System.Guid CreatedAt = new System.Guid(new byte[16]
            {
                 (byte)242,
                 (byte)154,
                 (byte)233,
                 (byte)113,
                 (byte)202,
                 (byte)28,
                 (byte)248,
                 (byte)76,
                 (byte)131,
                 (byte)139,
                 (byte)224,
                 (byte)18,
                 (byte)132,
                 (byte)242,
                 (byte)67,
                 (byte)240 });
            public static readonly System.Guid UpdatedAt = new System.Guid(new byte[16]
            {
                 (byte)22,
                 (byte)235,
                 (byte)73,
                 (byte)54,
                 (byte)108,
                 (byte)211,
                 (byte)148,
                 (byte)73,
                 (byte)176,
                 (byte)17,
                 (byte)202,
                 (byte)51,
                 (byte)70,
                 (byte)37,
                 (byte)164,
                 (byte)11 });
            public static readonly System.Guid DisplayName = new System.Guid(new byte[16]
            {
                 (byte)30,
                 (byte)122,
                 (byte)12,
                 (byte)93,
                 (byte)159,
                 (byte)59,
                 (byte)98,
                 (byte)78,
                 (byte)168,
                 (byte)212,
                 (byte)145,
                 (byte)242,
                 (byte)198,
                 (byte)183,
                 (byte)224,
                 (byte)52 });
            /// <summary>
            /// Key under which the severity Guid is stored through the enum accessors.
            /// </summary>
            public static readonly System.Guid Severity = new System.Guid(new byte[16]
            {
                 (byte)117,
                 (byte)205,
                 (byte)208,
                 (byte)164,
                 (byte)53,
                 (byte)8,
                 (byte)91,
                 (byte)68,
                 (byte)164,
                 (byte)29,
                 (byte)83,
                 (byte)82,
                 (byte)231,
                 (byte)173,
                 (byte)170,
                 (byte)225 });
            public static readonly System.Guid Message = new System.Guid(new byte[16]
            {
                 (byte)24,
                 (byte)139,
                 (byte)42,
                 (byte)195,
                 (byte)185,
                 (byte)237,
                 (byte)67,
                 (byte)71,
                 (byte)132,
                 (byte)29,
                 (byte)161,
                 (byte)138,
                 (byte)40,
                 (byte)43,
                 (byte)80,
                 (byte)149 });
            public static readonly System.Guid Arguments = new System.Guid(new byte[16]
            {
                 (byte)124,
                 (byte)58,
                 (byte)14,
                 (byte)93,
                 (byte)47,
                 (byte)139,
                 (byte)97,
                 (byte)79,
                 (byte)156,
                 (byte)78,
                 (byte)42,
                 (byte)123,
                 (byte)29,
                 (byte)110,
                 (byte)159,
                 (byte)48 });
            public static readonly System.Guid RuleCode = new System.Guid(new byte[16]
            {
                 (byte)21,
                 (byte)191,
                 (byte)134,
                 (byte)71,
                 (byte)109,
                 (byte)76,
                 (byte)196,
                 (byte)74,
                 (byte)191,
                 (byte)34,
                 (byte)22,
                 (byte)47,
                 (byte)231,
                 (byte)22,
                 (byte)60,
                 (byte)187 });
            /// <summary>
            /// Key for FieldGuid, which the property below reads and writes as text through the
            /// string accessors.
            /// </summary>
            public static readonly System.Guid FieldGuid = new System.Guid(new byte[16]
            {
                 (byte)207,
                 (byte)44,
                 (byte)72,
                 (byte)147,
                 (byte)118,
                 (byte)34,
                 (byte)105,
                 (byte)76,
                 (byte)157,
                 (byte)150,
                 (byte)43,
                 (byte)153,
                 (byte)181,
                 (byte)15,
                 (byte)237,
                 (byte)5 });
            public static readonly System.Guid UpdatedBy = new System.Guid(new byte[16]
            {
                 (byte)134,
                 (byte)115,
                 (byte)4,
                 (byte)63,
                 (byte)180,
                 (byte)11,
                 (byte)65,
                 (byte)74,
                 (byte)158,
                 (byte)67,
                 (byte)162,
                 (byte)211,
                 (byte)201,
                 (byte)47,
                 (byte)158,
                 (byte)70 });
            public static readonly System.Guid CreatedBy = new System.Guid(new byte[16]
            {
                 (byte)190,
                 (byte)179,
                 (byte)213,
                 (byte)217,
                 (byte)4,
                 (byte)33,
                 (byte)60,
                 (byte)75,
                 (byte)184,
                 (byte)49,
                 (byte)180,
                 (byte)137,
                 (byte)190,
                 (byte)187,
                 (byte)172,
                 (byte)156 });
            /// <summary>
            /// Key for the Obj reference. Its counterpart on the other side is
            /// RootEntity.Fields.Validations.
            /// </summary>
            public static readonly System.Guid Obj = new System.Guid(new byte[16]
            {
                 (byte)131,
                 (byte)168,
                 (byte)78,
                 (byte)14,
                 (byte)235,
                 (byte)68,
                 (byte)48,
                 (byte)66,
                 (byte)160,
                 (byte)148,
                 (byte)43,
                 (byte)4,
                 (byte)234,
                 (byte)211,
                 (byte)190,
                 (byte)104 });
            /// <summary>
            /// Key for the Validator reference, which the property of the same name allows to be
            /// empty.
            /// </summary>
            public static readonly System.Guid Validator = new System.Guid(new byte[16]
            {
                 (byte)255,
                 (byte)35,
                 (byte)166,
                 (byte)179,
                 (byte)36,
                 (byte)59,
                 (byte)50,
                 (byte)76,
                 (byte)179,
                 (byte)27,
                 (byte)212,
                 (byte)69,
                 (byte)45,
                 (byte)211,
                 (byte)169,
                 (byte)3 });
        }

        /// <summary>
        /// Value type wrapping a Guid for the Severity field, with three predefined values. Storage
        /// holds the Guid itself, and equality uses only Id. A value read back from the session
        /// therefore compares equal to Error, Warning or Info whenever the Guids match.
        /// </summary>
        public struct SeverityEnum : IEquatable<SeverityEnum>
        {
            public static readonly SeverityEnum Error = new SeverityEnum(new System.Guid(new byte[16]
            {
            (byte)137,
            (byte)194,
            (byte)76,
            (byte)246,
            (byte)14,
            (byte)20,
            (byte)161,
            (byte)69,
            (byte)130,
            (byte)30,
            (byte)9,
            (byte)214,
            (byte)164,
            (byte)165,
            (byte)61,
            (byte)39}));
            public static readonly SeverityEnum Warning = new SeverityEnum(new System.Guid(new byte[16]
            {
            (byte)154,
            (byte)240,
            (byte)20,
            (byte)2,
            (byte)148,
            (byte)137,
            (byte)223,
            (byte)75,
            (byte)139,
            (byte)174,
            (byte)100,
            (byte)209,
            (byte)61,
            (byte)254,
            (byte)73,
            (byte)94}));
            public static readonly SeverityEnum Info = new SeverityEnum(new System.Guid(new byte[16]
            {
            (byte)59,
            (byte)61,
            (byte)15,
            (byte)19,
            (byte)106,
            (byte)251,
            (byte)190,
            (byte)67,
            (byte)133,
            (byte)189,
            (byte)4,
            (byte)79,
            (byte)174,
            (byte)102,
            (byte)89,
            (byte)200}));

            /// <summary>
            /// Public and mutable. Nothing limits it to the three predefined Guids, so any Guid
            /// read from storage still produces a SeverityEnum.
            /// </summary>
            public System.Guid Id;

            public SeverityEnum(System.Guid id)
            {
                Id = id;
            }

            /// <summary>
            /// Compares only Id, so two instances built separately from the same Guid are equal.
            /// </summary>
            public static bool operator ==(SeverityEnum a, SeverityEnum b)
            {
                return a.Id == b.Id;
            }

            public static bool operator !=(SeverityEnum a, SeverityEnum b)
            {
                return a.Id != b.Id;
            }

            public bool Equals(SeverityEnum other)
            {
                return this == other;
            }

            public override bool Equals(object? obj)
            {
                return obj is SeverityEnum other && Equals(other);
            }

            /// <summary>
            /// Hashing Id alone keeps the hash consistent with ==.
            /// </summary>
            public override int GetHashCode()
            {
                return Id.GetHashCode();
            }
        }


        /// <summary>Creates a struct instance without initializing the backing entity.</summary>
        public Validation()
        {
            // Unbound like default(Validation). DbSession and ObjId must be set before any
            // property is read.
            this.onm_ObjId = default;
            this.onm_DbSession = null;
        }

        /// <summary>Creates a struct instance for the specified database session and new entity.</summary>
        public Validation(DbSession dbSession)
        {
            this.onm_DbSession = null;
            // The session must be stored before CreateObj, because that call goes through the
            // DbSession property. In the reverse order it would run on a null reference.
            this.DbSession = dbSession;
            this.ObjId = DbSession.CreateObj(Validation.TypId, default(System.Guid));
        }

        DbSession onm_DbSession;

        /// <summary>The session to which this struct is bound.</summary>
        public DbSession DbSession
        {
            readonly get
            {
                return onm_DbSession;
            }
            set
            {
                onm_DbSession = value;
            }
        }
        System.Guid onm_ObjId;

        /// <summary>The underlying object identifier.</summary>
        public System.Guid ObjId
        {
            readonly get
            {
                return onm_ObjId;
            }
            set
            {
                onm_ObjId = value;
            }
        }

        public System.DateTime CreatedAt
        {
            get
            {
                return BuiltInValueAccessors.GetDateTimeFldValue(DbSession, this.ObjId, Validation.Fields.CreatedAt);
            }
            set
            {
                BuiltInValueAccessors.SetDateTimeFldValue(DbSession, this.ObjId, Validation.Fields.CreatedAt, value);
            }
        }

        public System.DateTime UpdatedAt
        {
            get
            {
                return BuiltInValueAccessors.GetDateTimeFldValue(DbSession, this.ObjId, Validation.Fields.UpdatedAt);
            }
            set
            {
                BuiltInValueAccessors.SetDateTimeFldValue(DbSession, this.ObjId, Validation.Fields.UpdatedAt, value);
            }
        }

        public System.String DisplayName
        {
            get
            {
                return BuiltInValueAccessors.GetStringFldValue(DbSession, this.ObjId, Validation.Fields.DisplayName);
            }
        }

        /// <summary>
        /// Severity is stored as its Guid. The getter wraps whatever Guid GetEnumFldValue returns,
        /// and the setter writes value.Id. For example, assigning SeverityEnum.Warning stores
        /// Warning.Id, and reading it back yields a struct equal to SeverityEnum.Warning.
        /// </summary>
        public Validation.SeverityEnum Severity
        {
            get
            {
                var raw = BuiltInValueAccessors.GetEnumFldValue(DbSession, this.ObjId, Validation.Fields.Severity);
                return new Validation.SeverityEnum(raw);
            }
            set
            {
                BuiltInValueAccessors.SetEnumFldValue(DbSession, this.ObjId, Validation.Fields.Severity, value.Id);
            }
        }

        public System.String Message
        {
            get
            {
                return BuiltInValueAccessors.GetStringFldValue(DbSession, this.ObjId, Validation.Fields.Message);
            }
            set
            {
                // Message, RuleCode and FieldGuid use the same text path as User.Name. Each write
                // encodes with Encoding.Unicode, so a null value throws ArgumentNullException
                // before the session call.
                DbSession.SetFldValue(this.ObjId, Validation.Fields.Message, Encoding.Unicode.GetBytes(value));
            }
        }

        /// <summary>
        /// The string array goes through the list accessors in both directions rather than the
        /// single-string path.
        /// </summary>
        public System.String[] Arguments
        {
            get
            {
                return BuiltInValueAccessors.GetStringListFldValue(DbSession, this.ObjId, Validation.Fields.Arguments);
            }
            set
            {
                BuiltInValueAccessors.SetStringListFldValue(DbSession, this.ObjId, Validation.Fields.Arguments, value);
            }
        }

        public System.String RuleCode
        {
            get
            {
                return BuiltInValueAccessors.GetStringFldValue(DbSession, this.ObjId, Validation.Fields.RuleCode);
            }
            set
            {
                DbSession.SetFldValue(this.ObjId, Validation.Fields.RuleCode, Encoding.Unicode.GetBytes(value));
            }
        }

        public System.String FieldGuid
        {
            get
            {
                return BuiltInValueAccessors.GetStringFldValue(DbSession, this.ObjId, Validation.Fields.FieldGuid);
            }
            set
            {
                DbSession.SetFldValue(this.ObjId, Validation.Fields.FieldGuid, Encoding.Unicode.GetBytes(value));
            }
        }
        public User UpdatedBy
        {
            get
            {
                return GeneratedCodeHelper.GetAssoc<User>(DbSession, this.ObjId, Validation.Fields.UpdatedBy);
            }
            set
            {
                // The counterpart key is User.Fields.UpdatedObjs, the same one User's own
                // UpdatedBy setter passes and the field that User.UpdatedObjs reads as a
                // RootEntity collection.
                GeneratedCodeHelper.SetAssoc(DbSession, this.ObjId, Validation.Fields.UpdatedBy, value.ObjId, User.Fields.UpdatedObjs);
            }
        }

        public User CreatedBy
        {
            get
            {
                return GeneratedCodeHelper.GetAssoc<User>(DbSession, this.ObjId, Validation.Fields.CreatedBy);
            }
            set
            {
                GeneratedCodeHelper.SetAssoc(DbSession, this.ObjId, Validation.Fields.CreatedBy, value.ObjId, User.Fields.CreatedObjs);
            }
        }
        /// <summary>
        /// Reference to another entity, typed as the base RootEntity. A User or another Validation
        /// can be assigned through its implicit conversion. The setter's counterpart key is
        /// RootEntity.Fields.Validations.
        /// </summary>
        public RootEntity Obj
        {
            get
            {
                return GeneratedCodeHelper.GetAssoc<RootEntity>(DbSession, this.ObjId, Validation.Fields.Obj);
            }
            set
            {
                GeneratedCodeHelper.SetAssoc(DbSession, this.ObjId, Validation.Fields.Obj, value.ObjId, RootEntity.Fields.Validations);
            }
        }

        /// <summary>
        /// Optional reference. The getter uses GetNullableAssoc, so an unset link can come back as
        /// null. The setter maps null to Guid.Empty before calling the same SetAssoc used by
        /// required links.
        /// </summary>
        public Validator? Validator
        {
            get
            {
                return GeneratedCodeHelper.GetNullableAssoc<Validator>(DbSession, this.ObjId, Validation.Fields.Validator);
            }
            set
            {
                // The counterpart key is written with global:: because inside Validation the
                // simple name Validator binds to this property, whose type is Validator?. Written
                // without it, Validator.Fields would not reach the nested Fields class of the
                // Validator type.
                GeneratedCodeHelper.SetAssoc(DbSession, this.ObjId, Validation.Fields.Validator, value.HasValue ? value.GetValueOrDefault().ObjId : Guid.Empty, global::Torridor.BaseModel.Entities.Validator.Fields.Findings);
            }
        }
        /// <summary>
        /// Same lookup as in User: the definition comes from the stored type id, not from TypId.
        /// </summary>
        public EntityDefinition GetEntityDefinition()
        {
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        public System.Guid GetTypId()
        {
            return DbSession.GetTypId(ObjId);
        }

        /// <summary>Creates a base-type struct for the same session and object id.</summary>
        public static implicit operator RootEntity(Validation value)
        {
            var result = new RootEntity();
            result.DbSession = value.DbSession;
            result.ObjId = value.ObjId;
            return result;
        }

        /// <summary>Converts a base-type struct to this type when the runtime type is assignable.</summary>
        public static explicit operator Validation(RootEntity value)
        {
            // Reads the stored type of the RootEntity and requires it to be assignable to
            // Validation. Otherwise it throws InvalidCastException and produces no handle.
            var objTypId = value.DbSession.GetTypId(value.ObjId);
            if (!GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, objTypId))
            {
                throw new InvalidCastException($"Cannot cast 'RootEntity' to 'Validation'");
            }
            var result = new Validation();
            result.DbSession = value.DbSession;
            result.ObjId = value.ObjId;
            return result;
        }

        public static bool TryCastFrom(RootEntity value, out Validation result)
        {
            // Runs the same test as the explicit cast without throwing. The value must be bound,
            // because GetTypId is called on value.DbSession first.
            var objTypId = value.DbSession.GetTypId(value.ObjId);
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, objTypId))
            {
                result = new Validation();
                result.DbSession = value.DbSession;
                result.ObjId = value.ObjId;
                return true;
            }
            else
            {
                // On failure, result is unbound and equal to default(Validation).
                result = default;
                return false;
            }
        }

        /// <summary>Checks whether both structs point to the same session and object.</summary>
        public static bool operator ==(Validation a, Validation b)
        {
            // Compares the sessions by reference and then the ids, so identity is scoped to one
            // session instance.
            return object.ReferenceEquals(a.DbSession, b.DbSession)
                && a.ObjId == b.ObjId;
        }

        /// <summary>Checks whether the structs differ by session or object id.</summary>
        public static bool operator !=(Validation a, Validation b)
        {
            return !object.ReferenceEquals(a.DbSession, b.DbSession)
                || a.ObjId != b.ObjId;
        }

        /// <summary>Determines whether another <see cref="Validation"/> refers to the same entity.</summary>
        public readonly bool Equals(Validation other)
        {
            return this == other;
        }

        /// <summary>Determines whether another object refers to the same entity.</summary>
        public readonly override bool Equals(object? obj)
        {
            return obj is Validation other && Equals(other);
        }

        /// <summary>Gets a hash code for session-aware entity identity.</summary>
        public readonly override int GetHashCode()
        {
            // Equal handles share the session reference and the id, so their hashes always match.
            return HashCode.Combine(DbSession, ObjId);
        }

        /// <summary>Returns the object identifier as text.</summary>
        public readonly override string ToString()
        {
            // The text carries only the id, not the session.
            return ObjId.ToString();
        }
    }
}
