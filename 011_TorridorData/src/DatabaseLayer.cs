/*
 * Defines the MessagePack-serializable change-history records: a byte-coded ChangeKind, an
 * immutable HistoryEvent for one change, a per-commit summary, and a per-object grouping of
 * HistoryEvent arrays. Each type is written as a MessagePack array whose element order follows its
 * Key numbers, so renumbering or reusing a key breaks reading existing payloads.
 * HistoryObjectChanges holds HistoryEvent values, while HistoryCommitSummary carries only a count
 * of objects.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;
using System;

namespace Torridor.Data
{
    public partial class DatabaseLayer
    {
        /// <summary>
        /// Explicit values keep each member's numeric code stable if members are reordered or
        /// added.
        /// </summary>
        public enum ChangeKind : byte
        {
            ObjCreated = 0,
            ValueSet = 1,
            RefSet = 2,
            CollectionInsert = 3,
            CollectionRemove = 4,
        }

        [MessagePackObject]
        public struct HistoryEvent
        {
            /// <summary>
            /// The properties are read-only, so deserialization builds each event through this
            /// constructor, passing its arguments in Key order 0 to 6.
            /// </summary>
            public HistoryEvent(ChangeKind type, Guid fldId, Guid objBId, Guid fldBId, string oldValue, string newValue, Guid typId)
            {
                Type = type;
                FldId = fldId;
                ObjBId = objBId;
                FldBId = fldBId;
                OldValue = oldValue;
                NewValue = newValue;
                TypId = typId;
            }

            [Key(0)]
            public ChangeKind Type { get; }
            [Key(1)]
            public Guid FldId { get; }
            [Key(2)]
            public Guid ObjBId { get; }
            [Key(3)]
            public Guid FldBId { get; }
            [Key(4)]
            public string OldValue { get; }
            [Key(5)]
            public string NewValue { get; }
            [Key(6)]
            public Guid TypId { get; }
        }

        [MessagePackObject]
        public class HistoryCommitSummary
        {
            [Key(0)]
            public CommitId CommitId { get; set; }
            [Key(1)]
            public DateTime TimestampUtc { get; set; }
            [Key(2)]
            public Guid UserId { get; set; }
            [Key(3)]
            public int ObjectCount { get; set; }
        }

        [MessagePackObject]
        public sealed class HistoryObjectChanges
        {
            [Key(0)]
            public Guid ObjId { get; set; }
            [Key(1)]
            public HistoryEvent[] Events { get; set; }
        }
    }
}
