/*
 * Draws a padded row split into two resizable sides. The left side shows a header row above an
 * object grid. The header holds the title, saved view, filter, sort, grouping and new-object
 * controls, plus a button that opens the sidecar. The header controls and the grid all receive one
 * ObjectSet, built from a clone of the query passed in. The right side is drawn only while the
 * sidecar is open. It shows a panel picked from the grid's selected object and optional field.
 * Grid edits are saved right away, and the title, icon and URI come from the saved view and the
 * set's query.
 */
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Commands;
using Torridor.Client.Shared.Ui;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.ObjectViews;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// Table body over a shared model view: filter/sort/group controls appear beside the
/// title, and the sidecar opens to the right.
internal sealed class TablePanel : IPanel
{
    private readonly ProjectScope _projectScope;
    private readonly DbSession _dbSession;
    /// <summary>
    /// Every header control and the grid receive this one set, so they all work from the same query
    /// and objects.
    /// </summary>
    private readonly ObjectSet _set = new();
    private readonly SavedView _savedView = new(View.KindEnum.Grid);
    private readonly ObjectFilter _filter = new();
    private readonly ObjectSort _sort = new();
    private readonly ObjectGrouping _grouping = new();
    private readonly ObjectGrid _grid = new();
    /// <summary>
    /// The cached sidecar panel and the (object id, optional field id) selection it was built for.
    /// Comparing sidecarFor with the grid's selection decides when the panel must be rebuilt.
    /// </summary>
    private IPanel? sidecarPanel;
    private (Guid, Guid?)? sidecarFor;
    /// <summary>
    /// Starts at an even 0.5 split. It is passed by ref to the split and its handle, so a drag
    /// carries over to later frames.
    /// </summary>
    private ResizableSplitState sideCarSplitState = new(0.5f);
    /// <summary>
    /// Flipped only through ToggleSidecar: by the shortcut, the header's open button and the
    /// sidecar's close button.
    /// </summary>
    public bool sideCarIsOpen;
    /// <summary>
    /// Fallback title handed to SavedView.Title.
    /// </summary>
    private static readonly Text EntityTitle = UiText.EntityPlural("");

    public TablePanel(ProjectScope projectScope, DbSession dbSession, ObjectQuery query, Guid? viewId = null)
    {
        _projectScope = projectScope;
        _dbSession = dbSession;
        _savedView.ViewId = viewId;
        // Cloned so the set holds its own query object, separate from the caller's.
        _set.SetQuery(query.Clone());
    }

