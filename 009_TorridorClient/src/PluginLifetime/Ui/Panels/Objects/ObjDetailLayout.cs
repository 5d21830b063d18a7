using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text.Json.Nodes;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Client.ProjectLifetime;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

/// <summary>
/// Object detail: a header with a breadcrumb strip (each crumb opens on click), the
/// identity row and the dates, then the object's block layout via the
/// <see cref="BlockLayoutView"/> companion. In edit mode the header actions switch to
/// the shared <see cref="BlockLayoutView.DrawEditHeader"/> editing header.
/// </summary>
internal partial class ObjDetailLayout : IDisposable
{
    private static readonly CommandContext HeaderContext = new() { Pins = BaseModelSettings.ObjectHeaderPins };

    private readonly RootEntity _rootEntity;
    private readonly ProjectScope _projectScope;
    private readonly DbSession _dbSession;
    private readonly ObjectLayoutSource _source;
    private readonly BlockLayoutView _view;
    private readonly string _editScope;
    /// <summary>
    /// Stays null until the server answers with a non-empty chain, and the strip draws nothing
    /// while it is null.
    /// </summary>
    public Guid[]? _breadcrumbs;

    public ObjDetailLayout(RootEntity rootEntity, ProjectScope projectScope, DbSession dbSession)
    {
        _rootEntity = rootEntity;
        _projectScope = projectScope;
        _dbSession = dbSession;
        EntityDefinition entity = rootEntity.GetEntityDefinition();
        _source = new ObjectLayoutSource(projectScope, entity,
            projectScope.LayoutManager.GetLayout(entity, ObjectLayout.KindEnum.Detail));
        _view = new BlockLayoutView(rootEntity, projectScope, dbSession, _source);
        _editScope = UiText.EditingLayoutForEvery(entity.Label);
        // The breadcrumb chain comes from the server; until it lands the strip simply
        // stays empty.
        projectScope.PluginScope.Context.RunAsync(async () =>
        {
            Guid[] breadcrumbs = await projectScope.ServerProcedures.GetBreadcrumbsForObj(rootEntity.ObjId);
            // An empty answer leaves the field null, so an empty chain is never drawn as just the
            // home icon.
            if (breadcrumbs.Length > 0) _breadcrumbs = breadcrumbs;
        });
    }

    /// <summary>Persists the layout and queues the project save.</summary>
    private void SaveLayout()
    {
        // Commits first so the autosave picks up the new layout JSON.
        _view.CommitLayout();
        _projectScope.Autosaver.SaveNow();
    }

    public void Dispose() => _view.Dispose();

    /// <summary>Draws the header then the layout canvas, filling the panel.</summary>
    public void Draw(Gui gui)
    {
        DrawHeader(gui);
        _view.Draw(gui);
    }

    /// <summary>The panel header: breadcrumbs up top, the identity row and the dates below.</summary>
    private void DrawHeader(Gui gui)
    {
        using EnteredLayoutNodeScope _ = gui.Node().Name("object-header").Width(Size.Expand()).Enter();
        // Raised z-index and blocked propagation keep clicks on the header from reaching the
        // canvas drawn beneath it.
        gui.SetZIndex(gui.State.ZIndex + 250);
        gui.CurrentNode.GetInteractable().PreventInputPropagation();
        DrawBreadcrumbRow(gui);
        DrawIdentityRow(gui);
        DrawMetaRow(gui);
    }

