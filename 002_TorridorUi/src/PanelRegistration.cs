using System;
using System.Collections.Generic;
using System.Linq;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Ui;

// Panel factories are registered by the assembly that owns the panel.
internal readonly record struct PanelRegistration(string Template, bool Shared,
    Func<(string Name, string Value)[], RouteResult> Bind);

internal readonly record struct PanelRoute(RouteDeclaration Route, bool Shared,
    Func<(string Name, string Value)[], RouteResult> Bind)
{
    // Declared by shared code, bound by client code: match them up, default a client
    // panel's route from its template, and reject conflicting routes and shared panels
    // whose route is not declared.
    public static PanelRoute[] Join(
        IReadOnlyList<RouteDeclaration> declared,
        IReadOnlyList<PanelRegistration> registered
    )
    {
        // A shared registration maps to null here, so defaults stays index-aligned with registered
        // and each client panel keeps its own default route.
        var defaults = registered
            .Select(x => x.Shared ? null : RouteDeclaration.Client(x.Template))
            .ToArray();
        var all = declared.Concat(defaults.OfType<RouteDeclaration>()).ToList();
        // All routes are checked together, so a client route clashing with a shared one fails
        // before any panel is joined.
        if (RouteDeclaration.Conflict(all) is { } conflict)
            throw new InvalidOperationException(conflict);

        var joined = new PanelRoute[registered.Count];
        for (var i = 0; i < registered.Count; i++)
        {
            var registration = registered[i];
            // A client panel always takes its default route; a shared one must match a declared
            // template exactly, or joining throws.
            var route =
                defaults[i] ??
                declared.FirstOrDefault(x => x.Template == registration.Template) ??
                throw new InvalidOperationException(
                    $"Route '{registration.Template}' has a panel but is not declared in shared code (RegisterRoute).");
            joined[i] = new PanelRoute(route, registration.Shared, registration.Bind);
        }
        return joined;
    }
}
