/*
 * Implements the model graph panel, a pan-and-zoom canvas of entity cards with inheritance and
 * reference edges, plus a toolbar and the inspector. DrawGui calls EnsureNodes each frame.
 * EnsureNodes rebuilds the card list and the deduplicated reference list only when the draft
 * collection instance changes, keeps card positions by entity id, and re-resolves the selection
 * and hover. The frame then eases the canvas transform toward its target and draws the toolbar,
 * canvas and inspector in that order. Drawing the cards records `CardBounds`, `HeaderBounds` and
 * the reference row nodes. Edges, `MeasuredBounds` and fitting read those records afterwards, so
 * edges come after cards and fitting waits until every visible card has been laid out.
 */
using RalnoNia;
using System;
using System.Numerics;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Torridor.Data;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.BaseModel;
using Torridor.BaseModel.FieldTypes;
using Torridor.BaseModel.Routes;
using Torridor.Client.Shared.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using static Torridor.Ui.Controls.GuiControls;
using static Torridor.Ui.LocExtensions;
using static RalnoNia.StateScopeExtensions;

namespace Torridor.Client.PluginLifetime.Ui.Panels.ModelGraph;

/// Graphical model editor panel: a pan/zoom canvas of entity cards with their inheritance and
/// reference edges, and an inspector for the selection.
internal partial class ModelGraphPanel : IPanel
{
    /// <summary>
    /// Route link used as the panel's URI.
    /// </summary>
    public static readonly string Uri = RouteLinks.Link(new ModelGraphRoute());
    /// <summary>
    /// Fixed card width. AutoLayout spacing and the spawn offset for new cards both derive from it.
    /// </summary>
    private const float CardWidth = 232;
    /// <summary>
    /// Scale limits applied to wheel zoom, button zoom and `Fit`.
    /// </summary>
    private const float MinZoom = 0.18f, MaxZoom = 2.6f;

    private readonly ProjectScope _projectScope;
    /// <summary>
    /// The collection instance the nodes were built from. It is compared by reference to detect a
    /// rebuilt draft.
    /// </summary>
    private ModelCollection _builtFrom;
    /// <summary>
    /// List order is drawing order. A card's index sets its z, and bringing a card to front moves
    /// it to the end.
    /// </summary>
    private readonly List<CanvasNode> _nodes = [];
    /// <summary>
    /// Each `ReferenceDefinition` appears once, even though both of its ends list it.
    /// </summary>
    private readonly List<ReferenceDefinition> _references = [];
    /// <summary>
    /// The layout node of every reference row drawn this frame. It is cleared at each canvas draw
    /// and used to anchor edges to rows.
    /// </summary>
    private readonly Dictionary<ReferenceField, LayoutNode> _rowNodes = [];
    /// <summary>
    /// Keys of the models whose entities are visible. It starts with every model in the draft.
    /// </summary>
    private List<string> modelsToShow;
    private bool _showInherited, _showReferences = true, _showInheritance = true, _showRootEntity;
    /// <summary>
    /// The entity chosen as the start of a new reference. While it is non-null, the next card
    /// header click picks the target.
    /// </summary>
    private EntityDefinition _referenceSource;
    /// <summary>
    /// `_hovered` is reset on each canvas draw and set again by whatever the pointer is over.
    /// </summary>
    private Selection _selection, _hovered;
    private string _filter = "";
    /// <summary>
    /// Set when a card is held this frame, so the canvas does not pan while a card is dragged.
    /// </summary>
    private bool _draggingNode;
    private bool _fitted; // auto-fit once the measured card sizes are known
    /// <summary>
    /// A pending fit, carried out only once card measurements exist.
    /// </summary>
    private bool _fitRequested;
    /// <summary>
    /// The tooltip for the disabled new-entity button, built once and cached.
    /// </summary>
    private string _refusal;
    /// <summary>
    /// Multiplicative zoom from the toolbar buttons. The next canvas draw applies it about the
    /// canvas centre and resets it to 1.
    /// </summary>
    private float _pendingZoom = 1;
    /// <summary>
    /// The x scale of the eased transform, used only for the percentage label.
    /// </summary>
    private float _currentZoom = 1;
    /// <summary>
    /// Zoom, pan and fit change `Target`. `Current` eases toward it every frame at `SmoothSpeed`,
    /// and `Current` is what gets rendered.
    /// </summary>
    private CanvasTransform2d _canvasTransform = new()
    {
        IsInitialized = true,
        Current = Matrix4x4.Identity,
        Target = Matrix4x4.Identity,
        SmoothSpeed = 30f
    };
    /// <summary>
    /// Scratch lists that are cleared and refilled on each use. Dropdown sources view them as
    /// spans.
    /// </summary>
    private readonly List<EntityDefinition> _parentCandidates = [];
    private readonly List<FieldDefinition> _statusFieldCandidates = [];
    private readonly List<WidgetDefinition> _controlCandidates = [];
    private readonly List<Selection> _rowSelections = [];
    /// <summary>
    /// Same order as `RefTypes` below, so dropdown indices and ref types convert by position.
    /// </summary>
    private readonly DropDownItem[] _refTypeItems =
    [
        new(UiText.ExactlyOne), new(UiText.OneOrNone), new(UiText.Many)
    ];
    /// <summary>
    /// Built in `Icons.All` order, so an item index is also an index into `Icons.All`.
    /// </summary>
    private static readonly DropDownItem[] IconItems =
        Icons.All.Select(x => new DropDownItem(x.Name, x.Glyph)).ToArray();
    private static readonly RefType[] RefTypes = [RefType.SingleMandatory, RefType.SingleOptional, RefType.Multiple];

    /// <summary>
    /// Options 0–3 are the display toggles and options from 4 upward are models. With two models,
    /// `Count` is 6, and options 4 and 5 map to `_models[0]` and `_models[1]`.
    /// </summary>
    private readonly struct ViewSource(ImmutableArray<Model> models) : IDropDownSource<int>
    {
        private readonly ImmutableArray<Model> _models = models;
        public const int FixedCount = 4;
        public int this[int index] => index;
        public int Count => FixedCount + _models.Length;

        // The display toggles, then the models under a divider.
        public DropDownItem Describe(int option) => option switch
        {
            0 => new(UiText.Inherited),
            1 => new(UiText.References),
            2 => new(UiText.Inheritance),
            3 => new(UiText.RootEntity),
            _ => new(_models[option - FixedCount].Label, Group: 1),
        };
    }

    /// <summary>
    /// A ref struct over a span, so it can only live on the stack for the duration of one dropdown
    /// call.
    /// </summary>
    private readonly ref struct FieldTypeSource : IDropDownSource<FieldType>
    {
        private readonly ReadOnlySpan<FieldType> _fieldTypes;

        public FieldTypeSource(ReadOnlySpan<FieldType> fieldTypes)
        {
            _fieldTypes = fieldTypes;
        }

        public int Count => _fieldTypes.Length;
        public FieldType this[int index] => _fieldTypes[index];

        public DropDownItem Describe(FieldType option) => new(option.Label, option.Icon ?? Icons.Default);
    }

    /// <summary>
    /// Every model is visible at first. The first EnsureNodes has no earlier positions, so it runs
    /// AutoLayout with the fallback card heights.
    /// </summary>
    public ModelGraphPanel(ProjectScope projectScope)
    {
        modelsToShow = [.. projectScope.PluginScope.DraftCollection.Collection.Models.Select(x => x.Key)];
        _projectScope = projectScope;
        EnsureNodes();
    }

