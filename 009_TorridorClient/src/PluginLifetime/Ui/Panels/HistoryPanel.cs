/*
 * Shows the project's commit feed on the left of a resizable split and the objects changed by the
 * selected commit on the right. Each frame compares the sync layer's change-set version with the
 * last one seen and, when no head request is pending, fetches the newest page. Three pickers
 * deliver head pages, older pages and object pages asynchronously. Head pages are merged at the
 * front of _commits and older pages are appended at the back, so the list stays newest-first.
 * Selecting a commit resets _objects, which then grows page by page.
 */
using RalnoNia;
using Torridor.BaseModel.Ui.Controls;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Ui;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;
using Torridor.BaseModel.Routes;
using Torridor.BaseModel.Entities;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using static Torridor.Ui.UiText;
using System.Collections.Generic;
using Size = RalnoNia.Size;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>Commit history — pages of commits, newest first, each selectable to list the objects it changed and their events.</summary>
internal class HistoryPanel : IPanel {
	private ProjectScope _projectScope;
	private readonly string _link;
	private const int CommitPageSize = 50;
	private const int ObjectPageSize = 50;
	private readonly List<HistoryCommitSummary> _commits;
	private bool _loaded;
	private bool _reachedEnd;
	private int _changeSetVersion;
	private HistoryCommitSummary? _selected;
	private readonly List<HistoryObjectChanges> _objects;
	private ResizableSplitState _split;

	public HistoryPanel(ProjectScope projectScope) {
		_projectScope = projectScope;
		_link = RouteLinks.Link(new HistoryRoute());
		_commits = [];
		// Starts at -1 so the first frame sees a different version and requests the head page, as
		// long as the sync version is not itself -1.
		_changeSetVersion = -1;
		_objects = [];
		_split = new(0.5f);
	}

	public void DrawGui(Gui gui, bool focused) {
		var commitPicker = gui.GetPicker<HistoryCommitSummary[]>();
		var olderPicker = gui.GetPicker<HistoryCommitSummary[]>();
		var objectsPicker = gui.GetPicker<HistoryObjectChanges[]>();

		// The version is recorded only when a request is actually sent, so a change that arrives
		// while a head request is still open is caught on a later frame once the picker closes.
		if (_changeSetVersion != _projectScope.Sync.ChangeSetVersion && !commitPicker.IsOpen()) {
			_changeSetVersion = _projectScope.Sync.ChangeSetVersion;
			commitPicker.Open(_projectScope.ServerProcedures.GetCommits(CommitId.Newest, CommitPageSize));
		}

		if (commitPicker.TryGetPicked(out var newest)) {
			MergeNewest(newest);
			_loaded = true;
		}

		if (olderPicker.TryGetPicked(out var older)) {
			_commits.AddRange(older);
			// A short page marks the end of history. A final page of exactly 50 leaves _reachedEnd
			// false, and the next request, returning fewer, sets it.
			_reachedEnd = older.Length < CommitPageSize;
		}

		if (objectsPicker.TryGetPicked(out var objects)) {
			_objects.AddRange(objects);
		}

		gui.CurrentNode.Padding(10);
		using (gui.Node(Size.Expand()).FlowX().Enter()) {
			var split = ResizableSplit.Horizontal(gui, ref _split, reserveHandle: true, new() {
				HandleWidth = 10,
				MinPrimaryWidth = 100,
				MinSecondaryWidth = 100,
				ControlledSide = ResizableSplitSide.Secondary,
				HandleColor = Colors.Divider,
				HandleHoverColor = Colors.AccentHover
			});

			using (split.Primary.Enter()) {
				DrawCommitList(gui, olderPicker, objectsPicker);
			}

			split.DrawHandle(gui, ref _split);

			using (split.Secondary.Enter()) {
				DrawSelectedCommit(gui, objectsPicker);
			}
		}
	}

	/// <summary>Inserts a newly arrived head page, dropping any overlap already loaded as history — the backlog only
	/// ever appends, while a second live commit shifts the whole feed.</summary>
	private void MergeNewest(HistoryCommitSummary[] page) {
		// Page is newest-first, the loaded feed starts at the newest the client has seen.
		int overlap = 0;
		if (_commits.Count > 0) {
			// Counts the leading page entries that are newer than the current head. Example: with
			// 10, 9, 8 loaded, a page of 12, 11, 10, 9 gives overlap 2.
			while (overlap < page.Length && page[overlap].CommitId > _commits[0].CommitId) {
				overlap += 1;
			}
		}

		// When every page entry is newer, for example a page of 16, 15, 14, 13 against head 10,
		// the page may not reach the loaded commits. The feed is then replaced and _reachedEnd is
		// recomputed from the page size.
		if (_commits.Count == 0 || overlap == page.Length) {
			// Either the very first page, or no overlap with what is loaded — the head page is authoritative.
			_commits.Clear();
			_commits.AddRange(page);
			_reachedEnd = page.Length < CommitPageSize;
		}
		else {
			// Only the newer prefix is inserted. In the example, 12 and 11 go in front, giving 12,
			// 11, 10, 9, 8; an overlap of 0 inserts nothing.
			_commits.InsertRange(0, page.AsSpan()[..overlap]);
		}
	}

