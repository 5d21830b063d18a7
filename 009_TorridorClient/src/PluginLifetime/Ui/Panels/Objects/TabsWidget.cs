using System.Numerics;
using System.Text.Json.Serialization;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using RalnoNia;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

// The Tabs block shows each tab as its own block layout rendered inside the block, below a tab bar.
// The tab list persists in the stored widget data; the active tab is local view state, not persisted.

internal sealed class TabsWidget : IWidget, ILayoutContainer, IDisposable
{
	// The widget definition, registered under the TabsWidget key.
	public static WidgetUiDefinition Ui(ProjectScope projectScope) =>
		new() { Key = "BaseModel::TabsWidget", Create = setup => new TabsWidget(projectScope, setup) };

	// A tab: its persisted definition plus the block layout view rendered inside it.
	private sealed class Tab : ILayoutSource
	{
		public readonly LayoutTab Data;
		public readonly BlockLayoutView View;
		/// <summary>
		/// Set by Store while the tab's view draws; Draw clears it after drawing and turns it into
		/// a save of the whole tab list.
		/// </summary>
		public bool Stored;
		private readonly TabsWidget _owner;

		public Tab(LayoutTab data, TabsWidget owner)
		{
			Data = data;
			_owner = owner;
			View = new BlockLayoutView(owner._rootEntity, owner._projectScope, owner._session, this);
		}

		/// <summary>
		/// A tab with no stored layout reads as an empty layout array, matching what new tabs start
		/// with.
		/// </summary>
		public string Json => Data.Layout ?? "[]";
		/// <summary>
		/// The version is always zero for tab layouts.
		/// </summary>
		public int Version => 0;

		// Generated layouts come from the root entity's definition; none without a root entity.
		public List<LayoutData> Generated()
		{
			if (_owner._rootEntity is not { } rootEntity)
				return [];
			return TabsWidget.Generated(rootEntity.GetEntityDefinition());
		}

		// Stores the tab's layout json and flags it for saving.
		public void Store(string json)
		{
			Data.Layout = json;
			Stored = true;
		}
	}

	private readonly ProjectScope _projectScope;
	private readonly DbSession _session;
	// Root entity for layout generation, when the block is shown for a present root entity.
	private readonly RootEntity? _rootEntity;
	private readonly List<Tab> _tabs = [];
	private int _activeTab;
	private bool _changed;

	private TabsWidget(ProjectScope projectScope, WidgetSetup setup)
	{
		_projectScope = projectScope;
		_session = setup.Session;
		// The root entity is kept only when the id resolves to a present RootEntity; otherwise
		// layout generation yields no layouts.
		if (setup.ObjIdOrNull is { } id
			&& setup.Session.LookupObj<RootEntity>(id) is { Presence: ObjPresence.Present } rootObj)
			_rootEntity = rootObj.Value;
		foreach (var tab in Read(setup.Data).Tabs) _tabs.Add(new Tab(tab, this));
	}

	// The default detail layout for the entity.
	public static List<LayoutData> Generated(EntityDefinition entity) =>
		[DefaultLayouts.Detail(entity)];

	// The persisted layout data, defaulting to no tabs when the block was just created.
	public static TabsData Read(string data) =>
		string.IsNullOrEmpty(data) ? new TabsData() : SafeJson.Deserialize<TabsData>(data, CompactJson.Options).Item1 ?? new TabsData();

	// Writes the tab tree in the compact json dialect.
	public static string Write(TabsData data) => System.Text.Json.JsonSerializer.Serialize(data, CompactJson.Options);

	// Draws the tab bar plus the active tab's layout inside a data scope keyed by the tab.
	public WidgetResult Draw(Gui gui, WidgetDrawContext context)
	{
		foreach (var t in _tabs)
		{
			// Keeps every tab's view in step with the block's edit mode, not only the active one,
			// so hidden tabs never stay in edit mode.
			if (context.IsEditMode && !t.View.IsEditMode)
				t.View.EnterEditMode(context.EditSession);
			else if (!context.IsEditMode && t.View.IsEditMode)
				t.View.CancelEdit();
		}
		using (gui.Node().Width(Size.Expand()).MinHeight(context.AvailableHeight).Gap(6).Enter())
		{
			DrawTabBar(gui, context.IsEditMode);
			if (_tabs.Count == 0)
			{
				gui.SetTextColor(ref Colors.TextMuted);
				gui.DrawText(context.IsEditMode ? UiText.AddTabsInBlockOptions : UiText.NoTabs);
			}
			else
			{
				// The tab's id scopes the state of its layout.
				using var scope = gui.EnterDataScope(HashCode.Combine(_tabs[_activeTab].Data.Id, 1));
				_tabs[_activeTab].View.DrawEmbedded(gui, context.Columns, context.Selected);
			}
		}
		// Tab layout edits stored during drawing mark the widget as changed.
		foreach (var t in _tabs)
			if (t.Stored)
			{
				t.Stored = false;
				_changed = true;
			}
		return TakeChanges();
	}

