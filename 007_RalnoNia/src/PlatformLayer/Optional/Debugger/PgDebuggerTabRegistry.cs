/*
 * Keeps the debugger's ordered list of tabs and the id of the focused tab. Each record holds an
 * id, allocator-owned name and shortcut strings, an icon, and either a built-in kind or a caller's
 * draw callback with user data. Create registers the built-in tabs and focuses Layout. Callers
 * then add, move, open, close and focus tabs by id. When Remove or Close hits the focused tab,
 * focus falls back to the first open tab, or to the default id if none is open.
 */
using System;
using RalnoNia.Internal;
using RalnoNia.Memory;

namespace RalnoNia.PlatformLayer.Optional.Debugger;

public partial struct PgDebuggerTabRegistry : IDisposable
{
	public static PgDebuggerTabRegistry Create(AllocationContext allocator)
	{
		// Tabs added later take ids counting up from 14; built-in tabs carry the fixed ids passed
		// to AddBuiltIn.
		PgDebuggerTabRegistry registry = new PgDebuggerTabRegistry
		{
			Allocator = allocator,
			Records = ArenaList<PgDebuggerTabRecord>.Create(allocator, 16),
			NextId = 14,
		};
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Layout, "Layout Debugger", "Ctrl+1", DebuggerIcon.List, PgDebuggerBuiltInTab.Layout);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Profiler, "Profiler", "Ctrl+2", DebuggerIcon.ChartArea, PgDebuggerBuiltInTab.Profiler);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.FrameOutput, "Frame Debugger", "", DebuggerIcon.Shapes, PgDebuggerBuiltInTab.FrameOutput);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Input, "Input Debugger", "Ctrl+3", DebuggerIcon.Mouse, PgDebuggerBuiltInTab.Input);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Interactables, "Interactable Debugger", "Ctrl+4", DebuggerIcon.Cursor, PgDebuggerBuiltInTab.Interactables);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Text, "Text Debugger", "Ctrl+5", DebuggerIcon.Font, PgDebuggerBuiltInTab.Text);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Pass, "Pass Debugger", "Ctrl+6", DebuggerIcon.ArrowsUpDown, PgDebuggerBuiltInTab.Pass);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.DataScopes, "Data Scopes", "Ctrl+Shift+7", DebuggerIcon.Database, PgDebuggerBuiltInTab.DataScopes);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Issues, "Issues", "Ctrl+7", DebuggerIcon.List, PgDebuggerBuiltInTab.Issues);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Memory, "Memory", "Ctrl+8", DebuggerIcon.Database, PgDebuggerBuiltInTab.Memory);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Resources, "Resources", "Ctrl+9", DebuggerIcon.Shapes, PgDebuggerBuiltInTab.Resources);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.State, "State", "Ctrl+Shift+8", DebuggerIcon.List, PgDebuggerBuiltInTab.State);
		registry.AddBuiltIn(PgDebuggerBuiltInTabs.Config, "GUI Config", "Ctrl+0", DebuggerIcon.Gear, PgDebuggerBuiltInTab.Config);
		registry.FocusedId = PgDebuggerBuiltInTabs.Layout;
		return registry;
	}

	public void Dispose()
	{
		// The strings are allocated apart from the list, so each record's strings are freed before
		// the list itself goes.
		for (long i = 0; i < Records.Count; i++)
		{
			Records[i].Name.FreeMemory(Allocator);
			Records[i].Shortcut.FreeMemory(Allocator);
		}

		Records.Dispose();
		// Resetting to default drops the allocator and the list, so this copy reaches no freed
		// storage.
		this = default;
	}

	/// <summary>
	/// A blank name or a missing draw callback returns the default id. The index is clamped to
	/// 0..Count, so -3 inserts first and 99 with 13 records appends at 13. A None icon becomes
	/// List, no shortcut is stored, and the new tab takes focus only when nothing is focused.
	/// </summary>
	public unsafe PgDebuggerTabId Add(PgDebuggerTab tab, long index)
	{
		if (string.IsNullOrWhiteSpace(tab.Name) || tab.Draw == null)
		{
			return default;
		}

		if (index < 0)
		{
			index = 0;
		}
		if (index > Records.Count)
		{
			index = Records.Count;
		}

		// NextId only grows, so Add never hands out the same id twice.
		PgDebuggerTabId id = new PgDebuggerTabId(NextId++);
		Records.Insert(index, new PgDebuggerTabRecord
		{
			Id = id,
			Name = PgString.Allocate(tab.Name, Allocator),
			Icon = tab.Icon == DebuggerIcon.None ? DebuggerIcon.List : tab.Icon,
			Draw = tab.Draw,
			UserData = tab.UserData,
			IsOpen = true,
		});

		if (!FocusedId.IsValid())
		{
			FocusedId = id;
		}

		return id;
	}

	public bool Remove(PgDebuggerTabId id)
	{
		long index = FindIndex(id);
		if (index < 0)
		{
			return false;
		}

		// The strings are freed before RemoveAt, which discards the record that holds their
		// pointers.
		Records[index].Name.FreeMemory(Allocator);
		Records[index].Shortcut.FreeMemory(Allocator);
		Records.RemoveAt(index);
		if (FocusedId == id)
		{
			FocusFirstOpen();
		}
		return true;
	}

	/// <summary>
	/// Clamps newIndex to 0..Count-1, shifts the records in between by one, then writes the moved
	/// record into the gap. For A B C D, moving A to 2 copies B to 0 and C to 1, then writes A at
	/// 2, giving B C A D.
	/// </summary>
	public bool Move(PgDebuggerTabId id, long newIndex)
	{
		long index = FindIndex(id);
		if (index < 0)
		{
			return false;
		}
		if (newIndex < 0)
		{
			newIndex = 0;
		}
		if (newIndex >= Records.Count)
		{
			newIndex = Records.Count - 1;
		}
		if (newIndex == index)
		{
			return true;
		}

		PgDebuggerTabRecord tab = Records[index];
		if (newIndex < index)
		{
			for (long i = index; i > newIndex; i--)
			{
				Records[i] = Records[i - 1];
			}
		}
		else
		{
			for (long i = index; i < newIndex; i++)
			{
				Records[i] = Records[i + 1];
			}
		}
		Records[newIndex] = tab;
		return true;
	}

	public unsafe bool Open(PgDebuggerTabId id)
	{
		PgDebuggerTabRecord* tab = Find(id);
		if (tab == null)
		{
			return false;
		}

		tab->IsOpen = true;
		if (!FocusedId.IsValid())
		{
			FocusedId = id;
		}
		return true;
	}

	public unsafe bool Close(PgDebuggerTabId id)
	{
		PgDebuggerTabRecord* tab = Find(id);
		if (tab == null)
		{
			return false;
		}

		// IsOpen is cleared before FocusFirstOpen runs, so a focused tab that is being closed
		// can't pick itself again.
		tab->IsOpen = false;
		if (FocusedId == id)
		{
			FocusFirstOpen();
		}
		return true;
	}

	public unsafe bool Focus(PgDebuggerTabId id)
	{
		PgDebuggerTabRecord* tab = Find(id);
		// Closed tabs are refused here, which keeps focus on an open tab.
		if (tab == null || !tab->IsOpen)
		{
			return false;
		}

		FocusedId = id;
		return true;
	}

	public unsafe PgDebuggerTabRecord* Find(PgDebuggerTabId id)
	{
		long index = FindIndex(id);
		return index >= 0 ? Records.GetPtr(index) : null;
	}

	/// <summary>
	/// This is a linear scan in display order; an invalid id returns -1 without scanning.
	/// </summary>
	public long FindIndex(PgDebuggerTabId id)
	{
		if (!id.IsValid())
		{
			return -1;
		}

		for (long i = 0; i < Records.Count; i++)
		{
			if (Records[i].Id == id)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Records are appended in call order, so Create's call order becomes the first tab order;
	/// built-in records get a shortcut and a BuiltIn kind but no draw callback.
	/// </summary>
	private unsafe void AddBuiltIn(
		PgDebuggerTabId id,
		string name,
		string shortcut,
		DebuggerIcon icon,
		PgDebuggerBuiltInTab builtIn)
	{
		Records.Add(new PgDebuggerTabRecord
		{
			Id = id,
			Name = PgString.Allocate(name, Allocator),
			Shortcut = PgString.Allocate(shortcut, Allocator),
			Icon = icon,
			BuiltIn = builtIn,
			IsOpen = true,
		});
	}

	private void FocusFirstOpen()
	{
		// Focus is cleared first so that it ends as the default id when no tab is open; otherwise
		// the earliest open tab in list order wins.
		FocusedId = default;
		for (long i = 0; i < Records.Count; i++)
		{
			if (Records[i].IsOpen)
			{
				FocusedId = Records[i].Id;
				return;
			}
		}
	}
}
