/*
 * Passes the context's allocator and its scope-id counter, by reference, to Table.Create, so each
 * new table can advance the shared counter.
 */
using System.Numerics;
using RalnoNia.Memory;

namespace RalnoNia.PlatformLayer.Optional.Debugger;

public partial struct DebuggerCreateContext
{
	public Table CreateTable()
	{
		return Table.Create(Allocator, ref NextTableScopeId);
	}
}
