using System.Numerics;
using System.Runtime.InteropServices;
using System.Text.Json;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Ui.Controls;
using Torridor.BaseModel.Widgets;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Commands;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Controls;
using RalnoNia;
using Host = Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

/// A grid of positioned boxes. Without an entity (the root panel's), the fields can't be
/// placed.
internal class BlockLayoutView : IDisposable
{
  private readonly RootEntity? _rootEntity;
  private readonly ProjectScope _projectScope;
  private readonly DbSession _dbSession;

  // Space between neighboring blocks.
  private const float BlockGutter = 5f;

  private const float ResizeGrip = 8f;
  private const float ContentInset = 4f;
  private const float LabelHeight = 16f;
  private static readonly string[] ColumnCountLabels = Array.ConvertAll(LayoutData.ColumnCounts,
    x => x.ToString());

  private static readonly string[] ColumnLabels =
    [.. Enumerable.Range(1, LayoutData.ColumnCounts.Max()).Select(x => x.ToString())];

  private static readonly Edges[] GripEdges = [
    Edges.Left, Edges.Right, Edges.Top, Edges.Bottom,
    Edges.Left | Edges.Top, Edges.Top | Edges.Right, Edges.Left | Edges.Bottom,
    Edges.Right | Edges.Bottom
  ];

  /// <summary>
  /// The edit versions (one per column count) and the layout the view is showing.
  /// The active layout is adopted from a column-count change at draw time, so resizing the window
  /// can switch variants without waiting for the next update. Edited variants are banked in
  /// <see cref="_variants"/> whenever the variant is switched, and the active layout is laid back
  /// into the list before it is saved.
  /// </summary>
  private List<LayoutData> _variants;

  private EditLayout _editLayout;

  /// <summary>
  /// The persisted JSON <see cref="_variants"/> was parsed from, and the source version it
  /// was last checked at.
  /// </summary>
  private string _parsedJson;

  private int _checkedAtVersion;

  /// <summary>
  /// The field whose block is scrolled into view in the next draw.
  /// </summary>
  private Guid? _focusFieldId;

  // The layout that was last stored, to detect an edit from a new edit version or an inspector.
  private EditLayout? _storedLayout;
  private int _storedVersion;
  /// Per-block measured height of the content, using the columns at the current grid width.
  /// Refreshed during the draw before the grid reads it; used to let a widget grow with its
  /// content.
  private readonly Dictionary<Guid, float> _measured = new();
  private float[] _rowHeights = [];
  private float[] _rowTops = [];

  public readonly ILayoutSource Source;

  /// <summary>
  /// The host's layout editing shell, reused for every block it edits here rather than allocating a
  /// fresh one per open. Replaced when edit mode is entered.
  /// </summary>
  private LayoutEditSession _session = new();

  // Reused by the control choice in a block's panel.
  private readonly List<WidgetDefinition> _choices = [];
  private readonly List<string> _choiceNames = [];

  /// One view per block, created lazily. A view is recreated when its control declaration changes.
  private readonly Dictionary<Guid, (LayoutControl Layout, IWidget View)> _views = new();
  private readonly HashSet<Guid> _drawnViews = [];
  private readonly List<Guid> _staleViews = [];
  private ResizeState? _resize;

  // True once the block panel has entered edit mode.
  private bool isEditMode;

  private string? _fieldLabel;

  public BlockLayoutView(RootEntity? rootEntity, ProjectScope projectScope, DbSession dbSession,
    ILayoutSource source)
  {
    _rootEntity = rootEntity;
    _projectScope = projectScope;
    _dbSession = dbSession;
    Source = source;
    _parsedJson = source.Json;
    _checkedAtVersion = source.Version;
    _variants = LoadVariants(_parsedJson);
    _editLayout = Resolve(LayoutData.ColumnCounts[0]);
  }

  /// <summary>
  /// While editing, outside changes to the source are ignored so they cannot overwrite the edits in
  /// progress. Outside edit mode the cheap version check runs first, and the JSON comparison avoids
  /// reparsing when only the version moved.
  /// </summary>
  private void ReloadIfChanged()
  {
    if (isEditMode)
      return;
    var version = Source.Version;
    if (version == _checkedAtVersion)
      return;
    _checkedAtVersion = version;
    var json = Source.Json;
    if (json == _parsedJson)
      return;
    _parsedJson = json;
    _variants = LoadVariants(json);
    // The column count is kept across a reload so the view shows the same width's variant from the
    // new data.
    _editLayout = Resolve(_editLayout.Columns);
  }

  internal static List<LayoutData> LoadVariants(string json)
  {
    // A parse failure is logged, and an empty list is used in place of the data, so every column
    // count falls back to the generated layout.
    var (variants, error) =
      SafeJson.Deserialize<List<LayoutData>>(json.AsSpan(), CompactJson.Options);
    if (error is not null)
      Logging.Log(LogFlags.Error, $"Could not read a layout: {error}");
    return variants ?? [];
  }

  private void ShowVariant(int columns)
  {
    FoldEdits();
    _editLayout = Resolve(columns);
  }

  /// Lays the active layout back into <see cref="_variants"/>, replacing its variant.
  private void FoldEdits()
  {
    // An unedited layout (version 0) is never folded in, so a generated variant that was only
    // looked at does not turn into a saved one.
    if (!isEditMode || _editLayout.Version == 0)
      return;
    // Sorting into reading order before saving keeps the stored block order independent of the
    // order edits were made in.
    _editLayout.SortReadingOrder();
    _variants.RemoveAll(x => x.Columns == _editLayout.Columns);
    _variants.Add(_editLayout.ToData());
    // Variants are kept widest first; EditLayout.Variant reads them in this order.
    _variants.Sort((a, b) => b.Columns.CompareTo(a.Columns));
  }

  // Only ever called when the view is in edit mode.
  private void StoreEdits()
  {
    // The layout is a persistent value, so an edit swaps in a new tree and the edit version with
    // it; a saved one is built with version 0, so no edit in one swaps it.
    if (ReferenceEquals(_editLayout, _storedLayout) &&
        _editLayout.Version == _storedVersion)
      return;
    _storedLayout = _editLayout;
    _storedVersion = _editLayout.Version;
    // Folding happens after recording the stored pair, so a layout with version 0 is not folded
    // and leaves the saved variants as they are.
    FoldEdits();
    var json = JsonSerializer.Serialize(_variants, CompactJson.Options);
    // Serialization is compared against the last parsed or stored JSON, so a resize or a fold that
    // ends in the same data does not write to the source.
    if (json == _parsedJson)
      return;
    _parsedJson = json;
    Source.Store(json);
  }

  private EditLayout Resolve(int columns) =>
    new(EditLayout.Variant(_variants, Source.Generated(), columns));

  private bool IsStored(int columns) => _variants.Any(x => x.Columns == columns);

  private void ResetVariant()
  {
    _variants.RemoveAll(x => x.Columns == _editLayout.Columns);
    _editLayout = Resolve(_editLayout.Columns);
  }

  public bool IsEditMode => isEditMode;
  public void EnterEditMode(LayoutEditSession? session = null)
  {
    isEditMode = true;
    _session = session ?? new LayoutEditSession();
    _fieldLabel = _rootEntity is { } rootEntity
      ? UiText.EntityField(rootEntity.GetEntityDefinition().Label)
      : null;
    // The current variants are serialized afresh so the baseline that StoreEdits compares against,
    // and that CancelEdit reloads from, matches what is shown when editing starts.
    _parsedJson = JsonSerializer.Serialize(_variants, CompactJson.Options);
    // Starting with the stored pair equal to the current layout keeps StoreEdits from writing
    // before the first real edit.
    _storedLayout = _editLayout;
    _storedVersion = _editLayout.Version;
    _resize = null;
  }

  /// Saves the edited layout, then leaves edit mode.
  public void CommitLayout()
  {
    StoreEdits();
    // The active layout is rebuilt from the just-stored variants so it starts at version 0 again
    // after leaving edit mode.
    _editLayout = Resolve(_editLayout.Columns);
    LeaveEditMode(true);
  }

  /// Discards the edited layout, then leaves edit mode.
  public void CancelEdit()
  {
    LeaveEditMode(false);
  }