    /// <summary>
    /// Runs every frame but rebuilds only when the draft collection is a different instance from
    /// `_builtFrom`.
    /// </summary>
    private void EnsureNodes()
    {
        var collection = _projectScope.PluginScope.DraftCollection.Collection;
        if (ReferenceEquals(collection, _builtFrom))
            return;

        // Keep the positions of entities that already had a node, so reloading the draft (e.g.
        // after removing a reference) does not rearrange the whole canvas.
        var previous = new Dictionary<Guid, Vector2>(_nodes.Count);
        foreach (var node in _nodes)
            previous[node.EntityDefinition.Id] = node.Position;

        _nodes.Clear();
        _references.Clear();
        // A reference is listed on both of its ends, so references are deduplicated by definition
        // id. A self-reference is listed twice on the same entity.
        var seenReferences = new HashSet<Guid>();
        foreach (var entity in collection.EntityDefinitionsWithoutLinks)
        {
            _nodes.Add(new CanvasNode { EntityDefinition = entity, InheritedFields = CollectInheritedFields(entity) });
            foreach (var reference in entity.ReferenceFields)
                if (seenReferences.Add(reference.Reference.Id))
                    _references.Add(reference.Reference);
        }

        // Counts the nodes that got an earlier position back. Zero means a first build, or that
        // every entity is new, and then the whole canvas is laid out again.
        var restored = 0;
        foreach (var node in _nodes)
            if (previous.TryGetValue(node.EntityDefinition.Id, out var position))
            {
                node.Position = position;
                restored++;
            }

        if (restored == 0)
        {
            AutoLayout();
        }
        else
        {
            // Place new entities to the right of the restored ones, piling them up.
            var restoredMaxX = 0f;
            // The `first` flag seeds the extremes from the first restored node, so the zero
            // starting values never win.
            var restoredMinY = 0f;
            var first = true;
            foreach (var node in _nodes)
                if (previous.ContainsKey(node.EntityDefinition.Id))
                {
                    restoredMaxX = first ? node.Position.X : MathF.Max(restoredMaxX, node.Position.X);
                    restoredMinY = first ? node.Position.Y : MathF.Min(restoredMinY, node.Position.Y);
                    first = false;
                }

            // With restored cards at X −300 and 200, new cards spawn at X 200 + 232 + 60 = 492.
            // They stack 120 apart starting at the smallest restored Y, and a fit is requested to
            // bring them into view.
            var spawn = new Vector2(restoredMaxX + CardWidth + 60, restoredMinY);
            foreach (var node in _nodes)
                if (!previous.ContainsKey(node.EntityDefinition.Id))
                {
                    node.Position = spawn;
                    spawn.Y += 120;
                    _fitRequested = true;
                }
        }

        // Selection is re-resolved before `_builtFrom` is updated, against the collection that was
        // just built.
        ReresolveSelection(collection);
        _builtFrom = collection;
    }

    /// <summary>
    /// An entry whose definition has vanished becomes default, that is `None`. `None` entries and
    /// entries with a null target pass through unchanged. `Entity` is re-derived from the new
    /// owning entity.
    /// </summary>
    private void ReresolveSelection(ModelCollection collection)
    {
        // The draft definitions change whenever the collection is rebuilt, so the selection and
        // hover targets have to follow them by id.
        Selection Reresolve(Selection selection) => selection.Kind switch
        {
            SelectionKind.Entity when selection.Entity != null => collection.TryGetById(selection.Entity.Id, out EntityDefinition entity)
                ? selection with { Entity = entity } : default,
            SelectionKind.Field when selection.Field != null => collection.TryGetById(selection.Field.Id, out FieldDefinition field)
                ? selection with { Entity = field.OwningEntity, Field = field } : default,
            SelectionKind.Reference when selection.Reference != null => collection.TryGetById(selection.Reference.Id, out ReferenceField reference)
                ? selection with { Entity = reference.OwningEntity, Reference = reference } : default,
            _ => selection
        };
        _selection = Reresolve(_selection);
        _hovered = Reresolve(_hovered);
    }

    /// Collects the inherited field definitions from the root ancestor down to the direct parent.
    private static List<FieldDefinition> CollectInheritedFields(EntityDefinition entity)
    {
        // Each step inserts the next ancestor's fields at the front. For C inheriting from B,
        // which inherits from A, the result is A's fields followed by B's.
        var result = new List<FieldDefinition>();
        for (var parent = entity.Parent; parent != null; parent = parent.Parent)
            result.InsertRange(0, parent.FieldDefinitions);
        return result;
    }

    public string GetIcon() => Icons.Graph;
    public string GetTitle() => UiText.ModelGraph;
    public string GetUri() => Uri;

    /// <summary>
    /// EnsureNodes runs first so that every drawing step below sees definitions from the current
    /// collection.
    /// </summary>
    public void DrawGui(Gui gui, bool focused)
    {
        using (gui.Node(Size.Expand()).Enter())
        {
            EnsureNodes();
            _canvasTransform.Current = gui.Ease(_canvasTransform.Target, _canvasTransform.SmoothSpeed);
            // `M11` is the x scale of the eased matrix. Zoom and fit only ever set uniform scale
            // and translation.
            _currentZoom = _canvasTransform.Current.M11;
            DrawToolbar(gui);
            using (gui.Node(Size.Expand()).FlowX().Enter())
            {
                DrawCanvas(gui, ref _canvasTransform);
                DrawInspector(gui);
            }
        }
    }

