/*
 * Folder is a value-type handle for one stored object, made of nothing but a DbSession reference
 * and an object id, so every copy of the struct views the same stored data. Each attribute read or
 * write goes back to that session, keyed by a field id from the nested Fields class. Timestamps go
 * through BuiltInValueAccessors, the name goes straight to DbSession.SetFldValue, and links go
 * through GeneratedCodeHelper, which on writes is also given the field id at the far end of the
 * link. Upcasts to FileSystemEntry and RootEntity only rewrap the same pair, while downcasts first
 * ask the session for the stored type. Equality and hashing also use only that pair.
 */
using SysDiag = System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Text;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.BaseModel.Values;

namespace Torridor.BaseModel.Entities
{
    /// <summary>
    /// General purpose, named folder. Can be used for organizing plugin content or the environment itself.
    /// </summary>
    [MessagePack.MessagePackFormatter(typeof(EntityWireFormatter<,>))]
    public struct Folder
        :
        IWithObjId
        , global::Torridor.Data.ITransactionObject
        , IEquatable<Folder>
    {

        //
        // Backing fields
        //
        #region GeneratedCode

        DbSession _dbSession;

        /// <summary>
        /// Id of the stored object this handle points at; together with _dbSession it is the whole
        /// state of the struct, so copying a Folder never copies any field data.
        /// </summary>
        Guid _objId;

        #endregion


        //
        // Default ctor
        //
        #region GeneratedCode

        public Folder()
        {
            // Leaves both the session and the id at their defaults, so a value made this way
            // refers to no object; DbSession and ObjId must be assigned, as the cast operators do
            // with object initializers, before any accessor, GetTypId or GetEntityDefinition is
            // used, because every one of them calls through DbSession.
            _objId = default(System.Guid);
            _dbSession = default(global::Torridor.Data.DatabaseLayer.DbSession);
        }
        #endregion


        //
        // Initializing ctor
        //
        #region GeneratedCode

        public Folder(DbSession dbSession)
        {
            // The backing field is cleared before the DbSession setter runs, and the session has
            // to be in place before the next line, because CreateObj is reached through the
            // DbSession property.
            _dbSession = default(global::Torridor.Data.DatabaseLayer.DbSession);
            DbSession = dbSession;
            // Each call creates a new stored object under Folder's static TypId and keeps the id
            // the session returns; to wrap an object that already exists, use the default ctor and
            // set DbSession and ObjId instead.
            ObjId = DbSession.CreateObj(TypId, default(System.Guid));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Plain get/set over _dbSession with no checks; assigning another session makes the same
        /// ObjId be looked up in that session instead.
        /// </summary>
        public DbSession DbSession
        {
            readonly get
            {
                return _dbSession;
            }
            set
            {
                _dbSession = value;
            }
        }

        /// <summary>
        /// Plain get/set over _objId; setting it retargets this handle to another stored object
        /// without changing any stored data.
        /// </summary>
        public Guid ObjId
        {
            readonly get
            {
                return _objId;
            }
            set
            {
                _objId = value;
            }
        }
        #endregion

        #region Attribute accessors

        /// <summary>
        /// Created timestamp
        /// </summary>
        #region GeneratedCode
        public System.DateTime CreatedAt
        {
            get
            {
                // Nothing is cached in the struct: each read asks BuiltInValueAccessors for the
                // value stored under this session, this ObjId and the CreatedAt field id.
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.Folder.Fields.CreatedAt);
            }
            set
            {
                global::Torridor.BaseModel.Values.BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.Folder.Fields.CreatedAt, value);
            }
        }

        #endregion

        /// <summary>
        /// Updated timestamp
        /// </summary>
        #region GeneratedCode