  /// <summary>
  /// Opens a picker for the object's fields that are not already shown, and on accept inserts the
  /// chosen field as its default widget.
  /// </summary>
  private void AddField(RootEntity rootEntity)
  {
    var options = rootEntity.GetEntityDefinition().GetAllFields()
      .Where(x =>
      {
        LayoutBlock found = default;
        // Fields already placed in the active variant are left out; fields placed only in other
        // variants are still offered.
        return !_editLayout.Blocks.TryGetFirst(y => y.LayoutControl.FldId == x.Id, out found);
      })
      .ToArray();
    Host.ClientData.Run(UiText.AddField, Go, null);
    // The picker is awaited, so the insert runs later against whatever _editLayout is active at
    // that time, not the one that was active when the picker opened.
    async Task Go()
    {
      var field = await Host.ClientData.PickFromList(UiText.ChooseField, options, x => x.ToString(),
        x => x.TypeIcon);
      if (field is null)
        return;
      DefaultLayouts.Insert(_editLayout, field);
      Select(field.Id);
    }
  }

  /// Opens a picker for the widgets that fit this object, and on accept inserts the chosen widget
  /// as a new block with its preferred size and growability.
  private void AddWidget()
  {
    // Without an object, only widgets that fit no entity are offered.
    var widgets = _projectScope.PluginScope.Widgets.All
      .Where(x => _rootEntity?.GetEntityDefinition() is { } entity
        ? x.Declaration.Fits(entity)
        : x.Declaration.Fits())
      .ToArray();

    Host.ClientData.Run(UiText.AddWidget, Go, null);

    async Task Go()
    {
      var definition = await Host.ClientData.PickFromList(UiText.ChooseWidget, widgets,
        c => c.Label, c => c.Icon);
      if (definition is null)
        return;
      Insert(definition.Declaration.Id, definition.PreferredSize, definition.Declaration.Growable);
    }
  }

  /// Places a new block of the control, at most as wide as the grid, and selects it.
  private void Insert(Guid controlId, LayoutSize size, bool canGrow)
  {
    var id = Guid.NewGuid();
    // The width is capped to the grid's columns so a widget preferring more columns still fits a
    // narrow variant.
    _editLayout.AutoInsert(id, Math.Min(size.Width, _editLayout.Columns), size.Height,
      new LayoutControl { ControlId = controlId }, canGrow);
    Select(id);
  }

  /// Writes a widget's saved data into its block in the active variant, or into every saved variant
  /// that has it (so the other widths keep the same settings): to its view right away, and, unless
  /// the block is part of the auto layout (generated, not yet saved), into the saved variants.
  private void StoreControlData(Guid blockId, string? saved)
  {
    // Empty and null data are passed through as they are; anything else is canonicalized first so
    // equal data compares equal as strings and a save with no real change returns early.
    var canonical = string.IsNullOrEmpty(saved) ? saved : RawJsonConverter.Canonical(saved);

    var index = _editLayout.IndexOfBlock(blockId);
    // A block not in the active variant, or data equal to what it holds, changes nothing, not even
    // the other variants.
    if (index == -1 || _editLayout.Blocks[index].LayoutControl.ControlData == canonical)
      return;

    if (_views.TryGetValue(blockId, out var cached))
    {
      // The view is created from the serialized data on its next draw.
      _views[blockId] = (LayoutControl: cached.Layout with { ControlData = canonical }, View: cached.View);
    }

    // Every saved variant holding the block gets the data too, so all widths show the widget with
    // the same settings.
    foreach (var data in _variants)
      for (var i = 0; i < data.Blocks.Count; i++)
      {
        var block = data.Blocks[i];
        if (block.Id == blockId)
          data.Blocks[i] = block with { LayoutControl = block.LayoutControl with { ControlData = canonical } };
      }

    // While the active variant is the unedited generated one and a wider variant is saved, the
    // layout is resolved afresh instead of taking the data itself.
    if (_editLayout.Version == 0 && !IsStored(_editLayout.Columns) &&
        _variants.Any(x => x.Columns > _editLayout.Columns))
    {
      _editLayout = Resolve(_editLayout.Columns);
      return;
    }

    _editLayout.SetControlData(blockId, canonical);
  }

  /// <summary>
  /// Selection is shared through the session across all grids, so a block counts as selected only
  /// when the session points at this view.
  /// </summary>
  private bool IsSelected(Guid id) =>
    isEditMode && ReferenceEquals(_session.SelectedLayout, this) && _session.Selected == id;

  private void Select(Guid id)
  {
    _session.SelectedLayout = this;
    _session.Selected = id;
    _session.SelectionDrawn = true;
  }

  private void Deselect()
  {
    // Another grid's selection is left alone; only a selection in this view is cleared.
    if (ReferenceEquals(_session.SelectedLayout, this))
      _session.SelectedLayout = null;
  }

  /// Ends the edit mode, dropping any drag, resize and selection. <paramref name="keepChanges"/>
  /// keeps the edited layout; otherwise it is reloaded from the JSON last stored.
  private void LeaveEditMode(bool keepChanges)
  {
    if (!keepChanges)
    {
      // Cancelling restores the variants from the last stored JSON, which drops both the active
      // edits and any edits already folded into _variants by switching variants.
      _variants = LoadVariants(_parsedJson);
      _editLayout = Resolve(_editLayout.Columns);
    }
    _session.Drag = null;
    _resize = null;
    Deselect();
    isEditMode = false;
  }

  /// Draws the grid header a host shows above the panel in edit mode: the label of the scope the
  /// layout is stored in, and a switch between the column counts that lay out the grid, each
  /// showing its own layout.
  public void DrawEditHeader(Gui gui, string scope)
  {
    GuiControls.DrawEditScope(gui, scope);
    // A column count not among LayoutData.ColumnCounts gives index -1, which shows no segment as
    // chosen.
    var choice = GuiControls.SegmentedControl(gui, ColumnCountLabels,
      Array.IndexOf(LayoutData.ColumnCounts, _editLayout.Columns));
    if (choice.Changed)
      ShowVariant(LayoutData.ColumnCounts[choice.Value]);
  }

  /// <summary>
  /// Whether a row has no block that must be more than <see cref="ResizeGrip"/> tall: growing
  /// blocks that have nothing to show leave their row empty, and dead space
  /// should not take room. (Used only in non-edit mode.)
  /// </summary>
  private bool IsEmptyRow(List<LayoutBlock> blocks, int row)
  {
    // A row counts as empty only if at least one block covers it and every covering block grows
    // and has measured no taller than the grip. A row no block touches returns false and keeps its
    // height.
    var empty = false;
    foreach (var block in blocks)
    {
      if (row < block.Row || row >= block.Row + block.Height)
        continue;
      // A block not yet measured makes the row non-empty, so a row is never hidden before its
      // content has been laid out once.
      if (!Grows(block) ||
          !_measured.TryGetValue(block.Id, out var height) || height > ResizeGrip)
        return false;
      empty = true;
    }
    return empty;
  }

  // Containers' height is determined by the tree, so they do not contradict the limit on
  // leaves height.
  private static bool IsContainer(LayoutBlock block) =>
    block.LayoutControl.ControlId == BuiltInWidgets.Tabs ||
    block.LayoutControl.ControlId == BuiltInWidgets.Group;

  // Edit mode reserves room for the block's resize handles and the panel that opens on a
  // block being edited, so only containers grow there.
  // Instead, the blocks fit into the row or get more space by having a scroll bar in the block.
  private bool Grows(LayoutBlock block) => IsContainer(block) || block.CanGrow && !isEditMode;

