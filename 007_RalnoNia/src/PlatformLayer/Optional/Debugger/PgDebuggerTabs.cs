/*
 * Exposes the tab registry behind DataPtr in a form that tolerates a null pointer. With no
 * registry, queries return zero, false, the default id or an empty name, and changes do nothing.
 * Add appends by inserting at the current count. Insert passes the caller's index on, and the
 * registry clamps it.
 */
namespace RalnoNia.PlatformLayer.Optional.Debugger;

public partial struct PgDebuggerTabs
{
	public unsafe long Count => DataPtr == null ? 0 : DataPtr->Records.Count;

	public unsafe PgDebuggerTabId Add(PgDebuggerTab tab)
	{
		return DataPtr == null ? default : DataPtr->Add(tab, DataPtr->Records.Count);
	}

	public unsafe PgDebuggerTabId Insert(long index, PgDebuggerTab tab)
	{
		return DataPtr == null ? default : DataPtr->Add(tab, index);
	}

	public unsafe bool Remove(PgDebuggerTabId id)
	{
		return DataPtr != null && DataPtr->Remove(id);
	}

	public unsafe bool Move(PgDebuggerTabId id, long index)
	{
		return DataPtr != null && DataPtr->Move(id, index);
	}

	public unsafe bool Open(PgDebuggerTabId id)
	{
		return DataPtr != null && DataPtr->Open(id);
	}

	public unsafe bool Close(PgDebuggerTabId id)
	{
		return DataPtr != null && DataPtr->Close(id);
	}

	public unsafe bool Focus(PgDebuggerTabId id)
	{
		return DataPtr != null && DataPtr->Focus(id);
	}

	public unsafe bool IsRegistered(PgDebuggerTabId id)
	{
		return DataPtr != null && DataPtr->FindIndex(id) >= 0;
	}

	public unsafe bool IsOpen(PgDebuggerTabId id)
	{
		PgDebuggerTabRecord* tab = DataPtr == null ? null : DataPtr->Find(id);
		return tab != null && tab->IsOpen;
	}

	public bool IsVisible(PgDebuggerTabId id)
	{
		return IsOpen(id) && IsFocused(id);
	}

	public unsafe bool IsFocused(PgDebuggerTabId id)
	{
		return DataPtr != null && DataPtr->FocusedId == id;
	}

	/// <summary>
	/// A negative or out-of-range index gives the default id instead of failing.
	/// </summary>
	public unsafe PgDebuggerTabId GetId(long index)
	{
		return DataPtr == null || index < 0 || index >= DataPtr->Records.Count ? default : DataPtr->Records[index].Id;
	}

	/// <summary>
	/// An unknown id gives an empty string; otherwise the stored name is turned into a managed
	/// string.
	/// </summary>
	public unsafe string GetName(PgDebuggerTabId id)
	{
		PgDebuggerTabRecord* tab = DataPtr == null ? null : DataPtr->Find(id);
		return tab == null ? "" : tab->Name.ToString();
	}
}
