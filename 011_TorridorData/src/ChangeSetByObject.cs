using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;

using Data = Torridor.Data;

namespace Torridor.Data;

/// <summary>
/// Change-set analysis at object granularity: where each object's entries sit inside a container's
/// data (for per-target hide filtering) and which types/fields the whole container writes (for
/// subscription matching). Pure data logic with no network or service dependencies.
/// </summary>
internal static class ChangeSetByObject
{
   /// <summary>
   /// One object's entries within a container's data. The entries of an object are expected to be
   /// contiguous in a change-set, so each object in the container occupies one such range.
   /// </summary>
   public struct Entry
   {
      public Guid objId;
      /// <summary>Start of the object's entries within the container data, in bytes.</summary>
      public int changeSetStart;
      /// <summary>Total length of the object's entries within the container data, in bytes.</summary>
      public int changeSetLength;
      public Guid CreatedTypId;
      }

   /// <summary>
   /// Parse a container's data into one <see cref="Entry"/> per object, in container order.
   /// Stops at the first malformed entry.
   /// </summary>
   public static Entry[] Parse (NetworkChangeSetContainer container)
   {
      byte[] data = container.Data;
      List<Entry> result = new List<Entry>();
      int position = 0;
      int lastEnd = 0;

      while (position < data.Length)
      {
         int start = position;

         // Framing failure ends parsing; the objects found so far are still returned, with lengths
         // that end at lastEnd.
         if (!ChangeSetFormat.TryReadEntry(data, ref position, out Range key, out Range value))
            break;

         // A malformed key also ends parsing here, whereas Written skips such entries and keeps
         // going.
         if (!ChangeEntry.IsWellFormed(data.AsSpan(key)))
            break;

         ChangeEntry entry = new ChangeEntry(data.AsSpan(key), data.AsSpan(value));
         Guid objId = entry.ObjId;

         // A new range opens only when the object differs from the previous entry's, so an object
         // whose entries are not contiguous gets more than one Entry.
         if (result.Count == 0 || result[result.Count - 1].objId != objId)
         {
            if (result.Count > 0)
            {
               Entry last = result[result.Count - 1];
               // The previous range ends where this entry starts, so it covers every byte of its
               // entries.
               last.changeSetLength = start - last.changeSetStart;
               result[result.Count - 1] = last;
               }

            result.Add(new Entry { objId = objId, changeSetStart = start });
            }

         // If several entries of one range carry a created type, the last one wins.
         if (entry.CreatedTypId != Guid.Empty)
         {
            Entry current = result[result.Count - 1];
            current.CreatedTypId = entry.CreatedTypId;
            result[result.Count - 1] = current;
            }
         // Marks the end of the last accepted entry, so bytes after a malformed entry are not
         // counted.
         lastEnd = position;
         }

      if (result.Count > 0)
      {
         Entry last = result[result.Count - 1];
         // Example: entries at 0..10 and 10..25 for one object give changeSetStart 0 and length
         // 25.
         last.changeSetLength = lastEnd - last.changeSetStart;
         result[result.Count - 1] = last;
         }

      return result.ToArray();
      }

   /// <summary>
   /// The data footprint of a container: the field ids and type ids it writes, for matching against
   /// subscriptions — a dirty field or created/deleted object of a known type. Created or deleted
   /// objects without a type id contribute nothing. Set membership changes contribute both fields —
   /// member additions and removals can both resolve subscription patterns.
   /// Skips malformed entries and stops where the framing can no longer be read.
   /// </summary>
   public static Querying.DataFootprint Written (NetworkChangeSetContainer container)
   {
      Querying.DataFootprint result = new Querying.DataFootprint(new HashSet<Guid>(), new HashSet<Guid>());
      byte[] data = container.Data;
      int position = 0;

      while (ChangeSetFormat.TryReadEntry(data, ref position, out Range key, out Range value))
      {
         // Position has already moved past this entry, so skipping it resumes at the next one.
         if (!ChangeEntry.IsWellFormed(data.AsSpan(key)))
            continue;

         ChangeEntry entry = new ChangeEntry(data.AsSpan(key), data.AsSpan(value));

         switch (entry.Kind)
         {
            case ChangeKind.ObjCreated:
            case ChangeKind.ObjDeleted:
               if (entry.ObjTypId != Guid.Empty)
                  result.Types.Add(entry.ObjTypId);
               break;
            case ChangeKind.FldChanged:
               result.Fields.Add(entry.FldId);
               break;
            case ChangeKind.AsoAdded:
            case ChangeKind.AsoRemoved:
               // Both sides of the association are recorded.
               result.Fields.Add(entry.FldId);
               result.Fields.Add(entry.OtherFldId);
               break;
            }
         }

      return result;
      }