    /// <summary>The breadcrumb trail, every crumb opening that object's detail.</summary>
    private void DrawBreadcrumbRow(Gui gui)
    {
        using EnteredLayoutNodeScope _ = gui.Node().Height(25)
            .Width(Size.Expand())
            .PaddingX(16)
            .FlowX()
            .ContentAlignY()
            .Enter();
        if (_breadcrumbs is null) return;
        gui.SetTextSize(12f);
        gui.SetTextColor(Colors.TextMuted);
        // The trail opens at the home icon; each crumb follows, separated by chevrons.
        Icons.DrawIcon(gui, Icons.Home, 12f);
        foreach (Guid oid in _breadcrumbs)
        {
            ObjLookup<RootEntity> lookup = _dbSession.LookupObj<RootEntity>(oid);
            // A crumb whose object is gone is skipped along with its separator.
            if (lookup.Presence == ObjPresence.Missing) continue; // concurrently deleted
            if (lookup.Presence == ObjPresence.Hidden)
            {
                // Hidden objects still take a slot in the trail so its depth stays visible.
                NoAccessChip.Draw(gui);
                DrawCrumbSeparator(gui);
                continue;
            }

            RootEntity entity = lookup.Value;
            using (gui.Node().Padding(5, 3).Enter())
            {
                Interactable crumb = gui.CurrentNode.GetInteractable();
                if (crumb.OnHover()) gui.DrawSdBackgroundRect(5f).SolidColor(Colors.SurfaceHover);
                // Only present objects open on click; any other presence shows an ellipsis instead
                // of a name.
                if (lookup.Presence == ObjPresence.Present)
                    if (crumb.OnOpenClick(gui, out OpenMode openMode))
                        _projectScope.Workspace.Open(entity, new OpenOptions { Mode = openMode });
                gui.DrawText(lookup.Presence == ObjPresence.Present ? entity.DisplayName : "…");
            }

            // Compares ids, so a duplicate of the final id earlier in the chain also loses its
            // separator.
            if (oid != _breadcrumbs[^1]) DrawCrumbSeparator(gui);
        }
    }

    /// <summary>The dim chevron between two breadcrumbs.</summary>
    private void DrawCrumbSeparator(Gui gui)
    {
        using EnteredLayoutNodeScope _ = gui.Node().Enter();
        gui.SetTextColor(Colors.TextPlaceholder);
        Icons.DrawIcon(gui, Icons.ChevronRight, 9f);
    }

    /// <summary>
    /// The header action cluster, flipping to the layout-editing contract while the
    /// view is editable: Cancel and a Done that persists the layout, both run after
    /// the current frame.
    /// </summary>
    private void DrawHeaderActions(Gui gui)
    {
        if (_view.IsEditMode)
        {
            _view.DrawEditHeader(gui, _editScope);
            // Both actions are deferred so the mode does not flip while this frame is still
            // drawing edit controls.
            if (gui.Button(UiText.Cancel))
                _projectScope.ManagedGui.RunAfterFrame(() => _view.CancelEdit());
            if (gui.Button(UiText.Done, primary: true))
                _projectScope.ManagedGui.RunAfterFrame(SaveLayout);
            return;
        }

        // Disabled when the layout manager reports the current layout as not editable.
        if (gui.Button(UiText.EditLayout, icon: Icons.Edit,
                disabled: !_projectScope.LayoutManager.IsEditable(_source.Layout)))
            _projectScope.ManagedGui.RunAfterFrame(() => _view.EnterEditMode(null));
        DrawPinnedActions(gui);
        if (gui.IconButton(Icons.ThreeDots))
            gui.OpenContextMenu(b => b.ObjectCommands(HeaderContext, _rootEntity.ObjId));
    }

    /// <summary>The object's icon and name, with the header actions at its far end.</summary>
    private void DrawIdentityRow(Gui gui)
    {
        using EnteredLayoutNodeScope _ = gui.Node()
            .Width(Size.Expand())
            .PaddingX(16)
            .FlowX()
            .ContentAlignY()
            .Gap(12)
            .Enter();
        // 16 padding, the 32 icon and the 12 gap line the name up with the meta row's 60 inset.
        gui.DrawObjectIcon(_rootEntity, 32f);
        using (gui.Node().Width(Size.Expand()).Enter())
            gui.SetTextSize(20f).SetTextFont(Fonts.FontSemiBold).DrawText(_rootEntity.DisplayName);
        DrawHeaderActions(gui);
    }