  /// <summary>
  /// Lays each grid row twice: first at the plain row height, then a row holding a growing
  /// block is raised when that block's measured content is taller. Raising only ever adds
  /// height to the bottom row of a block, so one pass over the growing blocks in top order
  /// suffices. Returns the number of grid rows.
  /// </summary>
  private int RowTops(List<LayoutBlock> blocks, float rowHeight)
  {
    var rows = 0;
    foreach (var block in blocks)
      rows = Math.Max(rows, block.Row + block.Height);

    // Allocate more if needed - but don't shrink: over frequent drags, this may otherwise happen
    // every frame and cause performance issues.
    if (_rowHeights.Length < rows)
      _rowHeights = new float[Math.Max(rows, 16)];
    // There is one more top than rows, because _rowTops[rows] is the bottom of the grid and sizes
    // the grid node.
    if (_rowTops.Length < rows + 1)
      _rowTops = new float[Math.Max(rows + 1, 17)];

    // Outside edit mode a row whose only blocks are empty growing ones collapses to zero height;
    // in edit mode every row keeps its height so it can still be aimed at.
    for (var r = 0; r < rows; r++)
    {
      _rowHeights[r] = rowHeight;
      if (!isEditMode && IsEmptyRow(blocks, r))
        _rowHeights[r] -= rowHeight;
    }

    // Rows are visited top to bottom, and a growing block only adds to its own bottom row, so the
    // rows its span sums over are final by the time it is read. A block 2 rows high at 60 each,
    // measuring 140, spans 120 and raises its bottom row by 140 + 5 - 120 = 25.
    for (var r = 0; r < rows; r++)
      foreach (var block in blocks)
      {
        // Heights at or under the grip size count as nothing to show; those rows were already
        // collapsed to zero by IsEmptyRow, and raising them here would undo that.
        if (!Grows(block) || block.Row + block.Height - 1 != r ||
            !_measured.TryGetValue(block.Id, out var height) || height <= ResizeGrip)
          continue;
        float span = 0;
        for (var i = block.Row; i <= r; i++)
          span += _rowHeights[i];
        var missing = height + BlockGutter - span;
        if (missing > 0)
          _rowHeights[r] += missing;
      }

    // Tops are a running sum of the row heights, so a collapsed row of height 0 shares its top
    // with the next row.
    _rowTops[0] = 0;
    for (var r = 0; r < rows; r++)
      _rowTops[r + 1] = _rowTops[r] + _rowHeights[r];

    return rows;
  }

  /// <summary>
  /// Scrolls the view so a block holding the field is visible from the next draw. Targets this
  /// view's own blocks; a container's block is handed down to its child layouts, all of which try,
  /// since the block may be shared between variants, and of which at most one shows. Reports
  /// whether some block holds the field.
  /// </summary>
  public bool FocusField(Guid fieldId)
  {
    // A field directly in this grid is preferred over one in a nested container.
    if (_editLayout.Blocks.Any(x => x.LayoutControl.FldId == fieldId))
    {
      _focusFieldId = fieldId;
      return true;
    }

    // A container's view is created here if it was not drawn yet, so the focus request can reach a
    // child layout before it is shown.
    foreach (var block in _editLayout.Blocks)
      if (IsContainer(block) &&
          _projectScope.PluginScope.Widgets.Get(block.LayoutControl.ControlId) is { } definition &&
          ViewFor(block, definition, field: null) is ILayoutContainer container &&
          container.FocusField(fieldId))
        return true;

    return false;
  }

  /// Draws the tab decoration of the widget of a layout that holds a single block.
  public void DrawTabDecoration(Gui gui)
  {
    // Only a layout holding exactly one block, whose view has already been created by a draw,
    // draws a tab decoration.
    if (_editLayout.Blocks is [{ } block] &&
        _views.TryGetValue(block.Id, out var view))
      view.View.DrawTabDecoration(gui);
  }

  /// <summary> The block's widget behind its declaration, cached until its declaration changes.
  /// <paramref name="field"/> reaches a bound field's validations; without it the widget gets none. </summary>
  private IWidget ViewFor(LayoutBlock block, WidgetDefinition control, IField? field)
  {
    // Marking the block drawn here keeps its view out of the next DisposeStaleViews, including
    // views reached only through FocusField.
    _drawnViews.Add(block.Id);
    if (_views.TryGetValue(block.Id, out var cached))
    {
      // A changed declaration or control data compares unequal, so the old view is disposed and a
      // new one is built from the new data.
      if (cached.Layout == block.LayoutControl)
        return cached.View;
      (cached.View as IDisposable)?.Dispose();
    }

    var view = control.Create(new WidgetSetup
    {
      Session = _dbSession,
      ObjIdOrNull = _rootEntity?.ObjId,
      Data = block.LayoutControl.ControlData,
      FieldOrNull = field
    });

    _views[block.Id] = (block.LayoutControl, view);
    return view;
  }

  /// Views whose blocks were not drawn since the last call (removed, or cut as a subtree) are
  /// disposed: a widget may own a live observable client that would otherwise leak.
  private void DisposeStaleViews()
  {
    // Ids are collected first and removed afterwards, since the dictionary cannot be changed while
    // its keys are enumerated.
    foreach (var id in _views.Keys)
      if (!_drawnViews.Contains(id))
        _staleViews.Add(id);
    foreach (var id in _staleViews)
      if (_views.Remove(id, out var cached))
        (cached.View as IDisposable)?.Dispose();
    _staleViews.Clear();
    _drawnViews.Clear();
  }

  public void Dispose()
  {
    foreach (var cached in _views.Values)
      (cached.View as IDisposable)?.Dispose();
    _views.Clear();
  }

  /// Lays the blocks out as a grid in a scroll view. While reading, the grid's width picks the
  /// column variant.
  public void Draw(Gui gui)
  {
    ReloadIfChanged();
    var node = gui.Node().Width(Size.Expand()).MaxHeight(Size.Expand())
      .PaddingRight(10f).PaddingTop(7f); // Helps mitigate some of the layout overlaps

    // A zero width means the node has not been laid out yet; picking a variant from it would
    // choose the narrowest one for one frame.
    if (!isEditMode && node.Rect.Width > 0)
    {
      // While reading, the width picks the variant; editing keeps the variant and its session
      // through every resize.
      var columns = EditLayout.ColumnsFor(node.Rect.Width);
      if (columns != _editLayout.Columns)
        ShowVariant(columns);
    }

    // A selection that no grid drew in the last frame is dropped, so a block removed, or in a
    // closed container, does not stay selected.
    if (!_session.SelectionDrawn)
      _session.SelectedLayout = null;
    _session.SelectionDrawn = false;
    // A claim starts over each frame, so a drag goes back to its source when no grid under the
    // mouse claims it.
    if (_session.Drag is { } left)
    {
      // The target falls back to the source grid when no grid claimed the drag this frame, so the
      // preview returns to where the block came from.
      left.Target = left.Claim ?? left.Source;
      left.Claim = null;
    }

    using (GuiControls.EnterScrollView(gui, node, default))
      DrawGrid(gui, _session.SelectedLayout == null);
    // The drag is over once a grid has committed its drop.
    if (_session.Drag is { Dropped: true })
      _session.Drag = null;
  }

  /// Lays the blocks out inside another widget at <paramref name="columns"/> columns;
  /// <paramref name="containerSelected"/> tells whether the row for adding blocks is drawn. In
  /// edit mode each edit is stored right away.
  public void DrawEmbedded(Gui gui, int columns, bool containerSelected)
  {
    // The container's width decides the variant even in edit mode, since an embedded grid has no
    // header of its own.
    if (columns != _editLayout.Columns)
      ShowVariant(columns);

    using (gui.Node().Width(Size.Expand()).Enter())
      DrawGrid(gui, containerSelected);

    // Embedded grids have no commit of their own, so each edit is saved as it happens.
    if (isEditMode)
      StoreEdits();
  }