    private void DrawToolbar(Gui gui)
    {
        // One permission check gates both new-entity and reference creation.
        var canEdit = Access.CanRun(_projectScope.Session, BaseModelCommands.EditModel);
        using (gui.Node().Width(Size.Expand()).Height(44).PaddingX(10).FlowX().Gap(8).ContentAlignY(0.5f).Enter())
        {
            gui.SetZIndex(gui.State.ZIndex + _nodes.Count + 3); // toolbar on top of the cards
            gui.CurrentNode.GetInteractable().PreventInputPropagation();
            Drawing.DrawBackgroundRect(gui, in Colors.Surface);
            gui.SetTextSize(13);

            var newEntityButton = gui.Button((string)UiText.NewEntityNode, true, disabled: !canEdit, leadingIcon: Icons.Plus);
            if (!canEdit)
                gui.AddTooltip(newEntityButton.LayoutNode,
                    _refusal ??= (string)UiText.CommandNotGranted(BaseModelCommands.EditModel.Name));
            if (newEntityButton)
            {
                var entityId = _projectScope.ModelDraft.CreateEntity("New entity");
                if (_projectScope.PluginScope.DraftCollection.Collection.TryGetById(entityId, out EntityDefinition entity))
                    Select(new Selection { Kind = SelectionKind.Entity, Entity = entity });
            }

            // The reference button toggles picking mode. Pressing it while picking cancels, and
            // starting requires a selected entity, otherwise a warning is shown.
            var pickingTarget = _referenceSource != null;
            if (gui.Button(pickingTarget ? UiText.PickTarget : UiText.Reference,
                    pickingTarget, disabled: !canEdit, leadingIcon: Icons.ArrowRight))
            {
                if (pickingTarget)
                {
                    _referenceSource = null;
                }
                else if (_selection.Kind == SelectionKind.Entity)
                {
                    _referenceSource = _selection.Entity;
                }
                else
                {
                    _projectScope.Notifications.Show(MessageSeverity.Warning,
                        (string)UiText.SelectEntityFirst,
                        (string)UiText.ReferenceStartsFromSelected);
                }
            }

            DrawToolbarDivider(gui);

            var models = _projectScope.PluginScope.DraftCollection.Collection.Models;
            // The list holds the option indices shown as checked. It is rebuilt from the current
            // flags and model set on every frame.
            var viewItems = ScopedGui.Current.StoreList<int>();
            viewItems.Clear();
            if (_showInherited)
                viewItems.Add(0);
            if (_showReferences)
                viewItems.Add(1);
            if (_showInheritance)
                viewItems.Add(2);
            if (_showRootEntity)
                viewItems.Add(3);
            // A model's option index is its position in `Models` plus `FixedCount`.
            for (var i = 0; i < models.Length; i++)
                if (modelsToShow.Contains(models[i].Key))
                    viewItems.Add(ViewSource.FixedCount + i);

            var viewPopup = gui.GetPopup();
            var viewPopupOpener = gui.Button((string)UiText.View);
            if (viewPopupOpener)
                viewPopup.Toggle();
            // The popup reports one toggled option per change, and each case below flips that
            // option.
            var (viewChanged, viewChoice) = MultiDropDownPopUp(gui, viewPopup, viewPopupOpener.LayoutNode,
                new ViewSource(models), CollectionsMarshal.AsSpan(viewItems));
            if (viewChanged)
            {
                switch (viewChoice)
                {
                    case 0: _showInherited = !_showInherited; break;
                    case 1: _showReferences = !_showReferences; break;
                    case 2: _showInheritance = !_showInheritance; break;
                    // Showing the root entity adds a card, so the layout is rebuilt and fitted.
                    // Hiding it leaves the positions as they are.
                    case 3:
                        _showRootEntity = !_showRootEntity;
                        if (_showRootEntity)
                        {
                            AutoLayout();
                            _fitRequested = true;
                        }
                        break;
                    default:
                        // `Remove` returns false when the key is absent, in which case it is
                        // added. This toggles the model's membership.
                        var modelKey = models[viewChoice - ViewSource.FixedCount].Key;
                        if (!modelsToShow.Remove(modelKey))
                            modelsToShow.Add(modelKey);
                        break;
                }
            }

            using (gui.Node().Width(Size.Expand()).MaxWidth(210).Enter())
                _filter = gui.TextInput(_filter, new TextInputOptions());

            DrawToolbarDivider(gui);
            DrawZoomCluster(gui);
            if (gui.IconButton(Icons.FitContent, tooltip: UiText.FitToView))
                _fitRequested = true;
            if (gui.IconButton(Icons.Graph, tooltip: UiText.AutoLayout))
            {
                AutoLayout();
                _fitRequested = true;
            }

            DrawDraftControls(gui);
        }

        DrawHorizontalRule(gui);
    }

    private static void DrawHorizontalRule(Gui gui)
    {
        using (gui.Node().Width(Size.Expand()).Height(1).Enter())
            Drawing.DrawBackgroundRect(gui, in Colors.SurfaceActive);
    }

    private static void DrawToolbarDivider(Gui gui)
    {
        using (gui.Node(1, 18).Enter())
            Drawing.DrawBackgroundRect(gui, in Colors.SurfaceActive);
    }

    /// <summary>
    /// A draft error shows an icon with the error as tooltip. Undo and discard appear only with
    /// unsaved changes.
    /// </summary>
    private void DrawDraftControls(Gui gui)
    {
        var draft = _projectScope.ModelDraft;

        if (_projectScope.PluginScope.DraftCollection.Error is { } error)
        {
            using (gui.Node(20).ContentAlign(0.5f).Enter())
            {
                gui.AddTooltip(gui.CurrentNode, error);
                gui.SetTextColor(Colors.Danger);
                Icons.DrawIcon(gui, Icons.Error, 14);
            }
        }

        if (draft.IsDirty)
        {
            if (gui.IconButton(Icons.Undo, tooltip: UiText.Undo, disabled: !draft.CanUndo))
                draft.Undo();
            if (gui.IconButton(Icons.Cross, tooltip: UiText.DiscardModelChanges, disabled: draft.IsSaving))
                draft.Discard();
        }

        // While a save is running the button stays enabled and shows loading. Otherwise it needs
        // unsaved changes and no draft error.
        if (gui.Button(UiText.SaveModelChanges, true,
                disabled: !draft.IsSaving && (!draft.IsDirty || _projectScope.PluginScope.DraftCollection.Error != null),
                loading: draft.IsSaving))
            draft.Save();
    }