    /// <summary>
    /// A button for each command pinned to object headers that can run on this object; one the
    /// object cannot run now is greyed out with its reason as the tooltip.
    /// </summary>
    private void DrawPinnedActions(Gui gui)
    {
        string[] pinned = PinnedCommands.Get(BaseModelSettings.ObjectHeaderPins);
        if (pinned.Length == 0) return;
        ClientData.AskCommandAvailability([_rootEntity.ObjId], pinned);
        foreach (string key in pinned)
        {
            if (!ClientData.Host.TryGetCommandOn(key, _rootEntity.ObjId, HeaderContext, out CommandButton button))
                continue;
            bool grey = button.Availability.AvailabilityType == AvailabilityType.GreyedOut;
            if (gui.Button(button.Title, disabled: grey, icon: button.Icon,
                    tooltip: grey ? new Tooltip(button.Availability.GreyedOutReason) : default))
                ClientData.Host.RunCommandOn(key, _rootEntity.ObjId, HeaderContext);
        }
    }

    /// <summary>The creation date, preceded by the modification date when it differs.</summary>
    private void DrawMetaRow(Gui gui)
    {
        using EnteredLayoutNodeScope _ = gui.Node()
            .Height(28)
            .Width(Size.Expand())
            .PaddingLeft(60)
            .PaddingRight(16)
            .PaddingTop(6)
            .PaddingBottom(8)
            .FlowX()
            .ContentAlignY()
            .Gap(18)
            .Enter();
        gui.SetTextSize(12f);
        gui.SetTextColor(Colors.TextHint);
        // A record never updated has equal timestamps and shows only the creation date.
        if (_rootEntity.CreatedAt != _rootEntity.UpdatedAt)
        {
            // Dates are shown in local time with a fixed "dd MMM yyyy" pattern, so no time of day
            // appears. The updater is looked up, so a user the client does not hold yet (the
            // service user that stamps the seeded objects) is asked for and named once it comes.
            DrawMetaEntry(gui, UiText.Modified, UiText.UpdatedBy(_rootEntity.UpdatedAt.ToLocalTime().ToString("dd MMM yyyy"), _rootEntity.DbSession.LookupObj<User>(_rootEntity.UpdatedBy.ObjId).IfPresent()?.Name));
            DrawMetaSeparator(gui);
        }

        DrawMetaEntry(gui, UiText.Created, _rootEntity.CreatedAt.ToLocalTime().ToString("dd MMM yyyy"));
    }

    /// <summary>A dim label with its value beside it in a stronger color.</summary>
    private void DrawMetaEntry(Gui gui, string label, string value)
    {
        using EnteredLayoutNodeScope _ = gui.Node().FlowX().Gap(4).ContentAlignY().Enter();
        gui.DrawText(label);
        using (gui.Node().Enter())
        {
            gui.SetTextColor(Colors.TextSecondary);
            gui.DrawText(value);
        }
    }

    /// <summary>A thin rule between meta-row entries.</summary>
    private void DrawMetaSeparator(Gui gui)
    {
        using EnteredLayoutNodeScope _ = gui.Node().Width(1).Height(11).Enter();
        gui.DrawBackgroundRect(Colors.SurfaceActive);
    }

    /// <summary>Focuses the named field in the object's layout, if it shows one.</summary>
    public bool TryFocusField(Guid fieldId) => _view.FocusField(fieldId);
}

/// <summary>
/// Adapts an ObjectLayout to the layout view; the layout reference may be swapped on store.
/// </summary>
internal sealed class ObjectLayoutSource : ILayoutSource
{
    private readonly ProjectScope _projectScope;
    private readonly EntityDefinition _entity;

    public ObjectLayoutSource(ProjectScope projectScope, EntityDefinition entity, ObjectLayout layout)
    {
        _projectScope = projectScope;
        _entity = entity;
        Layout = layout;
    }

    public ObjectLayout Layout;

    public string Json => Layout.JsonData;
    /// <summary>
    /// Taken from the layout's own session, so the version follows whichever layout object is
    /// current.
    /// </summary>
    public int Version => Layout.DbSession.Version;

    public List<LayoutData> Generated() => _projectScope.LayoutManager.GeneratedVariants(_entity, Layout.Kind);

    public void Store(string json)
    {
        // The manager's Store may return a different layout object, so the JSON is set on that
        // returned instance.
        Layout = _projectScope.LayoutManager.Store(Layout);
        Layout.JsonData = json;
    }
}