  /// Draws the small floating window open over the selected block in edit mode: the
  /// widget, with the fitting alternatives to pick by; its remove command below.
  /// Closing it deselects.
  private void DrawPopover(Gui gui, Popup popover, LayoutNode anchor, LayoutBlock block)
  {
    var control = _projectScope.PluginScope.Widgets.Get(block.LayoutControl.ControlId);
    // A missing field leaves field null, and the popover falls back to the control's label.
    _dbSession.ModelCollection.TryGetById<IField>(block.LayoutControl.FldId, out var field);

    if (!popover.IsOpen())
      popover.Open();

    // Blocks wider than half the grid open the popover below them, because to their right there is
    // too little room.
    var placement = block.Width * 2 > _editLayout.Columns
      ? PopupPlacement.Anchored(anchor, 1f, 1f, 1f, 0f).Offset(0f, 6f)
      : PopupPlacement.RightOf(anchor).Offset(6f, 0f);
    using (popover.Enter(placement))
    using (gui.Node().Name("block-popover").Width(400).Enter())
    {
      GuiControls.DrawPopupBackgroundBorderAndShadow(gui, gui.CurrentNode, false);
      using (gui.Node().Width(Size.Expand()).PaddingLeft(12).PaddingRight(6).PaddingY(10)
        .FlowX().Gap(8).Enter())
      {
        // The widget first, with its field below as the context.
        using (gui.Node().Width(Size.Expand()).Gap(2).Enter())
        {
          using (gui.Node().Enter())
          {
            gui.SetTextFont(Fonts.FontSemiBold);
            var size = 15f;
            gui.SetTextSize(ref size);
            gui.DrawText(field?.Label ?? control?.Label ?? UiText.UnknownWidget);
          }

          using (gui.Node().Gap(4).FlowX().Enter())
          {
            var size = 12f;
            gui.SetTextSize(ref size);
            gui.SetTextColor(ref Colors.TextMuted);

            switch (field)
            {
              case FieldDefinition fieldDefinition:
                gui.DrawText(fieldDefinition.FieldType.Label);
                break;
              case ReferenceField reference:
                gui.DrawText(reference.RefType == RefType.Multiple
                  ? UiText.ReferencesTo
                  : UiText.ReferenceTo);
                gui.DrawText(reference.OtherEntity.Label);
                break;
              default:
                gui.DrawText(UiText.Widget);
                break;
            }
          }
        }

        if (GuiControls.IconButton(gui, Icons.Cross, new Tooltip(UiText.Close, default), 22))
          Deselect();
      }

      using (gui.Node().Width(Size.Expand()).Height(1).Enter())
        Drawing.DrawBackgroundRect(gui, ref Colors.SurfaceHover);
      using (gui.Node().Width(Size.Expand()).Padding(12f).Gap(10f).Enter())
        DrawBlockOptions(gui, block, field, control);
      using (gui.Node().Width(Size.Expand()).Height(1).Enter())
        Drawing.DrawBackgroundRect(gui, ref Colors.SurfaceHover);
      // The shortcut only removes the block while the popover's focus scope is active, so it does
      // not act while typing elsewhere.
      using (gui.Node().Width(Size.Expand()).PaddingX(12f).PaddingY(8f).Enter())
        if (GuiControls.Link(gui, UiText.RemoveFromLayout, Icons.Trash, Colors.Error,
              Colors.DangerHover) ||
            gui.State.CurrentFocusNavigationScope.IsActive() &&
            _projectScope.AppScope.Shortcuts.IsInvoked(gui, ShortcutActions.RemoveSelection))
        {
          _editLayout.RemoveLayoutBlock(block.Id);
          Deselect();
        }
    }

    // Escape closed it.
    if (!popover.IsOpen())
      Deselect();
  }

  /// The widget layout control and the span as stepping fields, edited through the
  /// active variant. The resize handles in the grid do the same by dragging.
  private void DrawBlockOptions(Gui gui, LayoutBlock block, IField? field, WidgetDefinition? control)
  {
    if (field is { })
      DrawControlChoice(gui, block, field);

    if (_views.TryGetValue(block.Id, out var view))
      using (gui.EnterDataScope(block.Id.GetHashCode()))
      {
        var result = view.View.DrawOptions(gui);
        if (result.Saved)
          StoreControlData(block.Id, result.Data);
      }

    // A one-column grid has no other width to choose.
    if (_editLayout.Columns > 1)
      using (GuiControls.EnterLabeledRow(gui, UiText.Width))
      {
        // The segments are 1-based widths, so a block of width 3 shows segment index 2 as chosen.
        var width = GuiControls.SegmentedControl(gui, ColumnLabels.AsSpan(.._editLayout.Columns), block.Width - 1);
        width.LayoutNode.Width(Size.Expand());
        if (width.Changed)
          SetWidth(block, width.Value + 1);
      }

    using (GuiControls.EnterLabeledRow(gui, UiText.Height))
    {
      var height = GuiControls.Stepper(gui, block.Height, 1, int.MaxValue);
      height.LayoutNode.Width(Size.Expand());
      // The new bottom edge is the block's top row plus the stepper value, so a change from height
      // 2 to 3 moves the bottom edge from row + 2 to row + 3.
      if (height.Changed && _editLayout.Resize(block.Id, Edges.Bottom, block.Column,
            block.Row + height.Value, out var sized))
        _editLayout.Apply(sized);
    }

    if (control?.Declaration is { Growable: true } && !IsContainer(block))
    {
      // A container's block always grows, so the choice is withheld from it.
      var grow = GuiControls.DrawLabeledCheckbox(gui, UiText.GrowWithContent, block.CanGrow);
      if (grow.Changed)
        _editLayout.SetCanGrow(block.Id, grow.Value);
    }
  }

  /// The widgets that fit the block's field, offered by name inline for few choices and in a
  /// dropdown for many. Picking one replaces the block's control and drops the saved control
  /// data, which belonged to the control before.
  private void DrawControlChoice(Gui gui, LayoutBlock block, IField field)
  {
    _choices.Clear();
    _choiceNames.Clear();
    var current = -1;
    foreach (var candidate in _projectScope.PluginScope.Widgets.All)
    {
      if (!candidate.Declaration.Fits(field))
        continue;
      if (candidate.Declaration.Id == block.LayoutControl.ControlId)
        current = _choices.Count;
      _choices.Add(candidate);
      _choiceNames.Add(candidate.Declaration.Name);
    }

    // With a single fitting widget or none there is nothing to choose.
    if (_choices.Count < 2)
      return;

    using (GuiControls.EnterLabeledRow(gui, UiText.Control))
    {
      WidgetDefinition? picked = null;
      // Up to four choices fit as segments; more go into a dropdown.
      if (_choices.Count <= 4)
      {
        var choice = GuiControls.SegmentedControl(gui, CollectionsMarshal.AsSpan(_choiceNames), current);
        choice.LayoutNode.Width(Size.Expand());
        if (choice.Changed)
          picked = _choices[choice.Value];
      }
      else
      {
        var drop = GuiControls.DropDown(gui,
          new WidgetDropDownSource(CollectionsMarshal.AsSpan(_choices)),
          current >= 0 ? _choices[current] : null,
          new GuiControls.DropDownOptions { MinWidth = 0f, HasIcons = true });
        drop.LayoutNode.Width(Size.Expand());
        if (drop.Changed)
          picked = drop.Value;
      }

      if (picked is not null)
        _editLayout.ReplaceControl(block.Id,
          block.LayoutControl with
          {
            ControlId = picked.Declaration.Id,
            ControlData = null
          },
          picked.Declaration.Growable);
    }
  }

  /// The edges a block can be resized by a grip on: those with a grid division to be resized
  /// to, so an edge against the grid's own boundary, which nothing can move, is not offered.
  private Edges ResizableEdges(LayoutBlock block)
  {
    var edges = Edges.None;
    // A one-wide (or one-high) block offers an edge only where it can widen.
    if (block.Width > 1 || _editLayout.Resize(block.Id, Edges.Left, block.Column - 1, block.Row,
          out _))
      edges |= Edges.Left;
    if (block.Width > 1 || _editLayout.Resize(block.Id, Edges.Right, block.Column + block.Width + 1,
          block.Row, out _))
      edges |= Edges.Right;
    if (block.Height > 1 || _editLayout.Resize(block.Id, Edges.Top, block.Column, block.Row - 1,
          out _))
      edges |= Edges.Top;
    if (block.Height > 1 || _editLayout.Resize(block.Id, Edges.Bottom, block.Column,
          block.Row + block.Height + 1, out _))
      edges |= Edges.Bottom;
    return edges;
  }

  /// <summary>
  /// Resizes the block to a width: first by moving its right edge, at most to the grid's end,
  /// then by moving its left edge for what is still missing.
  /// </summary>
  private void SetWidth(LayoutBlock block, int width)
  {
    // The right edge is moved first, at most to the grid's end: a block at column 4 asking for
    // width 3 in a 6-column grid reaches column 6, width 2.
    if (_editLayout.Resize(block.Id, Edges.Right, Math.Min(block.Column + width, _editLayout.Columns),
          block.Row, out var wider))
    {
      _editLayout.Apply(wider);
      block = wider;
    }

    // Whatever is still missing is taken from the left: in that case the left edge moves to 4 + 2
    // - 3 = 3.
    if (block.Width < width && _editLayout.Resize(block.Id, Edges.Left,
          block.Column + block.Width - width, block.Row, out var fullWidth))
      _editLayout.Apply(fullWidth);
  }

