using RalnoNia;
using System;
using System.Collections.Generic;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.PluginInterfaces;
using Torridor.BaseModel.Routes;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.Client.PluginLifetime.Ui.Panels
{
    /// <summary>A `Dashboard` object's panel: its widget grid, stored as the object's `JsonData`; see
    /// <see cref="BlockLayoutView"/>.</summary>
    internal sealed class DashboardPanel : IPanel, ILayoutSource, IDisposable
    {
        private readonly Guid _dashboardId;
        private readonly string _link;
        private readonly ProjectScope _projectScope;
        private readonly BlockLayoutView _layout;

        public DashboardPanel(Guid dashboardId, ProjectScope projectScope)
        {
            _dashboardId = dashboardId;
            _link = RouteLinks.Link(new DashboardRoute(dashboardId));
            _projectScope = projectScope;
            // The widget grid, with no entity as its context.
            _layout = new BlockLayoutView(null, projectScope, projectScope.Session, this);
        }

        /// <summary>
        /// Looked up again on every access so the panel follows the object being deleted, losing
        /// access or recompacting.
        /// </summary>
        private ObjLookup<Dashboard> Dashboard => _projectScope.Session.LookupObj<Dashboard>(_dashboardId);

        // IPanel
        public string GetTitle()
        {
            var dashLookup = Dashboard;
            if (dashLookup.Presence == ObjPresence.Present) return dashLookup.Value.Name;
            return Absent(dashLookup.Presence);
        }
        public string GetIcon() => Icons.Layout;
        public string GetUri() => _link;

        /// <summary>
        /// The widget grid under a header row: Edit layout, or while editing the column switch with
        /// Cancel and Done. The layout is shared by everyone, so the edit scope says so.
        /// </summary>
        public void DrawGui(Gui gui, bool focused)
        {
            using var margin = gui.Node(Size.Expand()).Padding(10).Enter();
            if (Dashboard is not { Presence: ObjPresence.Present })
            {
                gui.DrawText(Absent(Dashboard.Presence));
                return;
            }

            using (gui.Node().Width(Size.Expand()).FlowX().Gap(8).ContentAlignY().Enter())
            {
                gui.Node().Width(Size.Expand());
                // Mode changes run after the frame, so edit controls are not drawn half-way through one.
                if (_layout.IsEditMode)
                {
                    _layout.DrawEditHeader(gui, UiText.EditingLayoutForEveryone);
                    if (gui.Button(UiText.Cancel))
                        _projectScope.ManagedGui.RunAfterFrame(_layout.CancelEdit);
                    if (gui.Button(UiText.Done, primary: true))
                        _projectScope.ManagedGui.RunAfterFrame(_layout.CommitLayout);
                }
                else if (gui.Button(UiText.EditLayout, icon: Icons.Edit))
                    _projectScope.ManagedGui.RunAfterFrame(EditNow);
            }

            _layout.Draw(gui);
        }

        // ILayoutSource -- the widget grid is the model object's `JsonData`.
        public string Json => Dashboard is { Presence: ObjPresence.Present } lookup ? lookup.Value.JsonData : "";
        /// <summary>
        /// The session version lets the layout view notice when the stored JSON may have changed.
        /// </summary>
        public int Version => _projectScope.Session.Version;
        public List<LayoutData> Generated() => [];
        public void Store(string json)
        {
            // Edits made after the dashboard has gone are dropped rather than written to a missing
            // object.
            if (Dashboard is not { Presence: ObjPresence.Present, Value: var dashboard }) return;
            dashboard.JsonData = json;
            // Layout edits are saved at once instead of waiting for the autosave interval.
            _projectScope.Autosaver.SaveNow();
        }

        // IDisposable
        public void Dispose() => _layout.Dispose();

        /// <summary>
        /// Any other absence, including plain deletion, shows as deleted.
        /// </summary>
        private static string Absent(ObjPresence presence) => (string)(presence switch
        {
            ObjPresence.IllegalReference => UiText.NoAccessToDashboard,
            ObjPresence.Recompacting => UiText.LoadingEllipsis,
            _ => UiText.DashboardDeleted
        });

        private void EditNow()
        {
            _layout.EnterEditMode(null);
        }
    }
}
