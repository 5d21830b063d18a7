using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Ui.Panels
{
    /// <summary>
    /// The panel for a `Dashboard` object: its own <see cref="DashboardPanel"/>.
    /// </summary>
    internal sealed class DashboardUi : EntityUi<Dashboard>
    {
        /// <summary>
        /// Routes to DashboardRoute, whose registered panel checks that the id is still a Dashboard
        /// before showing it.
        /// </summary>
        public override IRoute OpenRoute(Dashboard dashboard) => new DashboardRoute(dashboard.ObjId);
    }
}