  /// Reads the object's current validation errors from its session, plus one per validation the
  /// object holds; no object (the root panel) has none.
  private ValidationError[] ObjectErrors()
  {
    if (_rootEntity is not { } rootEntity)
      return [];

    var errors = _dbSession.ErrorsOf(rootEntity.ObjId);
    // The object's own validations are each reported as an extra error, after the session's
    // errors.
    if (rootEntity.Validations.Count > 0)
    {
      var combined = errors;
      errors = new ValidationError[errors.Length + rootEntity.Validations.Count];
      combined.CopyTo(errors);
      var cursor = combined.Length;
      foreach (var validation in rootEntity.Validations)
      {
        errors[cursor] = new ValidationError
        {
          ObjId = rootEntity.ObjId,
          ValidationMessage =
            ValidationControl.ValidationMessageFromValidation(_projectScope.Session,
              validation.ObjId)
        };
        cursor++;
      }
    }

    return errors;
  }

  /// Draws the grid of blocks: the preview or commit of a drop aimed here, each block with its
  /// widget and, in edit mode, its handles; then the selected block's panel, the row for adding
  /// blocks (where <paramref name="addHere"/> or a leaf is selected), and the controls that remove
  /// empty rows and insert rows.
  private void DrawGrid(Gui gui, bool addHere)
  {
    // Views of blocks that were not drawn since the last grid draw are disposed.
    DisposeStaleViews();
    var errors = ObjectErrors();

    var drag = _session.Drag;
    // A block that left this grid for another one is removed here, and from every saved variant,
    // so it is not held by two grids.
    if (drag is { Dropped: true, Source: var dropSource } && dropSource == this &&
        drag.Target != this)
    {
      var moved = drag.Block.Id;
      _editLayout.RemoveLayoutBlock(moved);
      foreach (var data in _variants)
        data.Blocks.RemoveAll(x => x.Id == moved);
    }

    var rowHeight = 60f;
    var rowCount = RowTops(_editLayout.Blocks, rowHeight);
    // In edit mode the grid is two row heights taller, so the add row and a drop below the last
    // row have space.
    using var grid = gui.Node(Size.Expand(), _rowTops[rowCount] + (isEditMode ? 2f * rowHeight : 0f))
      .Enter();

    var columnWidth = gui.CurrentNode.Rect.Width / _editLayout.Columns;
    // Content is measured only once the column width has settled.
    var initialColumnWidth = 0f;
    ref var lastColumnWidth = ref gui.Storage.GetFloat(ref initialColumnWidth);
    // Measuring waits for two frames with the same column width, because a height taken while the
    // width is changing would be wrong.
    var columnUsable = columnWidth > 0 && columnWidth == lastColumnWidth;
    lastColumnWidth = columnWidth;
    var popover = ControlCore.GetPopup(gui);
    var gridOrigin = gui.CurrentNode.Rect.Position;

    // A grid under the mouse claims the drag, unless the dragged block stays with another object.
    if (drag is { InsideDragged: false } &&
        gui.CurrentNode.Rect.Contains(gui.Input.MousePosition) &&
        (drag.StaysWith is not { } staysWith || _rootEntity?.ObjId == staysWith))
      drag.Claim = this;

    var blocks = _editLayout.Blocks;
    LayoutPlan? plan = null;
    if (drag is not null && drag.Target == this)
    {
      // The drop position comes from the grid-relative top-left of the dragged block, so it snaps
      // from where the block is drawn, not from the cursor.
      var cursor = gui.Input.MousePosition - drag.Grab - gridOrigin;
      plan = _editLayout.Plan(drag.Block, RowFor(cursor.Y), (int)MathF.Round(cursor.X / columnWidth));
    }

    if (plan is { } layoutPlan)
    {
      blocks = layoutPlan.Blocks;
      // Row tops are recomputed for the planned blocks so the preview and the blocks around it use
      // the planned rows.
      rowCount = RowTops(blocks, rowHeight);
      if (!drag!.Dropped)
      {
        gui.DrawSdRect(RectOf(layoutPlan.Dragged).ToPixels(columnWidth).AddPosition(gridOrigin), 5f)
          .SolidColor(Colors.SurfaceHover);
      }
      else
      {
        _editLayout.Commit(layoutPlan);
        if (drag.Source != this)
        {
          // A block dropped in from another grid arrives in every other column variant too, at
          // most as wide as that variant.
          foreach (var variant in _variants)
          {
            // The variant being edited already holds the block from the commit above.
            if (variant.Columns == _editLayout.Columns)
              continue;
            // Wrapping a variant in an EditLayout and inserting writes the block into that
            // variant.
            new EditLayout(variant).AutoInsert(drag.Block.Id, Math.Min(drag.Block.Width, variant.Columns),
              drag.Block.Height, drag.Block.LayoutControl, drag.Block.CanGrow);
          }

          Select(drag.Block.Id);
        }
      }
    }

    LayoutBlock sized = default;
    LayoutBlock? pendingResize = null;
    LayoutBlock? selectedBlock = null;
    LayoutNode selectedNode = default;
    (Guid Id, string? Data)? savedData = null;

    foreach (var layoutBlock in blocks)
    {
      // A block dragged in from another grid shows only as the drop preview until it is dropped.
      if (drag is { Dropped: false } &&
          drag.Source != this &&
          layoutBlock.Id == drag.Block.Id)
        continue;

      using var blockScope = Systrace.BeginEvent("layoutBlock");
      var isDraggingThisBlock =
        drag is { Dropped: false } && drag.Source == this &&
        layoutBlock.Id == drag.Block.Id;
      var blockRect = RectOf(isDraggingThisBlock ? drag!.Block : layoutBlock);
      using var dataScope = gui.EnterDataAndStateScope(layoutBlock.Id.GetHashCode());
      // The dragged block's rectangle moves by the pixel offset that puts it under the cursor at
      // its grab point.
      if (isDraggingThisBlock)
        blockRect.PixelOffset += gui.Input.MousePosition - drag!.Grab - gridOrigin -
                                 blockRect.ToPixels(columnWidth).Position;

      using var node = GridNode(blockRect, isDraggingThisBlock, BlockGutter).Name("block").Enter();
      if (isDraggingThisBlock)
      {
        var zIndex = gui.State.ZIndex + 10;
        gui.SetZIndex(ref zIndex);
      }

      var selected = IsSelected(layoutBlock.Id);
      var frameRect = gui.CurrentNode.Rect;
      var result = WidgetResult.None;
      if (selected)
      {
        selectedBlock = layoutBlock;
        _session.SelectionDrawn = true;
        selectedNode = gui.CurrentNode;
      }

      var isContainer = IsContainer(layoutBlock);
      // Grips are offered on all containers, but on leaves only while they are selected.
      var resizable = isEditMode && (isContainer || selected) ? ResizableEdges(layoutBlock) : Edges.None;

      if (isEditMode && isContainer)
      {
        // A container's handle spans the whole block, in a node of its own that takes input.
        using (gui.Node(Size.Expand(), Size.Expand()).PositionRelativeToParent().Enter())
        {
          gui.SetGuiEnabled();
          HandleResizeGrip(layoutBlock, frameRect, isDraggingThisBlock, Edges.None);
        }
      }
      else if (isEditMode)
        DrawResizeGrip(Edges.None, layoutBlock, frameRect, isDraggingThisBlock);

      foreach (var edges in GripEdges)
        if (resizable.HasFlag(edges))
          DrawResizeGrip(edges, layoutBlock, frameRect, isDraggingThisBlock);

      // A leaf's content takes no input while editing.
      if (isEditMode && !isContainer)
        gui.SetGuiDisabled();
      if (isDraggingThisBlock)
        drag!.InsideDragged = true;
      var grows = Grows(layoutBlock);
      using (gui.Node(Size.Expand(), grows ? Size.Fit : Size.Expand()).Padding(ContentInset).Gap(3f)
        .Enter())
      {
        if (grows)
        {
          // Measuring while the column width is still settling would save a wrong height.
          if (columnUsable)
            _measured[layoutBlock.Id] = gui.CurrentNode.Rect.Height;
        }
        else
        {
          gui.SetClipRect(gui.CurrentNode.Rect, false); // Widgets that don't scroll
        }

        // AvailableHeight uses the plain row height, not the raised one: a block two rows high
        // gets 2 * 60 - 5 - 2 * 4 = 107 before any label.
        var availableHeight = (layoutBlock.Height * rowHeight - BlockGutter) - 2f * ContentInset;
        // Focusing waits until the block has a settled width and some height, so the scroll target
        // is not empty; the request is then used up.
        var focus = _focusFieldId is { } focusFieldId && focusFieldId == layoutBlock.LayoutControl.FldId &&
                    columnUsable && gui.CurrentNode.Rect.Height > 0;
        if (focus)
        {
          _focusFieldId = null;
          gui.State.CurrentScrollView.ScrollLeastAmountToMakeRectVisible(gui.CurrentNode.Rect, 20f, 20f);
        }

        var context = new WidgetDrawContext
        {
          Focus = focus,
          AvailableHeight = availableHeight,
          Errors = [],
          IsEditMode = isEditMode,
          EditSession = isEditMode ? _session : null,
          Selected = selected,
          Columns = layoutBlock.Width
        };

        if (_projectScope.PluginScope.Widgets.Get(layoutBlock.LayoutControl.ControlId) is not
            { } control)
        {
          gui.DrawText(
            UiText.ControlNotFound(layoutBlock.LayoutControl.ControlId));
        }
        else if (control.Declaration.Context != WidgetContext.Field)
        {
          // A control not bound to a field draws without one.
          using (gui.EnterDataScope(control.Declaration.Id.GetHashCode()))
            result = ViewFor(layoutBlock, control, field: null).Draw(gui, context);
        }
        else if (_rootEntity is not { } rootEntity)
        {
          gui.DrawText(UiText.WidgetNeedsObject(control.Label));
        }
        else if (_dbSession.ModelCollection.TryGetById<IField>(
                   layoutBlock.LayoutControl.FldId, out var field))
        {
          var labelHeight = 0f;
          if (!control.Declaration.DrawsOwnLabel)
            using (gui.Node(Size.Expand(), LabelHeight).Enter())
            {
              gui.SetClipRect(gui.CurrentNode.Rect, false); // A neighbor block in a narrower one
              var wordWrap = WordWrap.DontWrap;
              gui.SetWordWrap(ref wordWrap);
              gui.SetTextColor(ref Colors.TextMuted);
              gui.DrawText(field.Label);
              // The label takes its own height plus the 3-pixel gap, which is later taken from the
              // widget's available height.
              labelHeight = LabelHeight + 3f;
            }


          var access = Access.GetAccess(_dbSession, rootEntity.ObjId);
          var fieldAccess = access.Field(field.Id);
          if (!control.Declaration.Fits(field))
          {
            gui.DrawText(UiText.WidgetCannotDrawField(control.Label, field.Label));
          }
          else if (fieldAccess == FieldAccess.None && field.IsSeparatelyControlled)
          {
            // A separately controlled field the user may not see names that it is hidden,
            // instead of an input that could never save.
            NoAccessChip.Draw(gui, UiText.FieldHidden, UiText.FieldHiddenHint);
          }
          else
          {
            context.Errors = GuiControls.GetErrorsForFld(errors, rootEntity.ObjId, field.Id);
            context.AvailableHeight -= labelHeight;

            // Computed and structural fields never accept input, so they draw read-only
            // regardless of what the per-connection flags allow for ordinary fields.
            // Fields the server owns likewise stay read-only.
            context.ReadOnly = field is FieldDefinition fieldDefinition &&
                               (fieldDefinition.IsComputed || fieldDefinition.IsReadOnly) ||
                               _dbSession.IsServerOwned(field.Id) ||
                               fieldAccess != FieldAccess.ReadWrite;
            using (gui.EnterDataAndStateScope(field.Id.GetHashCode()))
            {
              // Read-only mode is only set when no other mode is already active.
              if (context.ReadOnly && gui.State.GuiMode == GuiMode.Default)
                gui.SetGuiReadonly();
              result = ViewFor(layoutBlock, control, field).Draw(gui, context);
              if (fieldAccess == FieldAccess.ReadOnly &&
                  field.IsSeparatelyControlled)
              {
                // A separately controlled field the user may only read says why it takes no input.
                GuiControls.AddTooltip(gui, gui.CurrentNode,
                  new Tooltip(UiText.FieldReadOnlyForYou, default));
              }
            }
          }
        }
        else
        {
          gui.DrawText(UiText.FieldNotFound(layoutBlock.LayoutControl.FldId));
        }
      }

      if (isDraggingThisBlock)
        drag!.InsideDragged = false;
      if (isEditMode && result.Saved)
        savedData = (layoutBlock.Id, result.Data);

      if (selected)
      {
        // Over the block's content.
        var zIndex = gui.State.ZIndex + 3;
        gui.SetZIndex(ref zIndex);
        gui.DrawSdRect(frameRect, 5f).Stroke(Colors.Focus, 2f);

        var active = _resize is { } resize && resize.Id == layoutBlock.Id ? resize.Edges : Edges.None;
        // The resize handles read as bars, not squares: centered on each edge
        // of the block.
        DrawHandleCenter(frameRect.LeftCenter, new(6, 16), 3f, Edges.Left, resizable, active);
        DrawHandleCenter(frameRect.TopCenter, new(16, 6), 3f, Edges.Top, resizable, active);
        DrawHandleCenter(frameRect.RightCenter, new(6, 16), 3f, Edges.Right, resizable, active);
        DrawHandleCenter(frameRect.BottomCenter, new(16, 6), 3f, Edges.Bottom, resizable, active);
        DrawHandleCenter(frameRect.TopLeft, new(8, 8), 2f, Edges.Left | Edges.Top, resizable, active);
        DrawHandleCenter(frameRect.TopRight, new(8, 8), 2f, Edges.Top | Edges.Right, resizable,
          active);
        DrawHandleCenter(frameRect.BottomLeft, new(8, 8), 2f, Edges.Left | Edges.Bottom, resizable,
          active);
        DrawHandleCenter(frameRect.BottomRight, new(8, 8), 2f, Edges.Right | Edges.Bottom, resizable,
          active);
      }
    }

    if (savedData is { } storedData)
      StoreControlData(storedData.Id, storedData.Data);

    // The popover is not shown while a drag or resize is in progress.
    if (selectedBlock is { } popoverBlock && drag is null && _resize is null)
      DrawPopover(gui, popover, selectedNode, popoverBlock);

    if (isEditMode && drag is null &&
        (addHere || selectedBlock is { } selectedLeaf && !IsContainer(selectedLeaf)))
      DrawEndHandle();

    // A resize takes effect after the frame.
    if (pendingResize is { } pending)
    {
      sized = pending;
      _projectScope.ManagedGui.RunAfterFrame(ApplyResize);
    }

    if (drag is null && _resize is null && isEditMode)
    {
      // An empty row offers its removal; a seam between rows offers inserting a row.
      Gap? removedRow = null;
      for (var row = 0; row < rowCount; row++)
        for (var column = 0; column < _editLayout.Columns; column++)
          if (_editLayout.GapAt(gui.Storage.Scratch, row, column, out var gap))
          {
            if (DrawDeleterRow(gap))
              removedRow = gap;
            // A gap spans several columns, so scanning jumps past its end so each gap is drawn
            // once.
            column = gap.Column + gap.Width - 1; // Skip other part of gap
          }

      // Rows are removed and inserted after their loops, so the loops scan a fixed layout.
      if (removedRow is { } removed)
        _editLayout.RemoveRow(gui.Storage.Scratch, removed);

      Seam? seam = null;
      for (var row = 0; row < rowCount; row++)
      for (var column = 0; column < _editLayout.Columns; column++)
      {
        // A selected block's own edges are resize handles, not places to insert a row.
        if (selectedBlock is { } selectedEdge &&
            (selectedEdge.Row == row || selectedEdge.Row + selectedEdge.Height == row) &&
            column >= selectedEdge.Column && column < selectedEdge.Column + selectedEdge.Width)
          continue;
        if (_editLayout.SeamAt(row, column, out var candidate) &&
            DrawInsertRow(candidate, column))
          seam = candidate;
      }

      if (seam is { } inserted)
        _editLayout.InsertRow(gui.Storage.Scratch, inserted);
    }

    return;

    // Maps a grid row index to its pixel top. Rows past the last laid row continue at the plain
    // row height, so a drop or resize can aim below the grid: with rowHeight 60 and 3 rows ending
    // at 180, row 5 sits at 180 + 2 * 60 = 300. Negative rows clamp to the grid's top.
    float EdgeTop(int row) =>
      row < 0
        ? 0f
        : row <= rowCount
          ? _rowTops[row]
          : _rowTops[rowCount] + (row - rowCount) * rowHeight;

    // Picks the row edge nearest to a pixel y, so a block snaps to the closest seam rather than to
    // the row the cursor is inside. Ties keep the lower row, since only a strictly smaller
    // distance replaces the best.
    int RowFor(float y)
    {
      var row = 0;
      var best = float.MaxValue;
      // A drop can land up to two rows past the last one.
      for (var r = 0; r <= rowCount + 2; r++)
      {
        var distance = MathF.Abs(y - EdgeTop(r));
        if (distance < best)
        {
          best = distance;
          row = r;
        }
      }

      return row;
    }

    // The grid rectangle of a block: its columns, and its rows in pixels.
    GridRect RectOf(LayoutBlock layoutBlock)
    {
      var top = EdgeTop(layoutBlock.Row);
      var bottom = EdgeTop(layoutBlock.Row + layoutBlock.Height);
      return new(layoutBlock.Column, layoutBlock.Width, new(0, top), new(0, bottom - top));
    }

    // A block's x, width and pixel offset ease towards the target; after a change of the column
    // count it jumps there, and a block following the cursor jumps in position.
    LayoutNode GridNode(GridRect target, bool followsCursor, float gutter)
    {
      // The stored rectangle is keyed by the node's scope, so each block eases from where it was
      // last drawn.
      ref var current = ref gui.Storage.GetStruct(target);
      var initialColumnCount = 0;
      ref var seenColumnCount = ref gui.Storage.GetInt(ref initialColumnCount);
      // After a column count change positions jump to the target, since easing between grids with
      // different column widths would move blocks across the wrong space.
      if (seenColumnCount == _editLayout.Columns)
      {
        Motion.Ease(gui, ref current.Column, target.Column, 20f);
        Motion.Ease(gui, ref current.Span, target.Span, 20f);
        Motion.Ease(gui, ref current.PixelOffset, target.PixelOffset, 20f);
        Motion.Ease(gui, ref current.PixelSize, target.PixelSize, 20f);
      }
      else
      {
        current = target;
        seenColumnCount = _editLayout.Columns;
      }

      // A block held by the cursor follows it without lag.
      if (followsCursor)
      {
        current.Column = target.Column;
        current.PixelOffset = target.PixelOffset;
      }

      return NodeAt(current, gutter);
    }

    // A node at a grid rectangle, placed relative to the grid and inset by half the gutter on
    // each side.
    LayoutNode NodeAt(GridRect rect, float gutter) =>
      gui.Node().Width(Size.Percentage(rect.Span / _editLayout.Columns))
        .AddWidth(rect.PixelSize.X - gutter, 1)
        .Height(MathF.Max(0f, rect.PixelSize.Y - gutter))
        .PositionRelativeToParent(rect.Column / _editLayout.Columns, 0f, 0f, 0f)
        .SelfOffset(rect.PixelOffset + new Vector2(gutter * .5f, gutter * .5f));

    // A handle of the given size centered on a point of the frame, filled with the accent color
    // while it is being dragged.
    void DrawHandleCenter(Vector2 center, Vector2 size, float radius, Edges edges,
      Edges resizable, Edges resizing)
    {
      if (!resizable.HasFlag(edges))
        return;
      gui.DrawSdRect(new PgRect(center - size * .5f, size), radius)
        .SolidColor(resizing == edges ? Colors.Accent : Colors.Surface)
        .Stroke(Colors.Accent, 1.5f);
    }

    void ApplyResize() => _editLayout.Apply(sized);

    // The row below the last one, with the links that add a field, a widget or a group, and the
    // state of the active variant with the link back to the generated layout.
    void DrawEndHandle()
    {
      var bounds = RectOf(new LayoutBlock()
      {
        Id = Guid.Empty,
        Row = rowCount,
        Column = 0,
        Width = _editLayout.Columns,
        Height = 1,
        LayoutControl = new()
      });

      using (NodeAt(bounds, BlockGutter).PaddingX(ContentInset).FlowX().Gap(16f).ContentAlignY(.5f)
        .Enter())
      {
        gui.SetGuiEnabled();
        if (_rootEntity is { } rootEntity && _fieldLabel is { } fieldLabel &&
            GuiControls.Link(gui, fieldLabel, Icons.Plus, null, null))
          AddField(rootEntity);
        if (GuiControls.Link(gui, UiText.Widget, Icons.Plus, null, null))
          AddWidget();
        if (GuiControls.Link(gui, BaseModelText.Group, Icons.Plus, null, null))
          Insert(BuiltInWidgets.Group, new LayoutSize(_editLayout.Columns, 2), true);

        gui.Node().Width(Size.Expand());
        var stored = IsStored(_editLayout.Columns);
        using (gui.Node().Enter())
        {
          var size = 12f;
          gui.SetTextSize(ref size);
          gui.SetTextColor(ref Colors.TextMuted);
          if (_editLayout.Version > 0)
            gui.DrawText(UiText.Edited);
          else if (stored)
            gui.DrawText(UiText.Saved);
          else
            gui.DrawText(UiText.AutoGenerated);
        }

        if ((stored || _editLayout.Version > 0) &&
            GuiControls.Link(gui, UiText.UseAutoGenerated, null, Colors.TextMuted, Colors.TextTitle))
          ResetVariant();
      }
    }

    // A grip on the given edges of a block (or on the whole block for none): it sits on the
    // frame, half outside, above the block's content.
    void DrawResizeGrip(Edges edges, LayoutBlock layoutBlock, PgRect frameRect, bool isDraggingThisBlock)
    {
      var horizontal = (edges & (Edges.Left | Edges.Right)) != 0;
      var vertical = (edges & (Edges.Top | Edges.Bottom)) != 0;

      var fromRight = edges.HasFlag(Edges.Right) ? 1f : 0f;
      var fromBottom = edges.HasFlag(Edges.Bottom) ? 1f : 0f;
      // An edge grip is ResizeGrip wide and sits centered on its edge, half of it outside the
      // block.
      using var gripNode = gui.Node(horizontal ? ResizeGrip : Size.Percentage(1), vertical ? ResizeGrip : Size.Percentage(1))
        .PositionRelativeToParent(fromRight, fromBottom, fromRight, fromBottom).SelfOffset(new Vector2(
          horizontal ? (fromRight - .5f) * ResizeGrip : 0f,
          vertical ? (fromBottom - .5f) * ResizeGrip : 0f)).Enter();

      var zIndex = gui.State.ZIndex + 2; // Above the block's content.
      gui.SetZIndex(ref zIndex);
      gui.SetGuiEnabled();

      HandleResizeGrip(layoutBlock, frameRect, isDraggingThisBlock, edges);
    }

    // A click on a grip selects the block; a drag on an edge grip resizes it by those edges, and
    // a drag on the block's own grip moves it. Both take effect from the next frame.
    void HandleResizeGrip(LayoutBlock layoutBlock, PgRect frameRect, bool isDraggingThisBlock, Edges edges)
    {
      var handleInteractable = gui.CurrentNode.GetInteractable();
      var resizing = Edges.None;
      if (_resize is { } ongoing && ongoing.Id == layoutBlock.Id)
        resizing = ongoing.Edges;
      else if (handleInteractable.OnHover())
        resizing = edges;

      // A click that ends a drag is not taken as a selection.
      if (handleInteractable.OnClick(MouseButtons.Left) &&
          !handleInteractable.OnDragEnd(MouseButtons.Left))
        Select(layoutBlock.Id);

      if (resizing != Edges.None)
        gui.SetCursor(Cursor(resizing));
      else if (handleInteractable.OnHover() || isDraggingThisBlock)
        gui.SetCursor(PgCursor.Move);

      var dragArgs = default(DragArgs);
      if (handleInteractable.OnDrag(ref dragArgs, MouseButtons.Left))
      {
        var state = _resize;
        // A resize starts only when no move is under way and the grip is on an edge; the
        // whole-block grip starts a move.
        if (state is null && drag is null && edges != Edges.None)
          state = new ResizeState(layoutBlock.Id, edges);

        if (state is { } gridResizing && gridResizing.Id == layoutBlock.Id)
        {
          Resize(gridResizing, dragArgs.CurrentDragPosition);
          // The new state is stored after the frame, so the rest of this frame still sees the
          // state it started with.
          _projectScope.ManagedGui.RunAfterFrame(() => _resize = gridResizing);
        }
        else if (drag is null)
        {
          // A widget bound to the object stays with it: it can only be dropped into grids of
          // the same object.
          Guid? containerObjId = null;
          if (_projectScope.PluginScope.Widgets.Get(layoutBlock.LayoutControl.ControlId) is
              { Declaration.Context: not WidgetContext.None })
            containerObjId = _rootEntity?.ObjId;
          // The grab is the cursor's offset within the block, kept for the whole drag so the block
          // stays under the same point.
          var grab = dragArgs.DragStartPosition - gridOrigin - RectOf(layoutBlock).ToPixels(columnWidth).Position;
          var dragged = new LayoutDrag(this, layoutBlock, grab, containerObjId);
          _projectScope.ManagedGui.RunAfterFrame(() => _session.Drag = dragged);
        }
      }

      if (handleInteractable.OnDragEnd(MouseButtons.Left))
      {
        _projectScope.ManagedGui.RunAfterFrame(() =>
        {
          if (_session.Drag is { } dragging)
            dragging.Dropped = true;
          _resize = null;
        });
      }

      if (handleInteractable.OnHover() || isDraggingThisBlock || resizing != Edges.None)
        gui.DrawSdRect(frameRect, 5f)
          .Stroke(Colors.GridLine, 2f);
    }

    void Resize(ResizeState value, Vector2 cursor)
    {
      var gridCursor = cursor - gridOrigin;
      // The cursor snaps to the nearest column and row edges, not the cell it is in.
      var cursorColumn = (int)MathF.Round(gridCursor.X / columnWidth);
      var cursorRow = RowFor(gridCursor.Y);
      if (_editLayout.Resize(value.Id, value.Edges, cursorColumn, cursorRow, out var resized))
        pendingResize = resized;
    }

    // Draws an empty stretch of a row, and reports whether its remove link was clicked.
    bool DrawDeleterRow(Gap gap)
    {
      var bounds = RectOf(new LayoutBlock()
      {
        Id = Guid.Empty,
        Row = gap.Row,
        Column = gap.Column,
        Width = gap.Width,
        Height = 1,
        LayoutControl = new()
      });

      using var rowScope = gui.EnterDataAndStateScope(HashCode.Combine(gap.Row, gap.Column, gap.Width));
      using var control = NodeAt(bounds, BlockGutter).PaddingLeft(10f).PaddingRight(6f).FlowX().Gap(8f)
        .ContentAlignY(.5f).Enter();
      var hovered = InteractableElementUtils.PassThroughPropagation(
        InteractableElementUtils.IgnorePropagation(gui.CurrentNode.GetInteractable())).OnHover();
      var frameRect = gui.CurrentNode.Rect;
      var color = hovered ? Colors.BorderHover : Colors.GridLine;
      // Dashed lines around the frame, over a soft panel.
      var columns = (int)((frameRect.Width + 3) / 7);
      var rows = (int)((frameRect.Height + 3) / 7);
      gui.DrawSdBackgroundRect(6f).SolidColor(hovered ? Colors.SurfaceHover : Colors.SurfaceSubtle);
      Drawing.DrawLinesX(gui, frameRect.TopLeft, 7, 1, columns, color, 4);
      Drawing.DrawLinesX(gui, frameRect.BottomLeft - new Vector2(0, 1), 7, 1, columns, color, 4);
      Drawing.DrawLinesY(gui, frameRect.TopLeft, 7, 1, rows, color, 4);
      Drawing.DrawLinesY(gui, frameRect.TopRight - new Vector2(1, 0), 7, 1, rows, color, 4);

      using (gui.Node().Width(Size.Expand()).Enter())
      {
        var size = 12f;
        gui.SetTextSize(ref size);
        gui.SetTextColor(ref Colors.TextMuted);
        gui.DrawText(UiText.EmptyRow);
      }

      // The remove link is only shown while hovering, so a click on an empty row outside the link
      // does nothing.
      return hovered && GuiControls.Link(gui, UiText.RemoveRow, Icons.Trash,
        Colors.Error, Colors.DangerHover);
    }

    /// The seam above a row, hoverable per column: a click inserts an empty row at it.
    bool DrawInsertRow(Seam seam, int column)
    {
      using var scope = gui.EnterDataAndStateScope(HashCode.Combine(seam.Row, column));
      // Taller while hovered, so the button over it stays hovered.
      var initialHovered = false;
      ref var wasHovered = ref gui.Storage.GetBool(ref initialHovered);
      // The hover from the last frame decides this frame's height, so the seam grows under the
      // cursor and does not flicker.
      var height = wasHovered ? 20f : 9f;
      using var seamNode = gui.Node(columnWidth, height)
        .PositionRelativeToParent()
        .SelfOffset(new Vector2(column * columnWidth, EdgeTop(seam.Row) - height * .5f))
        .Enter();
      // The seam is raised well above the blocks so it takes the hover over the neighboring
      // blocks' edges.
      var zIndex = gui.State.ZIndex + 100;
      gui.SetZIndex(ref zIndex);
      gui.SetGuiEnabled();
      var interactable = gui.CurrentNode.GetInteractable();
      wasHovered = interactable.OnHover();
      if (!wasHovered)
        return false;

      gui.SetCursor(PgCursor.Crosshair);
      var line = new PgRect(gridOrigin.X + seam.Column * columnWidth + 4,
        gridOrigin.Y + EdgeTop(seam.Row) - 1, seam.Width * columnWidth - 8, 2);
      Drawing.DrawRect(gui, ref line, ref Colors.Accent);
      using (gui.Node().Height(20).PaddingLeft(6).PaddingRight(8).FlowX().Gap(4).ContentAlignY(.5f)
        .PositionRelativeToParent(.5f, .5f, .5f, .5f).Enter())
      {
        gui.DrawSdBackgroundRect(10f).SolidColor(Colors.Accent);
        Icons.DrawIcon(gui, Icons.Plus, 10f, Colors.OnAccent);
        gui.SetTextFont(Fonts.FontMedium);
        var size = 12f;
        gui.SetTextSize(ref size);
        gui.SetTextColor(ref Colors.OnAccent);
        gui.DrawText(UiText.InsertRow);
      }

      return interactable.OnClick(MouseButtons.Left);
    }
  }