   /// <summary>
   /// The container's data with every entry of the given fields removed, as a new container; the
   /// same instance when nothing matches. Only entries whose key is 64 bytes plus the trailing flag
   /// byte are matched, by the field id at offset 16; all other entries are kept.
   /// </summary>
   public static NetworkChangeSetContainer WithoutFields (NetworkChangeSetContainer container, FrozenSet<Guid> fieldIds)
   {
      if (fieldIds.Count == 0)
         return container;

      byte[] data = container.Data;
      // Sized to the whole input, because filtering can only shrink it.
      byte[] result = new byte[data.Length];
      int written = 0;
      int position = 0;

      while (position < data.Length)
      {
         int start = position;

         // On a framing failure the unread tail is left out, so the lengths differ and a new
         // container is returned.
         if (!ChangeSetFormat.TryReadEntry(data, ref position, out Range key, out _))
            break;

         Span<byte> keyBytes = data.AsSpan(key);
         // Matches 65-byte keys only and reads the field id from bytes 16 to 31 in machine byte
         // order.
         if (keyBytes.Length - 1 != 64 || !fieldIds.Contains(MemoryMarshal.Read<Guid>(keyBytes.Slice(16))))
         {
            data.AsSpan(start, position - start).CopyTo(result.AsSpan(written));
            written += position - start;
            }
         }

      // Equal lengths mean every entry was copied, so the original instance is returned.
      return written != data.Length ? new NetworkChangeSetContainer { Data = result[..written] } : container;
      }

   /// <summary>
   /// Build a copy of <paramref name="container"/> carrying only the entries of objects for which
   /// <paramref name="knowsObject"/> returns true. Entries that <see cref="HiddenReferences.Hides"/>
   /// reports as hidden for <paramref name="reader"/> under <paramref name="model"/> are dropped too.
   /// The result is a fresh array. <see cref="NetworkChangeSetContainer.Empty"/> is returned when
   /// nothing matches.
   /// </summary>
   public static NetworkChangeSetContainer BuildFor (NetworkChangeSetContainer container, Entry[] objs, Func<Guid, bool> knowsObject, Data.DatabaseLayer.IAccess reader, Data.Model.ModelCollection model)
   {
      if (objs.Length == 0)
         return NetworkChangeSetContainer.Empty;

      // The first pass sizes the buffer. knowsObject is called again below and must give the same
      // answer both times.
      int total = 0;
      foreach (Entry entry in objs)
         if (knowsObject(entry.objId))
            total += entry.changeSetLength;

      if (total == 0)
         return NetworkChangeSetContainer.Empty;

      byte[] result = new byte[total];
      int written = 0;

      foreach (Entry entry in objs)
         if (knowsObject(entry.objId))
         {
            int position = entry.changeSetStart;
            // Relies on objs having been parsed from this same container.
            int end = entry.changeSetStart + entry.changeSetLength;

            while (position < end)
            {
               int start = position;
               if (!ChangeSetFormat.TryReadEntry(container.Data, ref position, out Range key, out Range value))
                  break;

               Span<byte> bytes = container.Data.AsSpan(key);
               // The last key byte is a flag passed separately; the rest is the key without it.
               if (!HiddenReferences.Hides(reader, model, bytes[..^1], bytes[^1] != 0))
               {
                  Span<byte> source = container.Data.AsSpan(start, position - start);

                  source.CopyTo(result.AsSpan(written));
                  written += position - start;
                  }
               }
            }

      if (written == 0)
         return NetworkChangeSetContainer.Empty;

      return new NetworkChangeSetContainer
         {
         Data = written == total ? result : result[..written]
         };
      }
   }
