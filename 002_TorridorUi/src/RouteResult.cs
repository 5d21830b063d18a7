using System;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Ui;

// What a panel factory returned: the panel to show, a link to redirect to, an object to wait for, or nothing.
public readonly struct RouteResult
{
    public IPanel? Panel { get; private init; }
    public string? Redirect { get; private init; }

    public Guid? WaitFor { get; private init; }

    public static RouteResult Show(IPanel panel) => new() { Panel = panel };
    public static RouteResult RedirectTo(IRoute route) => new() { Redirect = RouteLinks.Link(route) };
    public static RouteResult WaitForObject(Guid objId) => new() { WaitFor = objId };
    /// <summary>
    /// The default struct, with every member null.
    /// </summary>
    public static RouteResult NotHandled => default;
}
