/*
 * Route record at path "import", guarded by HasProjectConnection with the shared connection reason
 * text.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

[RouteGuard(PathLayer.RouteGuards.HasProjectConnection, Reason = PathLayer.RouteGuards.NeedsConnectionReason)]
public sealed record ImportDumpRoute : IRoute
{
	public static string Path => "import";
}
