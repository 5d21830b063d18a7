using Torridor.BaseModel.Routes;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using System;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>Maps URIs to the panels they open.</summary>
internal static class PanelUri {
	/// <summary>The URI of an object's detail panel, optionally focused on a specific field.</summary>
	public static string ObjectUri(Guid objId, Guid? focusField = null) {
		var uri = RouteLinks.Link(new ObjectRoute(objId));
		// The field id goes in as a query parameter, e.g. an object link followed by "?field=" and
		// the field Guid.
		return focusField is { } fieldId ? $"{uri}?field={fieldId}" : uri;
	}

	public static IPanel? PanelFromUri(string uri, ProjectScope projectScope) => PanelFromRoutes(projectScope.PluginScope.PanelRoutes, uri, projectScope);

	/// <summary>The pure URI to panel mapping, following redirects. Taking the route table as a parameter keeps this
	/// testable without a project.</summary>
	public static IPanel? PanelFromRoutes(PanelRoute[] routes, string uri, ProjectScope projectScope) {
		// A redirect target can itself redirect, so resolution walks the chain. The bound stops a
		// redirect cycle spinning forever.
		for (int step = 0; step < MaxRedirects; step++) {
			// Routes match against the path with parameters stripped; the original parameters are
			// reapplied to the found panel.
			string path = UriParameters.Strip(uri);
			string? next = null;
			foreach (var route in routes) {
				if (route.Route.Match(path) is { } parameters) {
					var resolved = route.Bind(parameters);
					if (resolved.Panel is { } found) {
						found.ApplyParameters(UriParameters.Of(uri));
						return found;
					}
					if (resolved.WaitFor is { } waitingId) {
						// The route needs an object not yet available, so a loading panel holds
						// the original URI to resolve later.
						return new ObjectLoadingPanel(waitingId, uri, projectScope);
					}
					if (resolved.Redirect is { } redirected) {
						// The original URI's parameters are carried onto the redirect target so
						// they survive the hop.
						next = UriParameters.Append(redirected, UriParameters.Of(uri));
						// The first matching route that redirects wins; later routes are not
						// consulted for this step.
						break;
					}
				}
			}
			// No route produced a redirect, so resolution ends with no panel.
			if (next == null) {
				return null;
			}
			uri = next;
		}
		// Reached only after MaxRedirects hops, which treats a long or cyclic chain as unresolved.
		return null;
	}

	/// <summary>Whether <paramref name="shownUri"/> is already showing as <paramref name="target"/> — by object and
	/// route kind when the target names an object, otherwise by path.</summary>
	public static bool Shows(PanelRoute[] routes, (RouteDeclaration Kind, Guid? ObjId, string Uri) target, string shownUri) {
		var shown = Target(routes, shownUri);
		if (target.ObjId is { } objId) {
			// AnyView on the target accepts the object shown under any route kind; otherwise the
			// kinds must be the same declaration instance.
			return shown.ObjId == objId && (target.Kind.AnyView || ReferenceEquals(shown.Kind, target.Kind));
		}
		// Path comparison ignores case, so URIs differing only in letter case count as the same
		// panel.
		return string.Equals(shown.Uri, target.Uri, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>Whether the route behind <paramref name="uri"/> is project-independent — a panel opened from one
	/// survives project switches. False when no route matches, so unknown URIs stay per-project.</summary>
	public static bool IsShared(PanelRoute[] routes, string uri) {
		string path = UriParameters.Strip(uri);
		foreach (var route in routes) {
			if (route.Route.Match(path) is not null) {
				// The first matching route decides, so route order in the table matters.
				return route.Shared;
			}
		}
		return false;
	}

	/// <summary>The route, the object and the stripped path behind a URI, shaped for <see cref="Shows"/>. When no
	/// route matches, the kind and the object are empty.</summary>
	public static (RouteDeclaration Kind, Guid? ObjId, string Uri) Target(PanelRoute[] routes, string uri) {
		string path = UriParameters.Strip(uri);
		foreach (var route in routes) {
			if (route.Route.Match(path) is { } parameters) {
				return (route.Route, route.Route.ObjectOf(parameters), path);
			}
		}
		// The kind is null here despite the non-nullable type; callers reading Kind must handle
		// that.
		return (null!, null, path);
	}

	/// <summary>Upper bound on a redirect chain — a cycle stops here instead of hanging.</summary>
	private const int MaxRedirects = 8;
}