	public WidgetResult DrawOptions(Gui gui)
	{
		// Tab rows: rename in place, remove, and reorder.
		var rows = gui.GetRowList<Guid>();
		// Remembered before the rows apply, so the active tab can be found again after reordering.
		var activeTabData = _tabs.Count > 0 ? _tabs[_activeTab] : null;
		Tab? removed = null;
		using (rows.Begin(gui))
		{
			foreach (var tab in _tabs)
			{
				using var r = rows.Row(gui, tab.Data.Id);
				var name = gui.TextInput(tab.Data.Name, new GuiControls.TextInputOptions { BorderOnlyOnHover = true, Width = Size.Expand(), MinWidth = 0 });
				if (name.Changed)
				{
					tab.Data.Name = name.Value;
					_changed = true;
				}
				if (rows.RemoveButton(gui, UiText.RemoveTab))
					removed = tab;
			}
		}
		// Applies reordering and removal; a removed tab's view is disposed and the active tab
		// follows the tab it pointed at.
		if (rows.Apply(_tabs))
		{
			removed?.View.Dispose();
			// If the active tab was removed, the index is clamped into range instead; with no tabs
			// left it becomes 0, which Draw never indexes because it checks for an empty list
			// first.
			var restored = activeTabData == null ? -1 : _tabs.IndexOf(activeTabData);
			_activeTab = restored >= 0 ? restored : Math.Clamp(_activeTab, 0, Math.Max(0, _tabs.Count - 1));
			_changed = true;
		}
		// The add button is an always-visible affordance, like a list's add button.
		if (gui.Link(UiText.AddTab, Icons.Plus, null, null))
		{
			_tabs.Add(new Tab(new LayoutTab { Id = Guid.NewGuid(), Name = UiText.NewTab, Layout = "[]" }, this));
			// A newly added tab becomes the active one.
			_activeTab = _tabs.Count - 1;
			_changed = true;
		}
		return TakeChanges();
	}

	private WidgetResult TakeChanges()
	{
		if (!_changed)
			return WidgetResult.None;
		_changed = false;
		// Saves every tab's definition, not just the changed one, since the stored data holds the
		// whole list.
		return WidgetResult.Save(Write(new TabsData { Tabs = _tabs.Select(x => x.Data).ToList() }));
	}

	// Draws the tab headers with an eased underline under the active tab.
	private void DrawTabBar(Gui gui, bool editMode)
	{
		using var scope = gui.Node().Width(Size.Expand()).Enter();
		using (gui.Node().Width(Size.Expand()).Height(32).FlowX().ContentAlignY(0.5f).Gap(2).Enter())
		{
			var bar = gui.CurrentNode.ComputeInnerRect();
			// One rect per tab, so the underline can read the active tab's rect after all headers
			// are laid out.
			var rects = gui.Storage.Scratch.PushArray<PgRect>(_tabs.Count);
			for (var i = 0; i < _tabs.Count; i++)
			{
				using var tagScope = gui.EnterDataScope(_tabs[i].Data.Id.GetHashCode());
				rects[i] = DrawTab(gui, i, editMode);
			}
			// The indicator docks under the active tab and glides to changed tabs for a moment.
			if (_tabs.Count > 0)
			{
				// Relies on _activeTab being in range whenever tabs exist.
				var active = rects[_activeTab];
				// Eases the offset from the bar's left edge and the width together; for example, a
				// tab at X 140 in a bar at X 100 eases towards (40, width).
				var eased = Motion.Ease(gui, new Vector2(active.X - bar.X, active.Width), 20);
				gui.DrawRect(new PgRect(bar.X + eased.X, active.Bottom - 2, eased.Y, 2), Colors.Accent);
			}
		}
		// Strip divider.
		using var dividerScope = gui.Node().Width(Size.Expand()).Height(1).Enter();
		gui.DrawBackgroundRect(ref Colors.SurfaceActive);
	}

	// A left click switches to the tab after the frame; in edit mode the context menu
	// offers the tab's layout as json.
	private PgRect DrawTab(Gui gui, int i, bool editMode)
	{
		var tab = _tabs[i];
		using (gui.Node().Height(32).PaddingX(10).FlowX().ContentAlignY(0.5f).Gap(6).Enter())
		{
			var interactable = gui.CurrentNode.GetInteractable();
			if (interactable.OnClick(MouseButtons.Left))
				_projectScope.ManagedGui.RunAfterFrame(() => _activeTab = i);
			// Offers the tab's layout as a json download.
			if (editMode && interactable.OnContextClick())
			{
				// Captured now so the menu action downloads this tab even if the loop variable or
				// tab order changes before it runs.
				var data = tab.Data;
				gui.OpenContextMenu(menu => menu.Add(UiText.SaveAsJson, Icons.Download, () => DownloadLayoutJson(data)));
			}
			if (i != _activeTab)
				gui.SetTextColor(ref Colors.TextSecondary);
			gui.DrawText(tab.Data.Name);
			tab.View.DrawTabDecoration(gui);
			return gui.CurrentNode.Rect;
		}
	}

	// Saves a tab's layout as a json file named after the tab.
	private static void DownloadLayoutJson(LayoutTab tab) =>
		ClientData.Run(UiText.DownloadLayout, () => ClientData.Files.Save(tab.Name + ".json", System.Text.Encoding.UTF8.GetBytes(tab.Layout ?? "[]")));

	// Focuses a field in one of the tabs (active tab first) and switches to the tab holding it.
	public bool FocusField(Guid fieldId)
	{
		// The bounds check guards the case of no tabs, where _activeTab is 0.
		if (_activeTab < _tabs.Count && _tabs[_activeTab].View.FocusField(fieldId))
			return true;
		for (var i = 0; i < _tabs.Count; i++)
			if (i != _activeTab && _tabs[i].View.FocusField(fieldId))
			{
				// Switches to the tab that accepted the focus so the field becomes visible.
				_activeTab = i;
				return true;
			}
		return false;
	}

	public void Dispose()
	{
		foreach (var tab in _tabs) tab.View.Dispose();
	}
}
