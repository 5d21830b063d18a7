/*
 * Decides which history events and which raw field or reference keys a reader may not see, and
 * defines the MessagePack records that carry history. The key overload of Hides reads a 32-byte
 * key as object and field ids, or a 64-byte key as object, reference field and target ids, then
 * defers to HidesEnd or HidesReference. Visible runs each event through the event overload of
 * Hides and blanks targets the reader cannot read. HidesEnd is the shared test: a field with
 * FieldAccess.None hides, except during removal on an object the reader cannot read. The file also
 * builds time-ordered version-8 GUIDs and holds JSON dump import results.
 */
using MessagePack;
using Torridor.Data.Model;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace Torridor.Data.DatabaseLayer
{
    internal static class HiddenReferences
    {

        public static bool Hides(this IAccess reader, ModelCollection model, ReadOnlySpan<byte> key, bool removal = false)
        {
            // Only 32- or 64-byte keys are recognised; a key of any other length is reported as
            // not hidden.
            if (key.Length != (16 + 16) && key.Length != (16 + 16 + 16 + 16))
            {
                return false;
            }

            // The ids are read in Guid's in-memory byte layout, not as big-endian text order.
            var objId = MemoryMarshal.Read<Guid>(key);
            var fieldId = MemoryMarshal.Read<Guid>(key.Slice(16));
            if (key.Length == (16 + 16))
            {
                // A two-id key is a field key, and only separately controlled fields can be
                // hidden.
                return model.SeparatelyControlledFieldIds.Contains(fieldId) && HidesEnd(reader, objId, fieldId, removal);
            }
            else
            {
                // The third 16 bytes are the target object, and the last 16 are not read here; a
                // field id that does not resolve to a ReferenceField is treated as not hidden.
                return model.TryGetById(fieldId, out ReferenceField field) && HidesReference(reader, field, objId, MemoryMarshal.Read<Guid>(key.Slice(32)), removal);
            }
        }

        public static HistoryEvent[] Visible(this IAccess reader, ModelCollection model, Guid objId, HistoryEvent[] events)
        {
            var list = new List<HistoryEvent>();
            foreach (var e in events)
            {
                if (!reader.Hides(model, objId, in e))
                {
                    switch (e.Type)
                    {
                        // The reader may see that a link changed but cannot read the object on the
                        // other side, so the target id becomes Guid.Empty while both field ids are
                        // kept.
                        case ChangeKind.AsoAdded when reader.Level(e.ObjBId) < AccessLevel.Read:
                            list.Add(HistoryEvent.AsoAdded(e.FldId, Guid.Empty, e.FldBId));
                            break;
                        case ChangeKind.AsoRemoved when reader.Level(e.ObjBId) < AccessLevel.Read:
                            list.Add(HistoryEvent.AsoRemoved(e.FldId, Guid.Empty, e.FldBId));
                            break;
                        default:
                            list.Add(e);
                            break;
                    }
                }   
            }
            return list.ToArray();
        }

        public static bool Hides(this IAccess reader, ModelCollection model, Guid objId, in HistoryEvent change)
        {
            // Lazy and audit fields are dropped whatever the reader's access, and FldBId is
            // checked too so that a link whose other side is an audit field also disappears.
            if (model.LazyFieldIds.Contains(change.FldId)
                || model.AuditFieldIds.Contains(change.FldId)
                || model.AuditFieldIds.Contains(change.FldBId))
            {
                return true;//simply hide invisible fields
            }
            // Only field changes and association events get a per-object check; ObjCreated,
            // ObjDeleted and association events whose field is not a ReferenceField all fall
            // through to false.
            return change.Type switch
            {
                ChangeKind.FldChanged => reader.HidesField(model, objId, change.FldId),
                ChangeKind.AsoAdded or ChangeKind.AsoRemoved when model.TryGetById(change.FldId, out ReferenceField field) => reader.HidesReference(field, objId, change.ObjBId),
                _ => false,
            };
        }

        public static bool HidesField(this IAccess reader, ModelCollection model, Guid objId, Guid fieldId)
        {
            // The set lookup runs first so the per-object access query is made only for separately
            // controlled fields.
            return model.SeparatelyControlledFieldIds.Contains(fieldId) //efficient check
                && reader.Field(objId, fieldId) == FieldAccess.None;//only this is required it the model is always queried for the other criteria
        }

        /// <summary>
        /// Each end is tested with its own field on its own object: objId with field.Id, then
        /// target with field.OtherId, so either side's restriction hides the link.
        /// </summary>
        public static bool HidesReference(this IAccess reader, ReferenceField field, Guid objId, Guid target, bool removal = false)
        {
            //"Hides" means "does not yield it in its inverse form as part of ToObject etc.".

            //if the field is separately controlled and one 'end' (I.E. objId) is hidden, or removal is permitted, then the reference is hidden
            if (field.IsSeparatelyControlled && HidesEnd(reader, objId, field.Id, removal))
            {
                return true;
            }
            //if the other field is separately controlled then then reverse reference may also be hidden
            if (field.OtherReferenceField.IsSeparatelyControlled && HidesEnd(reader, target, field.OtherId, removal))
            {
                return true;
            }
            //remover of inverse of MM may not remove others when he can't see them
            return !removal && field.RefType == RefType.Multiple && reader.Level(target) < AccessLevel.Read;
        }

        private static bool HidesEnd(IAccess reader, Guid objId, Guid fieldId, bool removal)
        {
            // Example: removal true, Level(objId) below Read and the field at None, so this
            // returns false where a plain read would return true.
            if (removal && reader.Level(objId) < AccessLevel.Read)//if it cannot be seen approval for removal is not required
            {
                return false;
            }
            return reader.Field(objId, fieldId) == FieldAccess.None;//note that a null is stored for an empty object-valued field
        }
    }

    /// <summary>
    /// One struct covers every change kind; the factory methods fill unused members with Guid.Empty
    /// or "". The Key numbers are the MessagePack array positions, so renumbering them changes how
    /// stored events are read.
    /// </summary>
    [MessagePackObject]
    internal readonly struct HistoryEvent
    {
        [Key(0)]
        public readonly ChangeKind Type;
        [Key(1)]
        public readonly Guid FldId;//fldA if referencefield
        [Key(2)]
        public readonly Guid ObjBId;//obj-valued only, noguid.empty if serialized MM-set
        [Key(3)]
        public readonly Guid FldBId;//ref-field only
        [Key(4)]
        public readonly string OldValue;//field only
        [Key(5)]
        public readonly string NewValue;//field only
        [Key(6)]
        public readonly Guid TypId;//objcreated only

        [SerializationConstructor]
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

        public static HistoryEvent ObjCreated(Guid typId) => new(ChangeKind.ObjCreated, Guid.Empty, Guid.Empty, Guid.Empty, "", "", typId);
        public static HistoryEvent ObjDeleted() => new(ChangeKind.ObjDeleted, Guid.Empty, Guid.Empty, Guid.Empty, "", "", Guid.Empty);
        public static HistoryEvent FldChanged(Guid fldId, string oldValue, string newValue) => new(ChangeKind.FldChanged, fldId, Guid.Empty, Guid.Empty, oldValue, newValue, Guid.Empty);
        public static HistoryEvent AsoAdded(Guid fldAId, Guid objBId, Guid fldBId) => new(ChangeKind.AsoAdded, fldAId, objBId, fldBId, "", "", Guid.Empty);
        public static HistoryEvent AsoRemoved(Guid fldAId, Guid objBId, Guid fldBId) => new(ChangeKind.AsoRemoved, fldAId, objBId, fldBId, "", "", Guid.Empty);
    }

    /// <summary>
    /// ObjectCount gives the number of objects touched by one commit, without carrying their
    /// events.
    /// </summary>
    [MessagePackObject]
    internal sealed class HistoryCommitSummary
    {
        [Key(0)]
        public required CommitId CommitId;
        [Key(1)]
        public required DateTime TimestampUtc;
        [Key(2)]
        public required Guid UserId;
        [Key(3)]
        public required int ObjectCount;
    }

    /// <summary>
    /// Lists all events recorded for one object within a commit.
    /// </summary>
    [MessagePackObject]
    internal sealed class HistoryObjectChanges
    {
        [Key(0)]
        public required Guid ObjId;
        [Key(1)]
        public required HistoryEvent[] Events;
    }

    /// <summary>
    /// Pairs one object's events with the commit, time and user that made them.
    /// </summary>
    [MessagePackObject]
    internal sealed class ObjectHistoryEntry
    {
        [Key(0)]
        public required CommitId CommitId;
        [Key(1)]
        public required DateTime TimestampUtc;
        [Key(2)]
        public required Guid UserId;
        [Key(3)]
        public required HistoryEvent[] Events;
    }

    /// <summary>
    /// Identifies a set of simultaneous changes,
    /// which may comprise changes to multiple objects and their fields.
    /// </summary>
    [MessagePackObject]
    internal readonly struct CommitId : IEquatable<CommitId>
    {
        /// <summary>
        /// Eight bytes, the width WriteKey writes and ReadKey reads.
        /// </summary>
        public const int KeySize = 64 / 8;
        [Key(0)]
        public readonly ulong Value;

        public CommitId(ulong value)
        {
            Value = value;
        }

        /// <summary>
        /// ulong.MaxValue is the largest possible value, so this compares greater than or equal to
        /// every commit.
        /// </summary>
        public static CommitId Newest => new CommitId(ulong.MaxValue);

        /// <summary>
        /// Under default unchecked arithmetic, Next on Newest wraps to 0.
        /// </summary>
        public CommitId Next() => new CommitId(Value + 1);

        /// <summary>
        /// Big-endian bytes make byte-wise key order match numeric order: 1 is 00..0001 and 256 is
        /// 00..0100, so 1 sorts first. The destination needs at least KeySize bytes.
        /// </summary>
        public void WriteKey(Span<byte> destination) => BinaryPrimitives.WriteUInt64BigEndian(destination, Value);

        public static CommitId ReadKey(ReadOnlySpan<byte> key) => new(BinaryPrimitives.ReadUInt64BigEndian(key));

        public bool Equals(CommitId other) => Value == other.Value;
        public override bool Equals(object? obj) => obj is CommitId key && Equals(key);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(CommitId a, CommitId b) => a.Value == b.Value;
        public static bool operator !=(CommitId a, CommitId b) => a.Value != b.Value;
        public static bool operator <(CommitId a, CommitId b) => a.Value < b.Value;
        public static bool operator >(CommitId a, CommitId b) => a.Value > b.Value;
        public static bool operator <=(CommitId a, CommitId b) => a.Value <= b.Value;
        public static bool operator >=(CommitId a, CommitId b) => a.Value >= b.Value;

    }
    /// <summary>
    /// InlineArray(16) makes the struct sixteen bytes addressed by index, with First as the
    /// element.
    /// </summary>
    [InlineArray(16)]
    internal struct GuidV8
    {
        public byte First;

        public static GuidV8 Create()
        {
            // Unix epoch ms → 48-bit big-endian → bytes[0..5] (most significant first)
            var ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var timestampMs = new GuidV8();
            // Six bytes hold 48 bits, enough for about 8900 years of milliseconds.
            MemoryMarshal.AsBytes(ms.AsSpan()).Slice(0, 6).CopyToReverse(timestampMs.AsSpan());

            // UUIDv7: exactly like UUIDv4 but ignores the first 6 bytes, being the timestamp


            var randomPart = Guid.NewGuid();
            // Bytes 6 to 15 come from a fresh random Guid, so two ids made in the same millisecond
            // still differ.
            MemoryMarshal.AsBytes(randomPart.AsSpan())
                .Slice(6)
                .CopyTo(timestampMs.AsSpan().Slice(6));

            // The high nibble becomes 8 and the low nibble is kept, e.g. 0x3C becomes 0x8C.
            timestampMs[6] = (byte)((timestampMs[6] & 0x0F) | 0x80); // version 8, it's our special case. 
            // The top two bits become binary 10, e.g. 0xFF becomes 0xBF.
            timestampMs[8] = (byte)((timestampMs[8] & 0x3F) | 0x80); // RFC 4122 variant
            return timestampMs;
        }

        /// <summary>
        /// Writes the sixteen bytes in stored order, so the timestamp comes first. Dashes before
        /// bytes 4, 6, 8 and 10 give groups of 8, 4, 4, 4 and 12 hex digits, 36 characters in all.
        /// </summary>
        public override string ToString()
        {
            var bytes = this.AsSpan();
            Span<char> chars = stackalloc char[36];
            int c = 0;
            // Maps 0 to 15 to lowercase hex, e.g. 11 to 'b'.
            static char Hex(int v) => (char)(v < 10 ? '0' + v : 'a' + (v - 10));
            for (int i = 0; i < 16; i++)
            {
                if (i == 4 || i == 6 || i == 8 || i == 10)
                {
                    chars[c++] = '-';
                }

                byte b = bytes[i];
                chars[c++] = Hex(b >> 4);
                chars[c++] = Hex(b & 0xF);
            }

            return new string(chars);
        }
    }

    internal readonly record struct JsonDumpIssue(JsonDumpIssueSeverity Severity, Guid? ObjId, string? Property, string Message)
    {
        public override string ToString()
        {
            // Example: an Error with an object id, Property "Name" and Message "x" prints "Error:
            // <id> Name: x"; without an object id it prints just "Error: x", and the Property is
            // dropped as well.
            var objPart = ObjId.HasValue ? $"{ObjId.Value}{(Property != null ? $" {Property}" : "")}: " : "";
            return $"{Severity}: {objPart}{Message}";
        }
    }

    internal sealed class JsonDumpImportResult
    {
        public List<Guid> Created { get; } = new();
        public List<Guid> Updated { get; } = new();
        public List<Guid> Skipped { get; } = new();
        public List<JsonDumpIssue> Issues { get; } = new();
        /// <summary>
        /// True as soon as any issue has Error severity, whatever the counts in the id lists.
        /// </summary>
        public bool HasErrors => Issues.Any(x => x.Severity == JsonDumpIssueSeverity.Error);
    }
}