    private void DrawZoomCluster(Gui gui)
    {
        using (gui.Node().Height(28).Padding(1).FlowX().ContentAlignY(0.5f).Enter())
        {
            gui.DrawSdBackgroundRect(8).SolidColor(Colors.Surface);
            if (DrawZoomCell(gui, Icons.Minus, UiText.ZoomOut))
                _pendingZoom /= 1.2f;

            DrawZoomDivider(gui);
            using (gui.Node(44, Size.Expand()).ContentAlign(0.5f).Enter())
            {
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextSecondary);
                // Reads the eased scale, so the label animates along with the zoom.
                gui.DrawText($"{_currentZoom * 100:0}%");
            }

            DrawZoomDivider(gui);
            if (DrawZoomCell(gui, Icons.Plus, UiText.ZoomIn))
                _pendingZoom *= 1.2f;

            gui.DrawSdRect(gui.CurrentNode.Rect, 8).Stroke(Colors.BorderSubtle);
        }
    }

    /// One tertiary cell of the combined zoom control. Returns true on click.
    private static bool DrawZoomCell(Gui gui, string icon, string tooltip)
    {
        using (gui.Node(26, Size.Expand()).ContentAlign(0.5f).Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable();
            if (interactable.OnHover())
                gui.DrawSdBackgroundRect(7).SolidColor(Colors.SurfaceHover);
            Icons.DrawIcon(gui, icon, 10, Colors.TextSecondary);
            gui.AddTooltip(gui.CurrentNode, tooltip);
            return interactable.OnClick();
        }
    }

    private static void DrawZoomDivider(Gui gui)
    {
        using (gui.Node(1, Size.Expand()).Enter())
            Drawing.DrawBackgroundRect(gui, in Colors.SurfaceHover);
    }

    /// <summary>
    /// The order of steps matters: zoom input first, then cards and edges under the canvas
    /// transform, then fitting from this frame's measurements, and finally panning.
    /// </summary>
    private void DrawCanvas(Gui gui, ref CanvasTransform2d canvas)
    {
        var node = gui.Node(Size.Expand());
        using (node.Enter())
        {
            Drawing.DrawBackgroundRect(gui, in Colors.SurfaceSubtle);

            var originalTransform = gui.State.Transform.Transform;
            var interactable = gui.GetInteractable(node);

            if (interactable.OnScrollY(out var scroll))
                ZoomClamped(ref canvas, MathF.Exp(Math.Clamp(scroll, -1, 1) * 0.2f), gui.Input.MousePosition);
            if (MathF.Abs(_pendingZoom - 1) > 0.0001f)
            {
                ZoomClamped(ref canvas, _pendingZoom, node.Rect.Center);
                _pendingZoom = 1;
            }

            using (gui.Node(Size.Expand()).Enter())
            {
                gui.SetClipRect(node.Rect);
                // Undoes the panel's ambient transform, applies the canvas matrix, then reapplies
                // the ambient transform. This makes the canvas matrix act in the same space as
                // `node.Rect` and the mouse position.
                Matrix4x4.Invert(originalTransform, out var inverse);
                gui.SetTransform(inverse * canvas.Current * originalTransform);

                // The grid receives the canvas rect in transformed space and uses the canvas
                // origin as its line origin.
                DrawLogarithmicCanvasGrid(gui, originalTransform * node.Rect, node.Rect.Position);

                // Edges keep the base z, while cards start at base + 1, so cards draw above edges.
                var edgeZIndex = gui.State.ZIndex;
                // Hover, dragging and row anchors are rebuilt from scratch while the cards draw.
                _hovered = default;
                _draggingNode = false;
                _rowNodes.Clear();
                using (gui.Node(Size.Expand()).Enter())
                {
                    gui.SetZIndex(edgeZIndex + 1);
                    // Iterates in list order, so cards later in the list draw on top.
                    for (var i = 0; i < _nodes.Count; i++)
                        if (IsVisible(_nodes[i]))
                            DrawNode(gui, _nodes[i], i, edgeZIndex);
                }

                // Edges are drawn after the cards because they use bounds and row nodes recorded
                // in this same frame.
                if (_showInheritance)
                    DrawInheritanceEdges(gui);
                if (_showReferences)
                    DrawReferenceEdges(gui);
            }

            // Zero width until every visible card has been laid out at least once.
            var measured = MeasuredBounds();
            // The first time measurements exist, one automatic fit is scheduled.
            if (!_fitted && measured.Width > 0 && node.Rect.Width > 1)
            {
                _fitted = true;
                _fitRequested = true;
            }
            if (_fitRequested && measured.Width > 0 && node.Rect.Width > 1)
            {
                _fitRequested = false;
                Fit(ref canvas, node.Rect, measured);
            }

            // Pans only when the background itself is held and no card is being held.
            if (interactable.OnHold() && !_draggingNode)
                canvas.Pan(gui.Input.MouseDelta);

            DrawInfoChip(gui, node);
        }
    }

    /// <summary>
    /// Works from `Target` rather than `Current`, so zoom steps taken during easing add up. If the
    /// scale is at 2.5 and the factor is 1.2, 3.0 clamps to 2.6, so the applied factor is 1.04. At
    /// a limit the call does nothing.
    /// </summary>
    private static void ZoomClamped(ref CanvasTransform2d canvas, float factor, Vector2 origin)
    {
        var current = canvas.Target.M11;
        var target = Math.Clamp(current * factor, MinZoom, MaxZoom);
        if (MathF.Abs(target - current) < 0.0001f)
            return;
        canvas.Zoom(target / current, origin);
    }

    /// <summary>
    /// A 1000×600 viewport with 2000×500 bounds gives min(904/2000, 504/500) = 0.452, capped at 1.6
    /// and clamped to the zoom range. The translation places the bounds' centre on the viewport
    /// centre.
    /// </summary>
    private static void Fit(ref CanvasTransform2d canvas, PgRect viewport, PgRect bounds)
    {
        const float padding = 48;
        var scale = MathF.Min(MathF.Min((viewport.Width - padding * 2) / bounds.Width,
            (viewport.Height - padding * 2) / bounds.Height), 1.6f);
        scale = Math.Clamp(scale, MinZoom, MaxZoom);
        var translation = viewport.Center - bounds.Center * scale;
        canvas.Target = Matrix4x4.CreateScale(scale, scale, 1) * Matrix4x4.CreateTranslation(translation.X, translation.Y, 0);
    }

    /// <summary>
    /// Returns default when a visible card has not been laid out yet, or when no card is visible,
    /// so callers keep waiting.
    /// </summary>
    private PgRect MeasuredBounds()
    {
        var min = new Vector2(float.MaxValue);
        var max = new Vector2(float.MinValue);
        var found = false;
        foreach (var node in _nodes)
        {
            if (!IsVisible(node))
                continue;
            if (node.CardBounds.Width <= 0)
                return default;
            var rect = CardRect(node);
            found = true;
            min = Vector2.Min(min, rect.TL);
            max = Vector2.Max(max, rect.BR);
        }
        return found ? new PgRect(min.X, min.Y, max.X - min.X, max.Y - min.Y) : default;
    }

    /// <summary>
    /// Visible cards are grouped by inheritance depth into bands, shallowest first. Each band wraps
    /// into lines of `columns` cards, with steps of 342 units centred around X 0. Hidden cards keep
    /// their positions.
    /// </summary>
    private void AutoLayout()
    {
        var byDepth = new Dictionary<int, List<CanvasNode>>();
        foreach (var node in _nodes)
        {
            if (!IsVisible(node)) continue;
            var depth = 0;
            for (var parent = node.EntityDefinition.Parent; parent != null; parent = parent.Parent) depth++;
            if (!byDepth.TryGetValue(depth, out var rows))
                byDepth[depth] = rows = [];
            rows.Add(node);
        }
        // The column count uses all nodes, hidden ones included. Ten nodes give ceil(√10) = 4
        // columns, and the minimum is 3.
        var columns = Math.Max(3, (int)MathF.Ceiling(MathF.Sqrt(_nodes.Count)));
        float y = 0;
        foreach (var depth in byDepth.Keys.Order())
        {
            var row = byDepth[depth];
            for (var start = 0; start < row.Count;)
            {
                var count = Math.Min(columns, row.Count - start);
                var x = -(count * (CardWidth + 110)) / 2;
                float rowHeight = 0;
                for (var i = start; i < start + count; i++)
                {
                    row[i].Position = new Vector2(x, y);
                    x += CardWidth + 110;
                    var measuredHeight = row[i].CardBounds.Height;
                    // A card that has not been measured yet counts as 160 high. Lines are
                    // separated by the tallest card plus 120.
                    rowHeight = MathF.Max(rowHeight, measuredHeight > 0 ? measuredHeight : 160);
                }
                y += rowHeight + 120;
                start += columns;
            }
        }
    }

    private void DrawNode(Gui gui, CanvasNode node, int index, int edgeZIndex)
    {
        var entity = node.EntityDefinition;
        var matches = MatchesFilter(entity);
        // Scopes widget state by entity id, so per-card state follows the entity when the list is
        // reordered.
        using var dataScope = gui.EnterDataScope(entity.Id.GetHashCode());

        using (gui.Node().Width(CardWidth).PositionRelativeToParent().Enter())
        {
            // Stored without the card's translation. `CardRect` adds `Position` later.
            node.CardBounds = gui.CurrentNode.Rect;
            gui.SetZIndex(edgeZIndex + 1 + index);
            gui.SetLocalTranslation(node.Position);

            var interactable = gui.CurrentNode.GetInteractable().MakeFocusable();
            // The non-short-circuit `|` makes all three checks run every frame. The move to the
            // end is deferred until after the frame because `_nodes` is being iterated right now.
            if (interactable.OnPointerDown() | interactable.OnGainedFocus() | interactable.OnChildAny(Interactions.FocusableChildActivity))
                _projectScope.ManagedGui.RunAfterFrame(() =>
                {
                    _nodes.Remove(node);
                    _nodes.Add(node);
                });
            if (interactable.OnHold())
                _draggingNode = true;
            var dragArgs = default(DragArgs);
            if (interactable.OnDrag(ref dragArgs))
                node.Position += dragArgs.DragDelta;

            // Arrow keys move the selection through the rows of a focused, expanded card.
            if (interactable.HasFocus() && !node.Collapsed)
            {
                if (interactable.OnKeyDownWithRepeat(Key.Down))
                    MoveRowSelection(node, 1);
                if (interactable.OnKeyDownWithRepeat(Key.Up))
                    MoveRowSelection(node, -1);
            }

            var isSelected = _selection is { Kind: SelectionKind.Entity } && _selection.Entity == entity;
            if (interactable.OnHover())
                _hovered = new Selection { Kind = SelectionKind.Entity, Entity = entity };

            DrawCardFill(gui, entity, isSelected, matches);
            DrawNodeHeader(gui, node, isSelected);
            if (!node.Collapsed)
            {
                gui.CurrentNode.PaddingBottom(8);
                DrawFieldSection(gui, node);
                DrawReferenceSection(gui, node);
            }
            // The outline is drawn after the contents so it sits over the header and row
            // backgrounds.
            DrawCardOutline(gui, entity, isSelected, interactable.OnHover(), matches);
        }
    }

    private static void DrawCardFill(Gui gui, EntityDefinition entity, bool selected, bool matches)
    {
        // Cards that fail the filter are dimmed to 32% alpha, including their shadow.
        var alpha = matches ? 1f : 0.32f;
        var effect = gui.DrawSdBackgroundRect(8).SolidColor(new PgColor(Colors.Surface, alpha));
        if (selected)
            effect.OuterShadow(new PgColor(Colors.Shadow, 0.10f * alpha), new Vector2(0, 4), 16, -6);
        else
            effect.OuterShadow(new PgColor(Colors.Shadow, 0.07f * alpha), new Vector2(0, 2), 12, -4);
    }

    private static void DrawCardOutline(Gui gui, EntityDefinition entity, bool selected, bool hovered, bool matches)
    {
        var alpha = matches ? 1f : 0.32f;
        var rect = gui.DrawSdRect(gui.CurrentNode.Rect, 8);
        if (selected)
            rect.Stroke(new PgColor(Colors.Selection, alpha), 3, 1.5f).Stroke(new PgColor(Colors.Focus, alpha), 1);
        else
            rect.Stroke(new PgColor(hovered ? Colors.BorderHover : Colors.BorderSubtle, alpha));
    }

    private void DrawNodeHeader(Gui gui, CanvasNode node, bool selected)
    {
        var entity = node.EntityDefinition;
        using (gui.Node().Name("entity-header").Width(Size.Expand()).Height(38).PaddingLeft(8).PaddingRight(6).FlowX().Gap(7).ContentAlignY(0.5f).Enter())
        {
            // Used as the edge anchor when the card is collapsed or its row has not been drawn.
            node.HeaderBounds = gui.CurrentNode.Rect;
            if (selected)
                gui.DrawSdBackgroundRect(8).SolidColor(Colors.AccentFaint);

            var interactable = gui.CurrentNode.GetInteractable().PassThroughPropagation();
            if (interactable.OnHover())
                gui.SetCursor(PgCursor.PointingHand);
            if (interactable.OnClick())
            {
                // In picking mode, a header click offers the reference menu from the source to
                // this entity and ends picking mode. The entity is selected either way.
                if (_referenceSource is { } source)
                {
                    OpenPartOfObjectMenu(gui, source, entity);
                    _referenceSource = null;
                }
                Select(new Selection { Kind = SelectionKind.Entity, Entity = entity });
            }
            if (interactable.OnContextClick())
            {
                Select(new Selection { Kind = SelectionKind.Entity, Entity = entity });
                OpenCopyIdMenu(gui, entity.Id);
            }

            using (gui.Node(22, 22).ContentAlign(0.5f).Enter())
            {
                gui.DrawSdBackgroundRect(5).SolidColor(Colors.SurfaceHover);
                Icons.DrawIcon(gui, entity.Icon ?? Icons.Default, 13, Colors.TextLabel);
            }

            using (gui.Node().Width(Size.Expand()).Gap(1).Enter())
            {
                gui.SetWordWrap(WordWrap.None);
                gui.SetClipRect(gui.CurrentNode.Rect);
                using (gui.Node().Width(Size.Expand()).Enter())
                {
                    gui.SetTextFont(Fonts.FontSemiBold);
                    gui.SetTextSize(13);
                    gui.SetTextColor(Colors.TextTitle);
                    gui.DrawText(entity.Label);
                }
                using (gui.Node().Width(Size.Expand()).Enter())
                {
                    gui.SetTextSize(10);
                    gui.SetTextColor(Colors.TextHint);
                    gui.DrawText(entity.Key);
                }
            }

            if (entity.IsAbstract)
                using (gui.Node().Height(16).PaddingX(6).ContentAlign(0.5f).Enter())
                {
                    gui.DrawSdBackgroundRect(3).SolidColor(Colors.GraphPluginBadge);
                    gui.SetTextFont(Fonts.FontSemiBold);
                    gui.SetTextSize(10);
                    gui.SetTextColor(Colors.GraphPluginBadgeText);
                    gui.DrawText((string)UiText.Abstract);
                }

            using (gui.Node(18, 18).ContentAlign(0.5f).Enter())
            {
                var collapseToggle = gui.CurrentNode.GetInteractable();
                Icons.DrawIcon(gui, node.Collapsed ? Icons.ChevronRight : Icons.ChevronDown, 8, Colors.TextMuted);
                if (collapseToggle.OnClick())
                    node.Collapsed = !node.Collapsed;
            }
        }
    }

    /// <summary>
    /// Offers three ways to create a reference: part of both ends, of the source only, or of the
    /// target only. An option is disabled when it would mark an end as part-of-object while the
    /// entity on the other end is an input and this end's entity is not. For a non-input source and
    /// an input target, only the target-only option stays enabled.
    /// </summary>
    private void OpenPartOfObjectMenu(Gui gui, EntityDefinition source, EntityDefinition target)
    {
        var draft = _projectScope.ModelDraft;
        var sourceFacesInput = target.IsInput && !source.IsInput;
        var targetFacesInput = source.IsInput && !target.IsInput;
        // For a self-reference both names would be the same, so each gets an end suffix.
        var sourceName = ReferenceEquals(source, target)
            ? (string)UiText.EntityEnd(source.DefaultName, UiText.Many) : source.DefaultName;
        var targetName = ReferenceEquals(source, target)
            ? (string)UiText.EntityEnd(target.DefaultName, UiText.OneOrNone) : target.DefaultName;
        gui.OpenContextMenu(menu =>
        {
            if (sourceFacesInput || targetFacesInput)
                menu.AddDisabled(UiText.ReferencePartOfBoth(sourceName, targetName), Icons.None, reason: UiText.InputNeverPartOfObject);
            else
                menu.Add(UiText.ReferencePartOfBoth(sourceName, targetName), Icons.None, execute: () => draft.CreateReference(source, target, partOfSource: true, partOfTarget: true));
            if (sourceFacesInput)
                menu.AddDisabled(UiText.ReferencePartOfOnly(sourceName), Icons.None, reason: UiText.InputNeverPartOfObject);
            else
                menu.Add(UiText.ReferencePartOfOnly(sourceName), Icons.None, execute: () => draft.CreateReference(source, target, partOfSource: true, partOfTarget: false));
            if (targetFacesInput)
                menu.AddDisabled(UiText.ReferencePartOfOnly(targetName), Icons.None, reason: UiText.InputNeverPartOfObject);
            else
                menu.Add(UiText.ReferencePartOfOnly(targetName), Icons.None, execute: () => draft.CreateReference(source, target, partOfSource: false, partOfTarget: true));
        });
    }

    private static void OpenCopyIdMenu(Gui gui, Guid id)
    {
        gui.OpenContextMenu(menu =>
        {
            menu.Add(UiText.CopyId, Icons.Copy, () => id.ToString().CopyToClipboard());
        });
    }

    private static void DrawSectionBand(Gui gui, string label, int count)
    {
        using (gui.Node().Width(Size.Expand()).Height(1).Enter())
            Drawing.DrawBackgroundRect(gui, in Colors.SurfaceHover);
        // The expanding spacer pushes the count to the right edge of the band.
        using (gui.Node().Width(Size.Expand()).Height(19).PaddingX(9).FlowX().ContentAlignY(0.5f).Enter())
        {
            Drawing.DrawBackgroundRect(gui, in Colors.SurfaceSubtle);
            using (gui.Node().Enter())
            {
                gui.SetTextFont(Fonts.FontSemiBold);
                gui.SetTextSize(9);
                gui.SetTextColor(Colors.TextHint);
                gui.DrawText(label);
            }
            gui.Node().Width(Size.Expand());
            using (gui.Node().Enter())
            {
                gui.SetTextSize(9);
                gui.SetTextColor(Colors.TextPlaceholder);
                gui.DrawText(count.ToString());
            }
        }
    }

    private void DrawFieldSection(Gui gui, CanvasNode node)
    {
        var fields = node.EntityDefinition.FieldDefinitions;
        // Inherited fields count only while they are shown. With nothing to show, the section and
        // its band are skipped.
        var shownCount = fields.Length + (_showInherited ? node.InheritedFields.Count : 0);
        if (shownCount == 0) return;
        DrawSectionBand(gui, UiText.FieldsHeading, shownCount);

        // Inherited rows come first, which matches the order MoveRowSelection builds.
        if (_showInherited)
            foreach (var field in node.InheritedFields)
                DrawFieldRow(gui, field, inherited: true);
        foreach (var field in fields)
            DrawFieldRow(gui, field, inherited: false);
    }

    private void DrawFieldRow(Gui gui, FieldDefinition field, bool inherited)
    {
        var selected = _selection is { Kind: SelectionKind.Field } && _selection.Field == field;
        using (gui.Node().Width(Size.Expand()).Height(24).PaddingLeft(9).PaddingRight(8).FlowX().Gap(7).ContentAlignY(0.5f).Enter())
        {
            var interactable = gui.CurrentNode.GetInteractable().PassThroughPropagation();
            if (selected)
                Drawing.DrawBackgroundRect(gui, in Colors.Selection);
            else if (interactable.OnHover())
                Drawing.DrawBackgroundRect(gui, in Colors.SurfaceSubtle);

            if (interactable.OnHover())
                _hovered = new Selection { Kind = SelectionKind.Field, Entity = field.OwningEntity, Field = field };
            if (interactable.OnClick())
                Select(new Selection { Kind = SelectionKind.Field, Entity = field.OwningEntity, Field = field });
            if (interactable.OnContextClick())
            {
                Select(new Selection { Kind = SelectionKind.Field, Entity = field.OwningEntity, Field = field });
                OpenCopyIdMenu(gui, field.Id);
            }

            using (gui.Node().Enter())
            {
                gui.SetTextSize(12);
                gui.SetTextColor(inherited ? Colors.TextHint : Colors.TextTitle);
                gui.DrawText(field.Label);
            }
            // A small marker for mandatory fields, matching the legend in the info chip.
            if (field.IsMandatory)
                using (gui.Node(4, 4).Enter())
                    gui.DrawSdBackgroundRect(2).SolidColor(Colors.GraphMarker);
            gui.Node().Width(Size.Expand());
            var icon = Icons.DrawIcon(gui, field.FieldType.Icon ?? Icons.Default, 12, Colors.TextMuted);
            gui.AddTooltip(icon, field.FieldType.Label);
        }
    }

    private void DrawReferenceSection(Gui gui, CanvasNode node)
    {
        var references = node.EntityDefinition.ReferenceFields;
        if (references.Length == 0) return;
        DrawSectionBand(gui, UiText.ReferencesHeading, references.Length);

        foreach (var reference in references)
            DrawReferenceRow(gui, reference);
    }

    private void DrawReferenceRow(Gui gui, ReferenceField reference)
    {
        var selected = _selection is { Kind: SelectionKind.Reference } && _selection.Reference == reference;
        using (gui.Node().Width(Size.Expand()).Height(24).PaddingLeft(9).PaddingRight(8).FlowX().Gap(7).ContentAlignY(0.5f).Enter())
        {
            // Records this row's node for edge anchoring in the same frame.
            _rowNodes[reference] = gui.CurrentNode;
            var interactable = gui.CurrentNode.GetInteractable().PassThroughPropagation();
            if (selected)
                Drawing.DrawBackgroundRect(gui, in Colors.Selection);
            else if (interactable.OnHover())
                Drawing.DrawBackgroundRect(gui, in Colors.SurfaceSubtle);

            if (interactable.OnHover())
                _hovered = new Selection { Kind = SelectionKind.Reference, Entity = reference.OwningEntity, Reference = reference };
            if (interactable.OnClick())
                Select(new Selection { Kind = SelectionKind.Reference, Entity = reference.OwningEntity, Reference = reference });
            if (interactable.OnContextClick())
            {
                Select(new Selection { Kind = SelectionKind.Reference, Entity = reference.OwningEntity, Reference = reference });
                OpenCopyIdMenu(gui, reference.Id);
            }

            DrawCardinalityPip(gui, reference.RefType);
            using (gui.Node().Enter())
            {
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextTitle);
                gui.DrawText(reference.Label);
            }
            gui.Node().Width(Size.Expand());
            using (gui.Node().Enter())
            {
                gui.SetTextSize(10);
                gui.SetTextColor(Colors.TextPlaceholder);
                gui.DrawText(reference.OtherEntity.Label);
            }
        }
    }

    private static void DrawCardinalityPip(Gui gui, RefType refType)
    {
        using (gui.Node(14, 14).ContentAlign(0.5f).Enter())
        {
            gui.DrawSdBackgroundRect(7).SolidColor(Colors.AccentSubtle);
            gui.SetTextFont(Fonts.FontSemiBold);
            gui.SetTextSize(9);
            gui.SetTextColor(Colors.AccentText);
            // "N" for many, "1" for either single kind.
            gui.DrawText(refType == RefType.Multiple ? "N" : "1");
        }
    }

    // -----------------------------------------------------------------------------------
    // Filtering, selection & geometry helpers
    // -----------------------------------------------------------------------------------

    private bool MatchesFilter(EntityDefinition entity)
        => _filter.Length == 0
           || entity.Label.Contains(_filter, StringComparison.OrdinalIgnoreCase)
           || entity.Key.Contains(_filter, StringComparison.OrdinalIgnoreCase);

    private void Select(Selection selection)
    {
        _selection = selection;
    }

    /// <summary>
    /// Arrow-key navigation depends on `Selection` value equality. Rows built here carry the same
    /// `Entity` values as the clicks that select them, so `IndexOf` finds them.
    /// </summary>
    private void MoveRowSelection(CanvasNode node, int delta)
    {
        // Rebuild the node's row order: entity first, then its inherited and own fields/references, matching the drawing order.
        _rowSelections.Clear();
        _rowSelections.Add(new Selection { Kind = SelectionKind.Entity, Entity = node.EntityDefinition });
        if (_showInherited)
            foreach (var field in node.InheritedFields)
                _rowSelections.Add(new Selection { Kind = SelectionKind.Field, Entity = field.OwningEntity, Field = field });
        foreach (var field in node.EntityDefinition.FieldDefinitions)
            _rowSelections.Add(new Selection { Kind = SelectionKind.Field, Entity = field.OwningEntity, Field = field });
        foreach (var reference in node.EntityDefinition.ReferenceFields)
            _rowSelections.Add(new Selection { Kind = SelectionKind.Reference, Entity = reference.OwningEntity, Reference = reference });

        // The selection isn't part of this node.
        var index = _rowSelections.IndexOf(_selection);
        // The selection is not on this card, so arrow keys do nothing.
        if (index == -1)
            return;
        // Clamped at both ends. Up from the entity row stays on the entity.
        Select(_rowSelections[Math.Clamp(index + delta, 0, _rowSelections.Count - 1)]);
    }

    private bool IsVisible(CanvasNode node)
    {
        // The root entity is hidden unless its toggle is on, whatever its model.
        if (!_showRootEntity && node.EntityDefinition.FullKey == "BaseModel::RootEntity")
            return false;
        return modelsToShow.Contains(node.EntityDefinition.Model.Key);
    }

    /// <summary>
    /// A linear search by identity. It returns null for entities without a card, such as link
    /// entities.
    /// </summary>
    private CanvasNode FindNode(EntityDefinition entity)
    {
        foreach (var node in _nodes)
            if (ReferenceEquals(node.EntityDefinition, entity))
                return node;
        return null;
    }

    private static PgRect CardRect(CanvasNode node) => node.CardBounds.AddPosition(node.Position);

    /// <summary>
    /// Prefers the reference's own row when the card is expanded and the row has been drawn, then
    /// falls back to the header. It returns false until the card has been measured.
    /// </summary>
    private bool TryGetAnchorRow(CanvasNode node, ReferenceField reference, out PgRect rect)
    {
        if (!node.Collapsed && _rowNodes.TryGetValue(reference, out var row) && row.Rect.Height > 0)
        {
            rect = row.Rect.AddPosition(node.Position);
            return true;
        }
        if (node.HeaderBounds.Height > 0)
        {
            rect = node.HeaderBounds.AddPosition(node.Position);
            return true;
        }
        rect = default;
        return false;
    }

    // -----------------------------------------------------------------------------------
    // Edges
    // -----------------------------------------------------------------------------------

    private void DrawReferenceEdges(Gui gui)
    {
        foreach (var reference in _references)
        {
            var source = FindNode(reference.Source.OwningEntity);
            var target = FindNode(reference.Target.OwningEntity);
            // An edge is drawn only when both ends have a visible card and an anchor rect.
            if (source == null || target == null || !IsVisible(source) || !IsVisible(target)
                || !TryGetAnchorRow(source, reference.Source, out var sourceRect)
                || !TryGetAnchorRow(target, reference.Target, out var targetRect)) continue;

            var selfReference = ReferenceEquals(source, target);
            // When the source lies left of the target, the edge leaves the source's right side and
            // enters the target's left. Otherwise it does the reverse. A self-reference loops out
            // of and back into the right side.
            var leaveRightwards = selfReference || sourceRect.Center.X <= targetRect.Center.X;
            var enterRightwards = selfReference || !leaveRightwards;
            var start = new Vector2(leaveRightwards ? sourceRect.Right : sourceRect.Left, sourceRect.Center.Y);
            var end = new Vector2(enterRightwards ? targetRect.Right : targetRect.Left, targetRect.Center.Y);
            // The handle length is 0.55 × horizontal distance, clamped to 48–180. A gap of 200
            // gives 110 and a gap of 50 gives 48.
            var curve = selfReference ? 96f : Math.Clamp(MathF.Abs(end.X - start.X) * 0.55f, 48f, 180f);
            var (color, width) = ReferenceEdgeStyle(reference);
            DrawConnection(gui, new EdgeEnd(start, new Vector2(leaveRightwards ? 1 : -1, 0)),
                new EdgeEnd(end, new Vector2(enterRightwards ? 1 : -1, 0)), curve, color, width);
            gui.DrawSdShape(start, SdShape.Circle(2.5f)).SolidColor(color);
            gui.DrawSdShape(end, SdShape.Circle(2.5f)).SolidColor(color);
        }
    }

    private static void DrawConnection(Gui gui, EdgeEnd from, EdgeEnd to, float curve, PgColor color, float width)
    {
        var start = from.Position;
        var end = to.Position;
        // Control points lie along each end's direction at `curve` distance, so the curve leaves
        // and enters horizontally or vertically.
        var startControl = from.Position + from.Direction * curve;
        var endControl = to.Position + to.Direction * curve;
        gui.DrawBezierSegment(ref start, ref end, ref startControl, ref endControl, color, width, 0, 1, 30);
    }

    private readonly record struct EdgeEnd(Vector2 Position, Vector2 Direction);

    private (PgColor, float Width) ReferenceEdgeStyle(ReferenceDefinition reference)
    {
        // Precedence: a selected or hovered reference end first, then a selected or hovered end
        // entity, then the default style.
        if (IsActive(reference.Source) || IsActive(reference.Target))
            return (Colors.GraphEdgeSelected, 2.2f);
        if (IsActive(reference.Source.OwningEntity) || IsActive(reference.Target.OwningEntity))
            return (Colors.GraphEdgeHighlighted, 1.6f);
        return (Colors.GraphReference, 1.2f);
    }

    private bool IsActive(ReferenceField reference)
        => ReferenceEquals(_selection.Reference, reference) || ReferenceEquals(_hovered.Reference, reference);

    private bool IsActive(EntityDefinition entity)
        => ReferenceEquals(_selection.Entity, entity) || ReferenceEquals(_hovered.Entity, entity);

    private void DrawInheritanceEdges(Gui gui)
    {
        foreach (var node in _nodes)
        {
            var parent = node.EntityDefinition.Parent;
            if (parent == null) continue;
            var parentNode = FindNode(parent);
            if (parentNode == null || !IsVisible(node) || !IsVisible(parentNode) || node.CardBounds.Width <= 0 || parentNode.CardBounds.Width <= 0) continue;

            var childRect = CardRect(node);
            var parentRect = CardRect(parentNode);
            if (childRect.Height <= 0 || parentRect.Height <= 0) continue;
            // UML generalisation: a solid line between the two cards with a hollow triangle at the parent.
            var childTop = childRect.TopCenter;
            // Ends 11 units below the parent's bottom edge. The triangle's tip at (0, −11) then
            // touches the card, and the line meets the triangle's base.
            var parentBottom = new Vector2(parentRect.Center.X, parentRect.Bottom + 11);
            var highlighted = IsActive(node.EntityDefinition) || IsActive(parent);
            var color = highlighted ? Colors.TextLabel : Colors.TextPlaceholder;
            var width = highlighted ? 2f : 1.4f;
            DrawConnection(gui, new EdgeEnd(childTop, new Vector2(0, -1)),
                new EdgeEnd(parentBottom, new Vector2(0, 1)), 60, color, width);
            var arrowShape = SdShape.Triangle(new Vector2(0, -11), new Vector2(-6, 0), new Vector2(6, 0));
            gui.DrawSdShape(parentBottom, arrowShape).SolidColor(Colors.SurfaceSubtle).Stroke(color, width);
        }
    }

    // -----------------------------------------------------------------------------------
    // Info chip
    // -----------------------------------------------------------------------------------

    private void DrawInfoChip(Gui gui, LayoutNode canvasNode)
    {
        // Counts only each entity's own fields, over every node including hidden ones.
        var fieldCount = 0;
        foreach (var node in _nodes)
            fieldCount += node.EntityDefinition.FieldDefinitions.Length;

        using (gui.Node().Height(24).PaddingX(10).FlowX().Gap(10).ContentAlignY(0.5f)
                   .PositionRelativeTo(canvasNode, 0, 1, 0, 1).SelfOffset(new Vector2(10, -10)).Enter())
        {
            // Above every card but one step below the toolbar and inspector.
            gui.SetZIndex(gui.State.ZIndex + _nodes.Count + 2);
            gui.DrawSdBackgroundRect(6).SolidColor(Colors.SurfaceHover);
            gui.SetTextSize(11);
            gui.SetTextColor(Colors.TextMuted);
            gui.DrawText((string)UiText.ModelGraphSummary(_nodes.Count, fieldCount, _references.Count));
            DrawLegendBar(gui, Colors.GraphReference, (string)UiText.ReferenceLower);
            DrawLegendBar(gui, Colors.GraphInherits, (string)UiText.Inherits);
            using (gui.Node().FlowX().Gap(5).ContentAlignY(0.5f).Enter())
            {
                using (gui.Node(4, 4).Enter())
                    gui.DrawSdBackgroundRect(2).SolidColor(Colors.GraphMarker);
                gui.DrawText((string)UiText.MandatoryLower);
            }
        }
    }

    private static void DrawLegendBar(Gui gui, PgColor color, string label)
    {
        using (gui.Node().FlowX().Gap(5).ContentAlignY(0.5f).Enter())
        {
            using (gui.Node(14, 2).Enter())
                Drawing.DrawBackgroundRect(gui, in color);
            gui.DrawText(label);
        }
    }

    // -----------------------------------------------------------------------------------
    // Background grid
    // -----------------------------------------------------------------------------------

    /// Logarithmic square grid: each level is `spacing×` finer than the last, faded in by
    /// visible size so zooming moves through a continuum of resolutions.
    private static void DrawLogarithmicCanvasGrid(Gui gui, PgRect rect, Vector2 origin, float spacing = 5)
    {
        // `pixelsPerUnit` is the canvas-space length of one screen pixel, floored at 1e-6.
        // Dividing a cell size by it gives that cell's size on screen.
        var transform = gui.State.Transform.TransformInverse;
        var viewport = PgRect.Transform(rect, transform);
        var pixelsPerUnit = MathF.Max(Vector2.Distance(
            PgMath.TransformPoint(rect.Center, transform),
            PgMath.TransformPoint(rect.Center + Vector2.UnitX, transform)), 0.000001f);
        var logSpacing = MathF.Log(spacing);
        // Levels are powers of `spacing` covering cells of roughly 7–360 screen pixels, with one
        // spare level on each side. At unit scale with `spacing` 5, levels 0–5 are tried.
        var minimumLevel = (int)MathF.Floor(MathF.Log(7 * pixelsPerUnit) / logSpacing) - 1;
        var maximumLevel = (int)MathF.Ceiling(MathF.Log(360 * pixelsPerUnit) / logSpacing) + 1;

        for (var currentLevel = minimumLevel; currentLevel <= maximumLevel; currentLevel++)
        {
            var cellSize = MathF.Pow(spacing, currentLevel);
            var visibleSize = cellSize / pixelsPerUnit;
            // Fades in from 7 to 34 px and out from 180 to 360 px. At unit scale the 25 px level
            // draws faintly, the 125 px level fully, and 5 px and 625 px levels are skipped.
            var alpha = PgMath.Smoothstep(7, 34, visibleSize) * (1 - PgMath.Smoothstep(180, 360, visibleSize));
            if (alpha <= 0.01f)
                continue;

            var lineColor = new PgColor(Colors.CanvasGrid, 0.055f * alpha);
            // Line index ranges are padded by one cell beyond the viewport on each side.
            var minX = (int)MathF.Floor((viewport.Left - origin.X) / cellSize) - 1;
            var maxX = (int)MathF.Ceiling((viewport.Right - origin.X) / cellSize) + 1;
            var minY = (int)MathF.Floor((viewport.Top - origin.Y) / cellSize) - 1;
            var maxY = (int)MathF.Ceiling((viewport.Bottom - origin.Y) / cellSize) + 1;
            var verticals = maxX - minX + 1;
            var horizontals = maxY - minY + 1;
            // Skips a level that would need no lines or 10000 or more.
            if (verticals + horizontals <= 0 || verticals + horizontals >= 10000)
                continue;

            Drawing.SetWhiteTexture(gui.CurrentUiMesh);
            var quads = Drawing.AddTriangulatedQuads(gui.CurrentUiMesh, verticals + horizontals);
            // The first `verticals` quads are vertical lines one screen pixel wide spanning the
            // viewport height, stepped by `cellSize` in X. The rest are horizontal lines stepped
            // in Y.
            var horizontalRect = new PgRect(origin.X + minX * cellSize, viewport.Top,
                pixelsPerUnit, viewport.Height);
            for (var i = 0; i < verticals; i++)
            {
                quads[i].Set(in horizontalRect, lineColor, Vector2.Zero);
                horizontalRect.X += cellSize;
            }
            var verticalRect = new PgRect(viewport.Left, origin.Y + minY * cellSize,
                viewport.Width, pixelsPerUnit);
            for (var i = 0; i < horizontals; i++)
            {
                quads[verticals + i].Set(in verticalRect, lineColor, Vector2.Zero);
                verticalRect.Y += cellSize;
            }
        }
    }

    /// <summary>
    /// Equality compares all four members. The default value has `Kind == None`.
    /// </summary>
    private record struct Selection
    {
        public SelectionKind Kind;
        public EntityDefinition Entity;
        public FieldDefinition Field;
        public ReferenceField Reference;
    }

    /// <summary>
    /// A class so that deferred callbacks and lookups modify the same instance. `Position` is the
    /// card's canvas translation. Both bounds stay zero until the card is first drawn.
    /// </summary>
    private class CanvasNode
    {
        public Vector2 Position;
        public required EntityDefinition EntityDefinition;
        public required List<FieldDefinition> InheritedFields;
        public bool Collapsed;
        public PgRect CardBounds;
        public PgRect HeaderBounds;
    }

    private enum SelectionKind
    {
        None,
        Entity,
        Field,
        Reference
    }
}
