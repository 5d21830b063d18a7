/*
 * Route record at path "icons", guarded by the IsDebugBuild route guard with its reason.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Routes;

[RouteGuard(PathLayer.RouteGuards.IsDebugBuild, Reason = PathLayer.RouteGuards.NeedsDebugBuildReason)]
public sealed record IconGalleryRoute : IRoute
{
	public static string Path => "icons";
}