    public void DrawGui(Gui gui, bool focused)
    {
        using (gui.Node(Size.Expand()).Padding(10f).FlowX().Enter())
        {
            gui.CurrentNode.GetInteractable();
            // The shortcut is checked only while this panel has focus. With several table panels
            // open, only the focused one toggles.
            if (focused && _projectScope.AppScope.Shortcuts.IsInvoked(gui, ShortcutActions.TogglePreview)) ToggleSidecar();
            // Passing sideCarIsOpen means the secondary side and its handle appear only while the
            // sidecar is open. Each side keeps at least 100 units of width.
            var split = ResizableSplit.Horizontal(gui, ref sideCarSplitState, sideCarIsOpen, new ResizableSplitOptions
            {
                HandleWidth = 10f,
                MinPrimaryWidth = 100f,
                MinSecondaryWidth = 100f,
                ControlledSide = ResizableSplitSide.Secondary,
                HandleColor = Colors.Divider,
                HandleHoverColor = Colors.AccentHover
            });
            {
                using (split.Primary.Gap(10f).Enter())
                {
                    gui.SetClipRect(gui.CurrentNode.Rect);
                    // Worked out again each frame from the set's current query, so query changes
                    // made by the header controls show on the next frame.
                    var entity = ObjectSet.ListedEntity(_dbSession.ModelCollection, _set.Query);
                    using (gui.Node().Gap(8f).ContentAlignY(.5f).FlowX().Width(Size.Expand()).Enter())
                    {
                        ObjectViewHeader.DrawTitle(gui, _dbSession, GetTitle(), _set);
                        _savedView.Draw(gui, _dbSession, entity, _set);
                        // An empty expanding node pushes the filter, sort, grouping, new and
                        // sidecar controls to the right edge.
                        gui.Node().Width(Size.Expand());
                        _filter.Draw(gui, _dbSession, entity, _set);
                        _sort.Draw(gui, _dbSession, entity, _set);
                        _grouping.Draw(gui, _dbSession, entity, _set);
                        ObjectViewHeader.DrawNew(gui, _dbSession, entity, _set);
                        using (gui.Node(20f, 20f).ContentAlign(.5f).Enter())
                        {
                            var handle = gui.CurrentNode.GetInteractable();
                            if (handle.OnClick(MouseButtons.Left)) ToggleSidecar();
                            if (handle.OnHover())
                                gui.DrawSdBackgroundRect(5f).SolidColor(Colors.SurfaceHover);
                            Icons.DrawIcon(gui, Icons.OpenDetailsRight, 12f);
                        }
                    }
                    _grid.Draw(gui, _dbSession, entity, _set);
                    if (_grid.EditContext.HasChanges)
                    {
                        // The flag is cleared before saving, so one batch of edits leads to one
                        // SaveNow call and not one call per frame.
                        _grid.EditContext.HasChanges = false;
                        _projectScope.Autosaver.SaveNow();
                    }
                }
                if (split.ShouldDrawSecondary)
                {
                    if (split.ShouldDrawHandle) split.DrawHandle(gui, ref sideCarSplitState);
                    using (split.Secondary.Enter())
                    {
                        gui.SetClipRect(gui.CurrentNode.Rect);
                        if (_grid.SelectedObjAndField() is { } selection)
                        {
                            // The sidecar is rebuilt only when none exists or the selection
                            // changed, so an unchanged selection keeps the same panel instance and
                            // its state. If the selection is cleared, the last panel stays shown.
                            if (sidecarPanel is null || sidecarFor != selection)
                            {
                                sidecarFor = selection;
                                // A selected field decides the panel. A multiple reference opens a
                                // nested table of the objects linked through that owner and field.
                                // A single reference opens the linked object, or an empty new tab
                                // when none is set. A plain field definition opens its value
                                // panel. A field that can't be resolved falls back to a new tab.
                                if (selection.Item2 is { } fieldId)
                                {
                                    if (_projectScope.Session.ModelCollection.TryGetById<IField>(fieldId, out var field))
                                    {
                                        if (field is ReferenceField reference)
                                        {
                                            if (reference.RefType == RefType.Multiple)
                                                sidecarPanel = new TablePanel(_projectScope, _dbSession, new ObjectQuery
                                                {
                                                    Sources = [new AssocSource
                                                    {
                                                        OwnerId = selection.Item1, FieldId = reference.Id
                                                    }]
                                                });
                                            else if (_dbSession.GetSingleAsoValue(selection.Item1, fieldId) is { } opened)
                                                sidecarPanel = new ObjectDetailPanel(opened, _projectScope);
                                            else sidecarPanel = new NewTabPanel(_projectScope);
                                        }
                                        else if (field is FieldDefinition mine)
                                            sidecarPanel = new FieldValuePanel(_projectScope, selection.Item1, mine.Id);
                                        else sidecarPanel = new NewTabPanel(_projectScope);
                                    }
                                    else sidecarPanel = new NewTabPanel(_projectScope);
                                }
                                else sidecarPanel = new ObjectDetailPanel(selection.Item1, _projectScope);
                            }
                        }
                        // State is scoped by the panel's hash code, so a rebuilt sidecar gets a
                        // new scope instead of reusing the previous panel's state. The scope is 0
                        // when no panel exists.
                        using (gui.EnterDataAndStateScope((TagId)(sidecarPanel?.GetHashCode() ?? 0)))
                        {
                            gui.SetClipRect(gui.CurrentNode.Rect);
                            using (gui.Node().Width(Size.Expand()).Enter())
                                using (gui.Node(20f, 20f).ContentAlign(.5f).Enter())
                                {
                                    var handle = gui.CurrentNode.GetInteractable();
                                    if (handle.OnClick(MouseButtons.Left)) ToggleSidecar();
                                    if (handle.OnHover())
                                        gui.DrawSdBackgroundRect(5f).SolidColor(Colors.SurfaceHover);
                                    Icons.DrawIcon(gui, Icons.Cross, 10f);
                                }

                            // Drawn with focus set to false, so the sidecar's focus-gated
                            // shortcuts don't compete with this panel's.
                            if (sidecarPanel is not null) PanelHost.Draw(gui, sidecarPanel, false);
                        }
                    }
                }
            }
        }
    }

    public string GetTitle() => _savedView.Title(_dbSession, _set, EntityTitle);

    public string GetIcon() => ObjectSet.ListedEntity(_dbSession.ModelCollection, _set.Query).Icon ?? Icons.Default;

    /// <summary>
    /// The route is built from whatever query the saved view passes in.
    /// </summary>
    public string GetUri() => _savedView.Uri(query => new TableRoute(query), _set);

    public void ToggleSidecar() => sideCarIsOpen = !sideCarIsOpen;
}