        public System.DateTime UpdatedAt
        {
            get
            {
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.Folder.Fields.UpdatedAt);
            }
            set
            {
                global::Torridor.BaseModel.Values.BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.Folder.Fields.UpdatedAt, value);
            }
        }

        #endregion

        /// <summary>
        /// A value that is used instead of type name in all generated content that identifies instance of this entity type.
        /// </summary>
        #region GeneratedCode
        public System.String DisplayName
        {
            get
            {
                // DisplayName has a getter only, so through this handle it can be read but never
                // written.
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.Folder.Fields.DisplayName);
            }
        }

        #endregion

        #region GeneratedCode
        public System.String Name
        {
            get
            {
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.Folder.Fields.Name);
            }
            set
            {
                // Unlike the timestamp setters, the name is encoded as UTF-16 (Encoding.Unicode)
                // bytes and handed straight to DbSession.SetFldValue; a null value makes GetBytes
                // throw ArgumentNullException before the session is called.
                DbSession.SetFldValue(ObjId, global::Torridor.BaseModel.Entities.Folder.Fields.Name, System.Text.Encoding.Unicode.GetBytes(value));
            }
        }
        #endregion

        /// <summary>
        /// The user object that updated this object the last.
        /// </summary>
        #region GeneratedCode
        public global::Torridor.BaseModel.Entities.User UpdatedBy
        {
            get
            {
                // Returns a non-nullable User built from the link stored in the UpdatedBy field.
                return GeneratedCodeHelper.GetAssoc<global::Torridor.BaseModel.Entities.User>(DbSession, ObjId, Fields.UpdatedBy);
            }
            set
            {
                // Besides the new user's ObjId, the helper is given User.Fields.UpdatedObjs, the
                // field at the user's end of this link, so both sides are named when the link is
                // rewritten.
                GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.UpdatedBy, value.ObjId, global::Torridor.BaseModel.Entities.User.Fields.UpdatedObjs);
            }
        }
        #endregion

        /// <summary>
        /// The user object that created this object.
        /// </summary>
        #region GeneratedCode
        public global::Torridor.BaseModel.Entities.User CreatedBy
        {
            get
            {
                return GeneratedCodeHelper.GetAssoc<global::Torridor.BaseModel.Entities.User>(DbSession, ObjId, Fields.CreatedBy);
            }
            set
            {
                // Same pattern as UpdatedBy, with User.Fields.CreatedObjs as the field at the
                // other end.
                GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, global::Torridor.BaseModel.Entities.User.Fields.CreatedObjs);
            }
        }
        #endregion

        /// <summary>
        /// Parent folder.
        /// </summary>
        #region GeneratedCode
        public global::Torridor.BaseModel.Entities.Folder? Parent
        {
            get
            {
                // GetNullableAssoc lets the getter return null, which is how a folder without a
                // parent is represented.
                return GeneratedCodeHelper.GetNullableAssoc<global::Torridor.BaseModel.Entities.Folder>(DbSession, ObjId, Fields.Parent);
            }
            set
            {
                // A null value is passed on as Guid.Empty; the other end named here is Folder's
                // own Children field, so Parent and Children are the two sides of one link.
                GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.Parent, value.HasValue ? value.GetValueOrDefault().ObjId : Guid.Empty, Fields.Children);
            }
        }
        #endregion

        /// <summary>
        /// Child entries.
        /// </summary>
        #region GeneratedCode
        public Torridor.Data.AssocCollection<global::Torridor.BaseModel.Entities.FileSystemEntry> Children
        {
            get
            {
                // A new AssocCollection is built on every read from the session, this object's id,
                // the Children field and FileSystemEntry.Fields.Parent as the field at the other
                // end.
                return new AssocCollection<global::Torridor.BaseModel.Entities.FileSystemEntry>(DbSession, ObjId, Fields.Children, global::Torridor.BaseModel.Entities.FileSystemEntry.Fields.Parent);
            }
        }
        #endregion

        /// <summary>
        /// Plugin this folder is linked to.
        /// </summary>
        #region GeneratedCode
        public global::Torridor.BaseModel.Entities.Plugin? Plugin
        {
            get
            {
                return GeneratedCodeHelper.GetNullableAssoc<global::Torridor.BaseModel.Entities.Plugin>(DbSession, ObjId, Fields.Plugin);
            }
            set
            {
                // Same rule as Parent: null becomes Guid.Empty, and Plugin.Fields.Root is given as
                // the other end of the link.
                GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.Plugin, value.HasValue ? value.GetValueOrDefault().ObjId : Guid.Empty, global::Torridor.BaseModel.Entities.Plugin.Fields.Root);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Uniquely identifies &quot;regular&quot; members of this inheritance hierarchy.
        /// </summary>
        #region GeneratedCode
        public static System.Guid TypId { get; } = new Guid(new byte[] { 210, 196, 231, 161, 149, 59, 8, 79, 156, 97, 13, 42, 94, 131, 183, 16 });
        #endregion


        //
        // Public struct methods
        //
        #region GeneratedCode
        public EntityDefinition GetEntityDefinition()
        {
            // The definition is looked up by the type id recorded in the session for this object,
            // not by the static TypId, so a stored object of a related type yields that type's
            // definition.
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        public Guid GetTypId()
        {
            // Asks the session which type is recorded for ObjId; this can differ from Folder.TypId
            // whenever a cast accepted a related stored type.
            return DbSession.GetTypId(ObjId);
        }
        #endregion


        //
        // Implicit casts, implicit conversions, implicit operators, etc.
        //
        #region GeneratedCode

        //
        // Implicit struct-to-struct casts
        //

        /// <summary>
        /// Implicit cast: Folder -> FileSystemEntry
        /// </summary>
        #region GeneratedCode
        public static implicit operator global::Torridor.BaseModel.Entities.FileSystemEntry(global::Torridor.BaseModel.Entities.Folder value)
        {
            // Upcast with no check: the result carries this value's session and id, so reading
            // through it sees the same stored object.
            return new FileSystemEntry
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId
            };
        }

        #endregion

        /// <summary>
        /// Implicit cast: Folder -> RootEntity
        /// </summary>
        #region GeneratedCode
        public static implicit operator global::Torridor.BaseModel.Entities.RootEntity(global::Torridor.BaseModel.Entities.Folder value)
        {
            // Same unchecked rewrap as the FileSystemEntry cast.
            return new RootEntity
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId
            };
        }

        #endregion


        //
        // Explicit vs. TryCast struct-to-struct casts
        //

        /// <summary>
        /// Explicit cast: FileSystemEntry -> Folder
        /// </summary>
        #region GeneratedCode
        public static explicit operator global::Torridor.BaseModel.Entities.Folder(global::Torridor.BaseModel.Entities.FileSystemEntry value)
        {
            // The stored type is read from the session, because a FileSystemEntry handle carries
            // no type of its own, only a session and an id.
            var valueTypId = value.DbSession.GetTypId(value.ObjId);
            // GeneratedCodeHelper.IsAssignableFrom decides whether Folder.TypId accepts the stored
            // type; only then are the same session and id rewrapped as a Folder.
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, global::Torridor.BaseModel.Entities.Folder.TypId, valueTypId))
            {
                return new Folder
                {
                    DbSession = value.DbSession,
                    ObjId = value.ObjId
                };
            }

            // A rejected type throws InvalidCastException; TryCastFrom below makes the same check
            // and reports failure through its return value instead.
            throw new global::System.InvalidCastException("Cannot cast 'FileSystemEntry' to 'Folder'");
        }

        #endregion

        /// <summary>
        /// TryCast: FileSystemEntry -> Folder
        /// </summary>
        #region GeneratedCode
        public static bool TryCastFrom(global::Torridor.BaseModel.Entities.FileSystemEntry value, out global::Torridor.BaseModel.Entities.Folder result)
        {
            var valueTypId = value.DbSession.GetTypId(value.ObjId);
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, global::Torridor.BaseModel.Entities.Folder.TypId, valueTypId))
            {
                result = new Folder
                {
                    DbSession = value.DbSession,
                    ObjId = value.ObjId
                };

                return true;
            }

            // On failure the out value is a default Folder with no session and an empty id, so
            // callers must test the return value before using it.
            result = default(global::Torridor.BaseModel.Entities.Folder);
            return false;
        }

        #endregion

        /// <summary>
        /// Explicit cast: RootEntity -> Folder
        /// </summary>
        #region GeneratedCode
        public static explicit operator global::Torridor.BaseModel.Entities.Folder(global::Torridor.BaseModel.Entities.RootEntity value)
        {
            var valueTypId = value.DbSession.GetTypId(value.ObjId);
            // Same session lookup and IsAssignableFrom check as the FileSystemEntry cast, starting
            // from a RootEntity handle.
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, global::Torridor.BaseModel.Entities.Folder.TypId, valueTypId))
            {
                return new Folder
                {
                    DbSession = value.DbSession,
                    ObjId = value.ObjId
                };
            }

            throw new global::System.InvalidCastException("Cannot cast 'RootEntity' to 'Folder'");
        }

        #endregion

        /// <summary>
        /// TryCast: RootEntity -> Folder
        /// </summary>
        #region GeneratedCode
        public static bool TryCastFrom(global::Torridor.BaseModel.Entities.RootEntity value, out global::Torridor.BaseModel.Entities.Folder result)
        {
            var valueTypId = value.DbSession.GetTypId(value.ObjId);
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, global::Torridor.BaseModel.Entities.Folder.TypId, valueTypId))
            {
                result = new Folder
                {
                    DbSession = value.DbSession,
                    ObjId = value.ObjId
                };

                return true;
            }

            // As in the other TryCastFrom overload, a failed check leaves a default Folder in
            // result.
            result = default(global::Torridor.BaseModel.Entities.Folder);
            return false;
        }

        #endregion

        #endregion


        //
        // Comparison and equality support
        //
        #region GeneratedCode

        /// <summary>
        /// Compares two values used by this value type for equality.
        /// </summary>
        #region GeneratedCode
        public static bool operator ==(Folder a, Folder b)
        {
            // Both operands must hold the very same DbSession instance (compared as object
            // references) and the same ObjId, so one object id seen through two sessions compares
            // unequal; two default values compare equal, since both have a null session and an
            // empty id.
            return (object)a.DbSession == (object)b.DbSession && a.ObjId == b.ObjId;
        }
        #endregion

        /// <summary>
        /// Compares two values used by this value type for inequality.
        /// </summary>
        #region GeneratedCode
        public static bool operator !=(Folder a, Folder b)
        {
            // Written as the exact negation of ==, so the two operators always agree.
            return (object)a.DbSession != (object)b.DbSession || a.ObjId != b.ObjId;
        }
        #endregion

        /// <summary>
        /// Returns true iff this value is equal to the value parameter.
        /// </summary>
        #region GeneratedCode
        public bool Equals(Folder other)
        {
            return this == other;
        }
        #endregion

        /// <summary>
        /// Returns true iff this value is equal to the value parameter.
        /// </summary>
        #region GeneratedCode
        public override bool Equals(object obj)
        {
            // Only a boxed Folder can match; a boxed FileSystemEntry or RootEntity holding the
            // same session and id returns false.
            if (obj is Folder)
            {
                var value = (Folder)obj;
                return Equals(value);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Returns hash code.
        /// </summary>
        #region GeneratedCode
        public override int GetHashCode()
        {
            // Hashes the same two members that == compares; since == requires the identical
            // session instance, equal values always produce equal hashes.
            return global::System.HashCode.Combine(DbSession, ObjId);
        }
        #endregion

        /// <summary>
        /// Returns a string representation of this obj.
        /// </summary>
        #region GeneratedCode
        public override string ToString()
        {
            // Only the id is printed, so two values from different sessions can print the same
            // text while comparing unequal.
            return ObjId.ToString();
        }
        #endregion

        #endregion


        //
        // Custom serializer for products of this type
        //
        #region GeneratedCode
        public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer>
            : global::Torridor.Data.Serialization.EntityFormatter<
                TWriteBuffer,
                TReadBuffer,
                Folder>
            where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
            where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
        {
        }
        #endregion

        #region GeneratedCode
        /// <summary>
        /// Field ids used as keys by the accessors above; each property passes its matching id here
        /// to the session or helper, so editing one changes which stored field that property reads
        /// and writes.
        /// </summary>
        public static class Fields
        {
            public static readonly global::System.Guid CreatedAt = new System.Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });
            public static readonly global::System.Guid UpdatedAt = new System.Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });
            public static readonly global::System.Guid DisplayName = new System.Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });
            public static readonly global::System.Guid Name = new System.Guid(new byte[] { 210, 196, 231, 161, 149, 59, 8, 79, 156, 97, 13, 42, 94, 131, 183, 17 });
            public static readonly global::System.Guid UpdatedBy = new System.Guid(new byte[] { 134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70 });
            public static readonly global::System.Guid CreatedBy = new System.Guid(new byte[] { 190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156 });
            public static readonly global::System.Guid Parent = new System.Guid(new byte[] { 5, 250, 186, 212, 200, 110, 59, 66, 143, 148, 58, 93, 139, 22, 234, 65 });
            public static readonly global::System.Guid Children = new System.Guid(new byte[] { 5, 250, 186, 212, 200, 110, 59, 66, 143, 148, 58, 93, 139, 22, 234, 66 });
            public static readonly global::System.Guid Plugin = new System.Guid(new byte[] { 39, 28, 220, 246, 10, 142, 93, 68, 139, 22, 92, 127, 173, 56, 252, 98 });
        }
        #endregion
    }
}
