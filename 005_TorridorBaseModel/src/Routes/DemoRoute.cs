/*
 * Route record at path "demo", guarded by HasProjectConnection with the connection reason text.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

[RouteGuard(PathLayer.RouteGuards.HasProjectConnection, Reason = PathLayer.RouteGuards.NeedsConnectionReason)]
public sealed record DemoRoute : IRoute
{
	public static string Path => "demo";
}