	private void DrawCommitList(Gui gui, Picker<HistoryCommitSummary[]> older, Picker<HistoryObjectChanges[]> objects) {
		var session = _projectScope.Session;

		using var scroll = gui.EnterScrollView(gui.Node(Size.Expand()));
		if (!_loaded) {
			gui.DrawSpinner();
			return;
		}

		foreach (var (i, item) in gui.GetClippedListIterator(_commits.Count)) {
			var commit = _commits[i];
			using (item.Width(Size.Expand()).ContentAlignY(0.5f).PaddingX(6).Height(28).FlowX().Gap(8).Enter()) {
				var interact = gui.CurrentNode.GetInteractable();
				if (interact.OnClick(MouseButtons.Left)) {
					// Clicking the commit that is already selected keeps its loaded objects. A new
					// selection clears them and requests the first page from offset 0.
					if (_selected?.CommitId != commit.CommitId) {
						_selected = commit;
						_objects.Clear();
						objects.Open(_projectScope.ServerProcedures.GetCommitObjects(commit.CommitId, 0, ObjectPageSize));
					}
				}

				if (_selected?.CommitId == commit.CommitId) {
					gui.DrawSdBackgroundRect(4).SolidColor(Colors.SurfaceActive);
				}
				else if (interact.OnHover()) {
					gui.DrawSdBackgroundRect(4).SolidColor(Colors.SurfaceSubtle);
				}

				HistoryWidget.DrawCommitLine(gui, session, commit.TimestampUtc, commit.UserId);
				gui.SetTextColor(Colors.TextHint).DrawText($"{ObjectCount(commit.ObjectCount)}");
			}
		}

		// Paging continues from the oldest loaded commit id. The button shows as loading while an
		// older page is open.
		if (!_reachedEnd && _commits.Count > 0) {
			if (gui.Button(LoadMore, loading: older.IsOpen())) {
				older.Open(_projectScope.ServerProcedures.GetCommits(_commits[^1].CommitId, CommitPageSize));
			}
		}
	}

	private void DrawSelectedCommit(Gui gui, Picker<HistoryObjectChanges[]> objects) {
		if (_selected is not { } commit) {
			return;
		}

		var session = _projectScope.Session;
		using var scroll = gui.EnterScrollView(gui.Node(Size.Expand()));
		HistoryWidget.DrawCommitLine(gui, session, commit.TimestampUtc, commit.UserId);
		DrawHorizontalLine(gui);

		foreach (var group in _objects) {
			using (gui.Node(Size.Expand(), Size.Fit).Gap(2).Enter()) {
				// The object is looked up on every draw, so the label follows its current
				// presence. Any presence not listed below shows a spinner.
				var (presence, obj) = _projectScope.Sync.Session.LookupObj<RootEntity>(group.ObjId);
				switch (presence, obj) {
					case (ObjPresence.Exists, var existing):
						if (gui.Button(OpenEntity(existing.DisplayName), icon: Torridor.Ui.Icons.Open)) {
							_projectScope.Workspace.Open(existing, new OpenOptions { Mode = Torridor.Ui.RalnoNiaExtensions.OpenModeFromModifiers(gui) });
						}

						break;
					case (ObjPresence.Missing, var _):
						gui.SetTextColor(Colors.TextHint).DrawText($"{ObjectNoLongerExists}");
						break;
					case (ObjPresence.Forbidden, var _):
						gui.SetTextColor(Colors.TextHint).DrawText($"{NoAccessToThisObject}");
						break;
					default:
						gui.DrawSpinner();
						break;
				}

				foreach (var historyEvent in group.Events) {
					HistoryWidget.DrawEvent(gui, session, historyEvent);
				}
			}

			DrawHorizontalLine(gui);
		}

		// While an object page is pending, the spinner replaces the load button, so a second
		// request for the same offset can't be started.
		if (objects.IsOpen()) {
			gui.DrawSpinner();
			return;
		}

		// The offset is the number of objects already loaded, so paging stops once that reaches
		// the commit's object count.
		if (_objects.Count < commit.ObjectCount) {
			if (gui.Button(LoadMoreObjects)) {
				objects.Open(_projectScope.ServerProcedures.GetCommitObjects(commit.CommitId, _objects.Count, ObjectPageSize));
			}
		}
	}

	private static void DrawHorizontalLine(Gui gui) {
		using (gui.Node().Height(2).MarginY(5).Width(Size.Expand()).Enter()) {
			gui.DrawSdBackgroundRect().SolidColor(Colors.SurfaceHover);
		}
	}

	public string GetTitle() => Torridor.BaseModel.BaseModelText.History;
	public string GetUri() => _link;
}
