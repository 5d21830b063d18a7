/*
 * NavigationEntry is a value-type handle for one stored navigation object, made of nothing but a
 * DbSession reference and an object id; every property reads or writes through that session, keyed
 * by an id from the nested Fields class. Name, Uri, Icon and Position are written as UTF-16 bytes,
 * timestamps go through BuiltInValueAccessors, and links go through GeneratedCodeHelper, which on
 * writes is also given the field id at the far end. Entries form a tree through Parent and
 * Children, may point at a RootEntity through Object and are linked from a ProjectRoot through
 * NavigationOf. Upcasts rewrap the same pair, while downcasts first check the stored type in the
 * session.
 */
using SysDiag = System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Text;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;

namespace Torridor.BaseModel.Entities
{
    /// <summary>
    /// An entry in the navigation.
    /// </summary>
    [MessagePack.MessagePackFormatter(typeof(EntityWireFormatter<,>))]
    public struct NavigationEntry
        :
        IWithObjId
        , global::Torridor.Data.ITransactionObject
        , IEquatable<NavigationEntry>
    {

        //
        // Backing fields
        //
        #region GeneratedCode

        DbSession _dbSession;

        /// <summary>
        /// Id of the stored entry; with _dbSession it is the struct's entire state, so copies share
        /// one stored object and no field values are held locally.
        /// </summary>
        Guid _objId;

        #endregion


        //
        // Default ctor
        //
        #region GeneratedCode

        public NavigationEntry()
        {
            // Produces a handle with a null session and an empty id that points at nothing;
            // accessors and GetTypId call through DbSession, so both members must be set before
            // such a value is used.
            _objId = default(System.Guid);
            _dbSession = default(global::Torridor.Data.DatabaseLayer.DbSession);
        }
        #endregion


        //
        // Initializing ctor
        //
        #region GeneratedCode

        public NavigationEntry(DbSession dbSession)
        {
            // The field is cleared first and DbSession is assigned before CreateObj runs, because
            // the next line reaches CreateObj through the DbSession property.
            _dbSession = default(global::Torridor.Data.DatabaseLayer.DbSession);
            DbSession = dbSession;
            // Every call creates a fresh stored object under NavigationEntry's static TypId and
            // keeps the id the session returns; wrapping an existing entry instead means using the
            // default ctor and setting DbSession and ObjId.
            ObjId = DbSession.CreateObj(TypId, default(System.Guid));
        }
        #endregion

        #region Properties

        /// <summary>
        /// No validation on either side; assigning a different session makes the current ObjId be
        /// resolved in that session.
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
        /// Changing the id points this handle at another stored object; no stored data is changed
        /// by the assignment.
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
                // Each read goes to BuiltInValueAccessors with the session, this ObjId and the
                // CreatedAt field id; the struct keeps no copy of the value.
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.CreatedAt);
            }
            set
            {
                // The write is passed straight to BuiltInValueAccessors; the struct holds no
                // pending value of its own.
                global::Torridor.BaseModel.Values.BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.CreatedAt, value);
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
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetDateTimeFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.UpdatedAt);
            }
            set
            {
                global::Torridor.BaseModel.Values.BuiltInValueAccessors.SetDateTimeFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.UpdatedAt, value);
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
                // Only a getter is declared, so DisplayName can be read through this handle but
                // not assigned.
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.DisplayName);
            }
        }

        #endregion

        /// <summary>
        /// The internal, logical name of the root entity.
        /// </summary>
        #region GeneratedCode
        public System.String Name
        {
            get
            {
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.Name);
            }
            set
            {
                // The string is turned into UTF-16 (Encoding.Unicode) bytes and written with
                // DbSession.SetFldValue, not through BuiltInValueAccessors as the timestamps are;
                // a null value makes GetBytes throw ArgumentNullException before the session is
                // reached.
                DbSession.SetFldValue(ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.Name, System.Text.Encoding.Unicode.GetBytes(value));
            }
        }
        #endregion

        /// <summary>
        /// URI identifies the root entity.
        /// </summary>
        #region GeneratedCode
        public System.String Uri
        {
            get
            {
                // Read through the same string accessor as Name, only keyed by the Uri field id.
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.Uri);
            }
            set
            {
                // Stored the same way as Name: UTF-16 bytes via DbSession.SetFldValue, with null
                // rejected by GetBytes.
                DbSession.SetFldValue(ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.Uri, System.Text.Encoding.Unicode.GetBytes(value));
            }
        }
        #endregion

        /// <summary>
        /// Icon.
        /// </summary>
        #region GeneratedCode
        public System.String Icon
        {
            get
            {
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.Icon);
            }
            set
            {
                // Icon is a plain string here and gets the same byte-encoding write as Name and
                // Uri.
                DbSession.SetFldValue(ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.Icon, System.Text.Encoding.Unicode.GetBytes(value));
            }
        }
        #endregion

        /// <summary>
        /// Position.
        /// </summary>
        #region GeneratedCode
        public System.String Position
        {
            get
            {
                // Position is typed as a string, not a number, and is read through the string
                // accessor like the other text fields.
                return global::Torridor.BaseModel.Values.BuiltInValueAccessors.GetStringFldValue(DbSession, ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.Position);
            }
            set
            {
                // Same UTF-16 encode-and-store path as the other string setters.
                DbSession.SetFldValue(ObjId, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.Position, System.Text.Encoding.Unicode.GetBytes(value));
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
                // Returns a non-nullable User resolved from the link in the UpdatedBy field.
                return GeneratedCodeHelper.GetAssoc<global::Torridor.BaseModel.Entities.User>(DbSession, ObjId, Fields.UpdatedBy);
            }
            set
            {
                // Along with the user's ObjId, the helper receives User.Fields.UpdatedObjs, the
                // field at the user's end of the link, so both sides are named on every write.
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
                // Mirrors UpdatedBy, with User.Fields.CreatedObjs as the field at the other end.
                GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.CreatedBy, value.ObjId, global::Torridor.BaseModel.Entities.User.Fields.CreatedObjs);
            }
        }
        #endregion

        /// <summary>
        /// Entity the entry points to.
        /// </summary>
        #region GeneratedCode
        public global::Torridor.BaseModel.Entities.RootEntity? Object
        {
            get
            {
                // Nullable result: an entry that points at no entity reads as null.
                return GeneratedCodeHelper.GetNullableAssoc<global::Torridor.BaseModel.Entities.RootEntity>(DbSession, ObjId, Fields.Object);
            }
            set
            {
                // A null value is passed as Guid.Empty; RootEntity.Fields.NavigationItems is named
                // as the field at the target's end of the link.
                GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.Object, value.HasValue ? value.GetValueOrDefault().ObjId : Guid.Empty, global::Torridor.BaseModel.Entities.RootEntity.Fields.NavigationItems);
            }
        }
        #endregion

        /// <summary>
        /// Mutual inverse of &quot;ProjectRoot.Navigation&quot;.
        /// </summary>
        #region GeneratedCode
        public global::Torridor.BaseModel.Entities.ProjectRoot? NavigationOf
        {
            get
            {
                // Returns null when no ProjectRoot holds this entry.
                return GeneratedCodeHelper.GetNullableAssoc<global::Torridor.BaseModel.Entities.ProjectRoot>(DbSession, ObjId, Fields.NavigationOf);
            }
            set
            {
                // Null is passed as Guid.Empty, and ProjectRoot.Fields.Navigation is given as the
                // other end, matching the link described in the summary.
                GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.NavigationOf, value.HasValue ? value.GetValueOrDefault().ObjId : Guid.Empty, global::Torridor.BaseModel.Entities.ProjectRoot.Fields.Navigation);
            }
        }
        #endregion

        /// <summary>
        /// Parent navigation entry.
        /// </summary>
        #region GeneratedCode
        public global::Torridor.BaseModel.Entities.NavigationEntry? Parent
        {
            get
            {
                // Null marks an entry with no parent entry.
                return GeneratedCodeHelper.GetNullableAssoc<global::Torridor.BaseModel.Entities.NavigationEntry>(DbSession, ObjId, Fields.Parent);
            }
            set
            {
                // The other end named here is this type's own Children field, so Parent and
                // Children of NavigationEntry are two sides of one self-referencing link; null is
                // passed on as Guid.Empty.
                GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.Parent, value.HasValue ? value.GetValueOrDefault().ObjId : Guid.Empty, Fields.Children);
            }
        }
        #endregion

        /// <summary>
        /// Child entries.
        /// </summary>
        #region GeneratedCode
        public Torridor.Data.AssocCollection<global::Torridor.BaseModel.Entities.NavigationEntry> Children
        {
            get
            {
                // Builds a new AssocCollection on each read from the session, this ObjId, the
                // Children field and NavigationEntry.Fields.Parent as the field at the children's
                // end.
                return new AssocCollection<global::Torridor.BaseModel.Entities.NavigationEntry>(DbSession, ObjId, Fields.Children, global::Torridor.BaseModel.Entities.NavigationEntry.Fields.Parent);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Uniquely identifies &quot;regular&quot; members of this inheritance hierarchy.
        /// </summary>
        #region GeneratedCode
        public static System.Guid TypId { get; } = new Guid(new byte[] { 255, 14, 88, 207, 102, 174, 88, 74, 172, 26, 45, 221, 68, 147, 182, 60 });
        #endregion


        //
        // Public struct methods
        //
        #region GeneratedCode
        public EntityDefinition GetEntityDefinition()
        {
            // Uses the type id recorded in the session for this object, not the static TypId, so
            // an object of a related stored type yields its own definition.
            return DbSession.ModelCollection.GetById<EntityDefinition>(GetTypId());
        }

        public Guid GetTypId()
        {
            // The session's answer can differ from NavigationEntry.TypId whenever a downcast
            // accepted a related stored type.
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
        /// Implicit cast: NavigationEntry -> NavigationItem
        /// </summary>
        #region GeneratedCode
        public static implicit operator global::Torridor.BaseModel.Entities.NavigationItem(global::Torridor.BaseModel.Entities.NavigationEntry value)
        {
            // Unchecked upcast: the NavigationItem gets this value's session and id, so both
            // handles read and write the same stored object.
            return new NavigationItem
            {
                DbSession = value.DbSession,
                ObjId = value.ObjId
            };
        }

        #endregion

        /// <summary>
        /// Implicit cast: NavigationEntry -> RootEntity
        /// </summary>
        #region GeneratedCode
        public static implicit operator global::Torridor.BaseModel.Entities.RootEntity(global::Torridor.BaseModel.Entities.NavigationEntry value)
        {
            // Same unchecked rewrap, producing a RootEntity handle.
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
        /// Explicit cast: NavigationItem -> NavigationEntry
        /// </summary>
        #region GeneratedCode
        public static explicit operator global::Torridor.BaseModel.Entities.NavigationEntry(global::Torridor.BaseModel.Entities.NavigationItem value)
        {
            // The source handle has no type of its own, so the stored type is fetched from its
            // session by id.
            var valueTypId = value.DbSession.GetTypId(value.ObjId);
            // Only when IsAssignableFrom says NavigationEntry.TypId accepts the stored type is the
            // pair rewrapped; otherwise the cast fails.
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, global::Torridor.BaseModel.Entities.NavigationEntry.TypId, valueTypId))
            {
                return new NavigationEntry
                {
                    DbSession = value.DbSession,
                    ObjId = value.ObjId
                };
            }

            // A rejected type throws InvalidCastException; the matching TryCastFrom runs the same
            // test without throwing.
            throw new global::System.InvalidCastException("Cannot cast 'NavigationItem' to 'NavigationEntry'");
        }

        #endregion

        /// <summary>
        /// TryCast: NavigationItem -> NavigationEntry
        /// </summary>
        #region GeneratedCode
        public static bool TryCastFrom(global::Torridor.BaseModel.Entities.NavigationItem value, out global::Torridor.BaseModel.Entities.NavigationEntry result)
        {
            var valueTypId = value.DbSession.GetTypId(value.ObjId);
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, global::Torridor.BaseModel.Entities.NavigationEntry.TypId, valueTypId))
            {
                result = new NavigationEntry
                {
                    DbSession = value.DbSession,
                    ObjId = value.ObjId
                };

                return true;
            }

            // On failure result is a default NavigationEntry with a null session and an empty id,
            // so the bool must be checked before result is used.
            result = default(global::Torridor.BaseModel.Entities.NavigationEntry);
            return false;
        }

        #endregion

        /// <summary>
        /// Explicit cast: RootEntity -> NavigationEntry
        /// </summary>
        #region GeneratedCode
        public static explicit operator global::Torridor.BaseModel.Entities.NavigationEntry(global::Torridor.BaseModel.Entities.RootEntity value)
        {
            var valueTypId = value.DbSession.GetTypId(value.ObjId);
            // Same stored-type lookup and IsAssignableFrom test as the NavigationItem cast,
            // starting from a RootEntity.
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, global::Torridor.BaseModel.Entities.NavigationEntry.TypId, valueTypId))
            {
                return new NavigationEntry
                {
                    DbSession = value.DbSession,
                    ObjId = value.ObjId
                };
            }

            // Thrown only when the stored type is not accepted by NavigationEntry.TypId.
            throw new global::System.InvalidCastException("Cannot cast 'RootEntity' to 'NavigationEntry'");
        }

        #endregion

        /// <summary>
        /// TryCast: RootEntity -> NavigationEntry
        /// </summary>
        #region GeneratedCode
        public static bool TryCastFrom(global::Torridor.BaseModel.Entities.RootEntity value, out global::Torridor.BaseModel.Entities.NavigationEntry result)
        {
            var valueTypId = value.DbSession.GetTypId(value.ObjId);
            if (GeneratedCodeHelper.IsAssignableFrom(value.DbSession, global::Torridor.BaseModel.Entities.NavigationEntry.TypId, valueTypId))
            {
                result = new NavigationEntry
                {
                    DbSession = value.DbSession,
                    ObjId = value.ObjId
                };

                return true;
            }

            // As in the other overload, a failed check leaves a default NavigationEntry in result.
            result = default(global::Torridor.BaseModel.Entities.NavigationEntry);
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
        public static bool operator ==(NavigationEntry a, NavigationEntry b)
        {
            // Requires the identical DbSession instance (compared as object references) and an
            // equal ObjId; the same id under two sessions is unequal, and two default values are
            // equal because both sessions are null and both ids empty.
            return (object)a.DbSession == (object)b.DbSession && a.ObjId == b.ObjId;
        }
        #endregion

        /// <summary>
        /// Compares two values used by this value type for inequality.
        /// </summary>
        #region GeneratedCode
        public static bool operator !=(NavigationEntry a, NavigationEntry b)
        {
            // The exact negation of ==, so the two operators cannot disagree.
            return (object)a.DbSession != (object)b.DbSession || a.ObjId != b.ObjId;
        }
        #endregion

        /// <summary>
        /// Returns true iff this value is equal to the value parameter.
        /// </summary>
        #region GeneratedCode
        public bool Equals(NavigationEntry other)
        {
            // Defers to ==, so IEquatable comparisons and the operator always give the same
            // answer.
            return this == other;
        }
        #endregion

        /// <summary>
        /// Returns true iff this value is equal to the value parameter.
        /// </summary>
        #region GeneratedCode
        public override bool Equals(object obj)
        {
            // Only a boxed NavigationEntry can match; a boxed NavigationItem or RootEntity with
            // the same session and id returns false.
            if (obj is NavigationEntry)
            {
                var value = (NavigationEntry)obj;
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
            // Combines the same two members that == compares; equal values share one session
            // instance and one id, so their hashes always match.
            return global::System.HashCode.Combine(DbSession, ObjId);
        }
        #endregion

        /// <summary>
        /// Returns a string representation of this obj.
        /// </summary>
        #region GeneratedCode
        public override string ToString()
        {
            // Prints the id alone, so entries from different sessions can print identically yet
            // compare unequal.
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
                NavigationEntry>
            where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
            where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
        {
        }
        #endregion

        #region GeneratedCode
        /// <summary>
        /// Field ids that every accessor above passes as the key of its stored attribute; editing
        /// one changes which stored field the matching property uses.
        /// </summary>
        public static class Fields
        {
            /// <summary>
            /// CreatedAt, UpdatedAt, DisplayName, UpdatedBy and CreatedBy use the same id values as
            /// the matching fields in Folder.Fields.
            /// </summary>
            public static readonly global::System.Guid CreatedAt = new System.Guid(new byte[] { 242, 154, 233, 113, 202, 28, 248, 76, 131, 139, 224, 18, 132, 242, 67, 240 });
            public static readonly global::System.Guid UpdatedAt = new System.Guid(new byte[] { 22, 235, 73, 54, 108, 211, 148, 73, 176, 17, 202, 51, 70, 37, 164, 11 });
            public static readonly global::System.Guid DisplayName = new System.Guid(new byte[] { 30, 122, 12, 93, 159, 59, 98, 78, 168, 212, 145, 242, 198, 183, 224, 52 });
            public static readonly global::System.Guid Name = new System.Guid(new byte[] { 46, 24, 31, 166, 97, 228, 139, 72, 145, 215, 55, 175, 69, 116, 62, 179 });
            public static readonly global::System.Guid Uri = new System.Guid(new byte[] { 32, 21, 175, 178, 181, 12, 123, 78, 147, 119, 159, 207, 246, 215, 195, 56 });
            public static readonly global::System.Guid Icon = new System.Guid(new byte[] { 192, 37, 0, 123, 173, 81, 5, 64, 163, 72, 199, 110, 66, 60, 75, 245 });
            public static readonly global::System.Guid Position = new System.Guid(new byte[] { 22, 148, 248, 136, 64, 13, 0, 70, 148, 183, 149, 242, 122, 119, 47, 72 });
            public static readonly global::System.Guid UpdatedBy = new System.Guid(new byte[] { 134, 115, 4, 63, 180, 11, 65, 74, 158, 67, 162, 211, 201, 47, 158, 70 });
            public static readonly global::System.Guid CreatedBy = new System.Guid(new byte[] { 190, 179, 213, 217, 4, 33, 60, 75, 184, 49, 180, 137, 190, 187, 172, 156 });
            public static readonly global::System.Guid Object = new System.Guid(new byte[] { 37, 170, 69, 6, 251, 5, 135, 67, 188, 111, 195, 1, 8, 53, 52, 78 });
            public static readonly global::System.Guid NavigationOf = new System.Guid(new byte[] { 126, 5, 124, 254, 22, 122, 87, 67, 185, 243, 175, 44, 232, 87, 101, 109 });
            public static readonly global::System.Guid Parent = new System.Guid(new byte[] { 235, 40, 172, 137, 113, 16, 187, 67, 163, 88, 148, 169, 159, 234, 48, 141 });
            public static readonly global::System.Guid Children = new System.Guid(new byte[] { 161, 150, 220, 47, 172, 209, 228, 71, 156, 161, 91, 42, 245, 239, 25, 214 });
        }
        #endregion
    }
}