  /// The cursor for resizing a block by the given edges.
  internal static PgCursor Cursor(Edges edges)
  {
    var horizontal = edges.HasFlag(Edges.Left) || edges.HasFlag(Edges.Right);
    var vertical = edges.HasFlag(Edges.Top) || edges.HasFlag(Edges.Bottom);
    // Corner grips whose edges are both on the left and top, or both on the right and bottom, get
    // the NW-SE cursor; the other corners get NE-SW.
    return horizontal && vertical
      ? edges.HasFlag(Edges.Left) == edges.HasFlag(Edges.Top)
        ? PgCursor.NwseResize
        : PgCursor.NeswResize
      : horizontal ? PgCursor.HorizontalResize
      : vertical ? PgCursor.VerticalResize
      : PgCursor.Default;
  }

  // A block's place: its columns as grid cells, its rows in pixels.
  private struct GridRect(float column, float span, Vector2 pixelOffset, Vector2 pixelSize)
  {
    public float Column = column, Span = span;
    public Vector2 PixelOffset = pixelOffset, PixelSize = pixelSize;

    public readonly PgRect ToPixels(float columnWidth) =>
      new(new Vector2(Column * columnWidth + PixelOffset.X, PixelOffset.Y),
        new Vector2(Span * columnWidth + PixelSize.X, PixelSize.Y));
  }

  private readonly record struct ResizeState(Guid Id, Edges Edges);
}
