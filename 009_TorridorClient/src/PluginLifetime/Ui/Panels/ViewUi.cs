/*
 * Connects View entities to the object UI: opening a view navigates to its ViewRoute, and creating
 * one runs ViewCreationFlow.
 */
using Torridor.Ui;
using Torridor.Ui.ObjectViews;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal sealed class ViewUi : EntityUi<View>
{
    public override IRoute OpenRoute(View view) => new ViewRoute(view.ObjId);
    public override CreationFlow[] CreationFlows() => [new ViewCreationFlow()];
}
