using System.Runtime.InteropServices;

namespace Torridor.Data.DatabaseLayer;

internal readonly ref partial struct ChangeEntry
{
	// What the entry records, from its key's shape and flag: an object row is created or deleted, a
	// field row changed (written or deleted), an association row added or removed.
	public ChangeKind Kind => (KeyWithFlag.Length - 1, IsDelete) switch
	{
		(ObjKeyLength, false) => ChangeKind.ObjCreated,
		(ObjKeyLength, true) => ChangeKind.ObjDeleted,
		(AsoKeyLength, false) => ChangeKind.AsoAdded,
		(AsoKeyLength, true) => ChangeKind.AsoRemoved,
		_ => ChangeKind.FldChanged,
	};

	// The type an object row names — a deleted row keeps the value it had, so deletions name it too;
	// `Guid.Empty` for field and association entries.
	public Guid ObjTypId => KeyWithFlag.Length - 1 == ObjKeyLength && Value.Length >= 17
		? MemoryMarshal.Read<ObjValue>(Value).TypId
		: Guid.Empty;
}
