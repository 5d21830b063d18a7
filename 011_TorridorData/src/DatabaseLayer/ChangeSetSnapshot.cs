using System;
using System.Collections.Frozen;
using System.Collections.Generic;

namespace Torridor.Data.DatabaseLayer
{
  // A point-in-time copy of a session's change-set rows. Version tracks the session change
  // version the last Take was made at. Take replaces the rows with the current change-set.
  internal sealed class ChangeSetSnapshot
  {
    public int Version { get; private set; }

    // Session's current change version becomes the snapshot's.
    public void Take(DbSession session)
    {
      Version = session.ChangeVersion;
      // With no change-set, an empty row buffer makes Changes report every changed entry.
      _rows = session.Store.ChangeSet != null
        ? NetworkChangeSetContainer.FromChangeSet(session.Store.ChangeSet).Data
        : Array.Empty<byte>();
    }

    // Changed (objectId, fieldId) pairs between the last-taken snapshot and the session's
    // changed entries. Born and deletion entries carry an empty fieldId. Returns an empty
    // list when the session's change version equals the snapshot's.
    public List<(Guid ObjectId, Guid FieldId)> Changes(DbSession session)
    {
      List<(Guid ObjectId, Guid FieldId)> changed = [];

      // Equal versions mean nothing changed since Take, so the walk is skipped.
      if (session.ChangeVersion == Version)
        return changed;

      FrozenSet<Guid> by = session.ModelCollection.EndsNotPartOfObject;
      int at = 0;
      bool inMore = ChangeSetFormat.TryReadEntry(_rows, ref at, out Range sp, out Range sr);
      ChangeSetEntries.Enumerator moreEnumerator = session.ChangedEntries().GetEnumerator();
      bool inLess = moreEnumerator.MoveNext();

      while (inMore || inLess)
      {
        ReadOnlySpan<byte> keyP = inMore ? _rows.AsSpan(sp) : [];
        ReadOnlySpan<byte> valP = inMore ? _rows.AsSpan(sr) : [];

        // Walk the union of both sides in KeyWithFlag order.
        int compare = !inMore ? +1 : !inLess ? -1
          : BPlusTree.CompareIgnoreLastByte(keyP, moreEnumerator.Current.KeyWithFlag);

        if (compare < 0) // entry only in set
        {
          Add(changed, by, new ChangeEntry(keyP, valP));
          inMore = ChangeSetFormat.TryReadEntry(_rows, ref at, out sp, out sr);
        }
        else // entry only in the changed entries, or on both sides
        {
          ChangeEntry left = moreEnumerator.Current;

          // A key present on both sides is reported only when its full key, flag byte included, or
          // its value differs; a key present only in the changed entries is always reported.
          if (compare > 0 || !keyP.SequenceEqual(left.KeyWithFlag) || !valP.SequenceEqual(left.Value))
            Add(changed, by, left);

          // The snapshot side advances only on an exact key match, keeping both cursors aligned
          // for the next comparison.
          if (compare == 0)
            inMore = ChangeSetFormat.TryReadEntry(_rows, ref at, out sp, out sr);

          inLess = moreEnumerator.MoveNext();
        }
      }

      return changed;
    }

    // Association add/remove entries whose field is in the outside set are skipped; an entry
    // for the same object as the last recorded one is not added again.
    private static void Add(List<(Guid ObjectId, Guid FieldId)> changed, FrozenSet<Guid> outside, ChangeEntry entry)
    {
      Guid field = entry.Kind == ChangeKind.ObjCreated || entry.Kind == ChangeKind.ObjDeleted ? Guid.Empty : entry.FldId;

      switch (entry.Kind)
      {
        case ChangeKind.AsoAdded:
        case ChangeKind.AsoRemoved:
          if (outside.Contains(field))
            return;
          break;
      }

      // Dedup checks only the last recorded pair, so entries for one object collapse only when
      // they arrive adjacent; this relies on the merge yielding keys in order.
      if (changed.Count > 0 && changed[^1].ObjectId == entry.ObjId)
        return;

      changed.Add((entry.ObjId, field));
    }

    private byte[] _rows = Array.Empty<byte>();
  }
}
