using System;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Client.PluginLifetime.Ui.Panels
{
    /// <summary>The route that creates a new object of the entity type <c>TypId</c>.</summary>
    internal sealed record CreateRoute([RouteType] Guid TypId) : IRoute
    {
        /// <summary>
        /// The path segment under which this route appears in links.
        /// </summary>
        public static string Path => "create";
    }
}
