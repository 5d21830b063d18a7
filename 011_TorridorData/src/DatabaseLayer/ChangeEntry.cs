using System;
using System.Runtime.InteropServices;

namespace Torridor.Data.DatabaseLayer;

// A decoded view of one entry in a persisted change set. The key carries a trailing `delete`
// flag byte; the value carries the entry's record payload.
//
// Key layouts (without the flag byte):
//   - `[ObjId: 16]` (16 bytes)
//   - `[ObjId: 16][FldId: 16]` (32 bytes)
//   - `[ObjId: 16][FldId: 16][OtherObjId: 16][OtherFldId: 16]` (64 bytes)
internal readonly ref partial struct ChangeEntry
{
	public const int ObjKeyLength = 16;
	public const int ValKeyLength = 32;
	public const int AsoKeyLength = 64;

	public readonly ReadOnlySpan<byte> KeyWithFlag;
	public readonly ReadOnlySpan<byte> Value;

	public ChangeEntry(ReadOnlySpan<byte> keyWithFlag, ReadOnlySpan<byte> value)
	{
		KeyWithFlag = keyWithFlag;
		Value = value;
	}

	// Whether `keyWithFlag` is a recognised change-set entry shape — a 16-byte, 32-byte, or
	// 64-byte key followed by the flag byte.
	public static bool IsWellFormed(ReadOnlySpan<byte> keyWithFlag) =>
		keyWithFlag.Length - 1 is ObjKeyLength or ValKeyLength or AsoKeyLength;

	// The key without the trailing delete flag byte.
	public ReadOnlySpan<byte> Key => KeyWithFlag[..^1];

	/// <summary>
	/// Any flag value other than 1 counts as not deleted.
	/// </summary>
	public bool IsDelete => KeyWithFlag[^1] == 1;

	public Guid ObjId => MemoryMarshal.Read<Guid>(KeyWithFlag);
	/// <summary>
	/// Valid only for 33- and 65-byte keys; a 17-byte object-only key has no field id.
	/// </summary>
	public Guid FldId => MemoryMarshal.Read<Guid>(KeyWithFlag[ObjKeyLength..]);

	// The other end's `ObjId` — present for association entries.
	public Guid OtherObjId => MemoryMarshal.Read<Guid>(KeyWithFlag[ValKeyLength..]);

	// The other end's `FldId` — present for association entries.
	public Guid OtherFldId => MemoryMarshal.Read<Guid>(KeyWithFlag[(ValKeyLength + ObjKeyLength)..]);

	// The `TypId` a newly created object was created under — only meaningful when `Kind` is
	// `Created`; `Guid.Empty` for every other kind.
	public Guid CreatedTypId => Kind == ChangeKind.Created ? ObjTypId : Guid.Empty;
}

// Iterates the entries of one persisted change set, skipping keys that are not well formed.
internal readonly struct ChangeSetEntries
{
	private readonly BPlusTree _changeSet;

	public ChangeSetEntries(BPlusTree changeSet) => _changeSet = changeSet;

	public Enumerator GetEnumerator() => new(_changeSet?.CreateCursor());

	public struct Enumerator
	{
		private BPlusTree.Cursor _cursor;
		private bool _started;

		public Enumerator(BPlusTree.Cursor cursor)
		{
			_cursor = cursor;
			_started = false;
		}

		public ChangeEntry Current
		{
			get
			{
				var current = _cursor.GetCurrent();
				return new(current.Key, current.Value);
			}
		}

		public bool MoveNext()
		{
			// A null change set gives a null cursor, which yields an empty sequence.
			if (_cursor is null)
				return false;

			while (true)
			{
				if (_started)
				{
					if (_cursor.Next().ResultCode != LightningDB.MDBResultCode.Success)
						return false;
				}
				else
				{
					_started = true;
					// An empty key sorts before every other key, so this places the cursor on the
					// first entry.
					if (_cursor.SetRange([]) != LightningDB.MDBResultCode.Success)
						return false;
				}

				// Malformed keys are passed over, so `Current` only ever sees 17-, 33- or 65-byte
				// keys.
				if (ChangeEntry.IsWellFormed(_cursor.GetCurrent().Key))
					return true;
			}
		}
	}
}

// The `ObjId`s a change set touched, each reported once (entries are sorted by `ObjId`).
// When `endsOutside` is given, association add/remove entries whose `FldId` is in that set
// are skipped.
internal readonly struct ChangedObjIds
{
	private readonly System.Collections.Frozen.FrozenSet<Guid> _endsOutside;
	private readonly BPlusTree _changeSet;

	// `endsOutside` is the set of field ids whose association entries are not reported;
	// `null` to report every entry's `ObjId`.
	public ChangedObjIds(
		BPlusTree changeSet,
		System.Collections.Frozen.FrozenSet<Guid> endsOutside = null)
	{
		_changeSet = changeSet;
		_endsOutside = endsOutside;
	}

	public Enumerator GetEnumerator() => new(new ChangeSetEntries(_changeSet).GetEnumerator(), _endsOutside);

	public struct Enumerator
	{
		private readonly System.Collections.Frozen.FrozenSet<Guid> _endsOutside;
		private ChangeSetEntries.Enumerator _entries;
		private bool _any;

		public Enumerator(
			ChangeSetEntries.Enumerator entries,
			System.Collections.Frozen.FrozenSet<Guid> endsOutside)
		{
			_endsOutside = endsOutside;
			_entries = entries;
			_any = false;
			Current = default;
		}

		public Guid Current { readonly get; private set; }

		public bool MoveNext()
		{
			while (_entries.MoveNext())
			{
				var entry = _entries.Current;
				var objId = entry.ObjId;
				// Entries arrive sorted by ObjId, so only consecutive repeats are dropped. `_any`
				// keeps a first ObjId equal to Guid.Empty from being mistaken for a repeat of the
				// default `Current`.
				if (_any && objId == Current)
					continue;

				// Association add/remove entries on a field in `endsOutside` are not reported.
				if (_endsOutside is not null)
				{
					var kind = entry.Kind;
					if ((kind == ChangeKind.AsoAdded || kind == ChangeKind.AsoRemoved)
						&& _endsOutside.Contains(entry.FldId))
						continue;
				}

				// A skipped association entry leaves `Current` unchanged, so a later entry of the
				// same object is still reported once.
				_any = true;
				Current = objId;
				return true;
			}

			return false;
		}
	}
}

// One object id reported by `ChangedObjIds`; it reads as, and converts from, the plain `Guid`.
internal readonly record struct ChangedObjId(Guid ObjId)
{
	public static implicit operator Guid(ChangedObjId id) => id.ObjId;
	public static implicit operator ChangedObjId(Guid objId) => new(objId);
}
