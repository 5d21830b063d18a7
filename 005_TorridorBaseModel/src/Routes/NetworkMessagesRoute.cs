/*
 * Route record at path "networkMessages", guarded by HasSignedIn and carrying the sign-in reason
 * text.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

[RouteGuard(PathLayer.RouteGuards.HasSignedIn, Reason = PathLayer.RouteGuards.NeedsSignInReason)]
public sealed record NetworkMessagesRoute : IRoute
{
	public static string Path => "networkMessages";
}
