using RalnoNia.Internal;

namespace Torridor.Ui;

/// <summary>
/// Wraps a pointer to an engine data scope.
/// </summary>
public readonly struct DataScopeHandle
{
	/// <summary>
	/// The struct does not own the scope; nothing here frees it.
	/// </summary>
	public readonly unsafe DataScope* Scope;

	public unsafe DataScopeHandle(DataScope* scope)
	{
		Scope = scope;
	}
}
