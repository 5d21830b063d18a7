/*
 * Route record at path "newtab", guarded by HasUiState with the UI-state reason text.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

[RouteGuard(PathLayer.RouteGuards.HasUiState, Reason = PathLayer.RouteGuards.NeedsUiStateReason)]
public sealed record NewTabRoute : IRoute
{
	public static string Path => "newtab";
}
