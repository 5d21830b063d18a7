/*
 * Shows the app's RPC message log as a live table, with a side pane for one selected exchange.
 * Each frame refreshes a local entry list from the log and then draws a resizable split. The left
 * side holds the recording toolbar and the table, and the right side shows the selected entry's
 * summary and its decoded frame lines. Clicking a row sets the selection that the right side
 * reads. The decoded lines are cached between frames until the selection or its completeness
 * changes.
 */
using System;
using System.Collections.Generic;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Routes;
using Torridor.Client.AppLifetime;
using Torridor.Client.AppLifetime.Ui.UserSettings;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Ui;
using Torridor.Data.PluginInterfaces;
using Torridor.Rpc;
using Torridor.Ui;
using Torridor.Ui.Controls;
using IPanel=Torridor.Ui.IPanel;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal class NetworkMessagesPanel : IPanel
{
	public static readonly string Uri = RouteLinks.Link(new NetworkMessagesRoute());

	/// <summary>
	/// The log is reached through the app scope on every access rather than held by the panel, so
	/// the toolbar's record and clear act on that scope's log.
	/// </summary>
	private RpcMessageLog Log => _projectScope.AppScope.MessageLog;
	private readonly ProjectScope _projectScope;

	/// <summary>
	/// Reused buffer that the log fills at the start of each frame; the table, the count and the
	/// selection all read from it.
	/// </summary>
	private readonly List<RpcMessageEntry> _entries = [];
	/// <summary>
	/// Compared by reference, so a row stays highlighted only while the same entry instance is in
	/// the list.
	/// </summary>
	private RpcMessageEntry? _selected;

	/// <summary>
	/// These three fields cache the last decode: which entry was decoded, whether it was complete
	/// at the time, and the resulting lines.
	/// </summary>
	private RpcMessageEntry? _decodedEntry;
	private bool _decodedComplete;
	private List<RpcFrameDecoder.Line> _decoded = [];
	private ResizableSplitState sideCarSplitState = new(0.5f, false);

	public NetworkMessagesPanel(ProjectScope projectScope)
	{
		_projectScope = projectScope;
		// The panel is why you would record: opening it turns recording on.
		Log.Recording = true;
	}

	public void DrawGui(Gui gui, bool focused)
	{
		// Taking the entries first gives the whole frame one list to draw from, instead of reading
		// the log while the table is drawn.
		Log.CopyTo(_entries);
		using (gui.Node(Size.Expand()).FlowX().Padding(10).Enter())
		{
			// The third argument passes whether a row is selected, and the split state is passed
			// by ref so a dragged handle position survives to the next frame.
			var backgroundView = ResizableSplit.Horizontal(gui, ref sideCarSplitState, _selected != null, new()
			{
				HandleWidth = 10,
				MinPrimaryWidth = 100,
				MinSecondaryWidth = 100,
				ControlledSide = ResizableSplitSide.Secondary,
				HandleColor = Colors.Divider,
				HandleHoverColor = Colors.AccentHover,
			});
			using (backgroundView.Primary.Gap(5).Enter())
			{
				using (gui.Node().FlowX().Width(Size.Expand()).Gap(5).Enter())
				{
					if (GuiControls.Button(gui, Log.Recording ? UiText.Pause : UiText.Record))
					{
						Log.Recording = !Log.Recording;
					}
					if (GuiControls.Button(gui, UiText.Clear))
					{
						Log.Clear();
						_selected = null;
					}
					gui.DrawText(UiText.MessageCount(_entries.Count));

					// An empty expanding node takes the free width, which pushes the
					// network-conditions button to the far edge of the toolbar.
					gui.Node().Width(Size.Expand());
					if (GuiControls.Button(gui, UiText.NetworkConditions))
					{
						UserSettingsDialog.Open(_projectScope.AppScope, UserSettingsPage.Network);
					}
				}

				var listNode = gui.Node(Size.Expand());
				using (var scroll = gui.EnterScrollView(listNode))
				{
					// One row more than there are entries, because row 0 is the header; of the six
					// columns only the message column expands.
					var table = gui.GetBorderedTable(_entries.Count + 1, TableBorderStyle.Rows(), [Size.Fit, Size.Fit, Size.Fit, Size.Expand(), Size.Fit, Size.Fit]);

					void DrawCell(int column, int row, string text)
					{
						using (table.EnterCell(column, row))
						{
							// Clipping to the cell keeps long text, mainly in the message column,
							// from spilling into neighbouring cells.
							gui.SetClipRect(gui.CurrentNode.Rect);
							using (gui.Node().Padding(4, 2).Enter())
							{
								gui.DrawText(text);
							}
						}
					}

					table.RowStyle(0).BetweenColumns = true;
					using (table.EnterRow())
					{
						gui.SetTextFont(Fonts.FontMedium);
						DrawCell(0, 0, BaseModelText.Time);
						DrawCell(1, 0, UiText.Connection);
						DrawCell(2, 0, UiText.Direction);
						DrawCell(3, 0, UiText.Message);
						DrawCell(4, 0, UiText.Size);
						DrawCell(5, 0, UiText.Duration);
					}

					for (var i = 0; i < _entries.Count; i++)
					{
						var entry = _entries[i];
						// Data rows start at table row 1; for example entry 0 is drawn in row 1,
						// just under the header.
						var dataRow = i + 1;
						using (table.EnterRow())
						{
							var interactable = gui.CurrentNode.GetInteractable();
							if (interactable.OnClick())
							{
								_selected = entry;
							}
							// The selection colour wins over hover, so a selected row does not
							// flicker when the pointer is on it.
							if (ReferenceEquals(_selected, entry))
							{
								gui.DrawBackgroundRect(Colors.Selection);
							}
							else if (interactable.OnChildAny(Interactions.Hover))
							{
								gui.DrawBackgroundRect(Colors.SurfaceSubtle);
							}

							// An error takes precedence over pending, so a failed exchange that
							// never completed is drawn in the error colour.
							if (entry.Error != null)
							{
								gui.SetTextColor(Colors.Error);
							}
							else if (!entry.IsComplete)
							{
								gui.SetTextColor(Colors.TextHint);
							}

							DrawCell(0, dataRow, entry.TimestampUtc.ToLocalTime().ToString("HH:mm:ss.fff"));
							DrawCell(1, dataRow, ConnectionName(entry));
							DrawCell(2, dataRow, entry.IsOutgoing ? UiText.Outgoing : UiText.Incoming);
							DrawCell(3, dataRow, DescribeRow(entry));
							// The size column shows request and response together; for example 512
							// + 1024 bytes shows as "1.5 KB".
							DrawCell(4, dataRow, FormatBytes(entry.RequestBytes + entry.ResponseBytes));
							// The table shows one decimal place, while the details pane shows
							// three for the same duration.
							DrawCell(5, dataRow, entry.IsComplete ? $"{entry.DurationMs:0.0} ms" : UiText.Pending);
						}
					}
				}
			}

			backgroundView.DrawHandle(gui, ref sideCarSplitState);
			using (backgroundView.Secondary.Gap(5).Enter())
			{
				if (_selected != null)
				{
					DrawDetails(gui, _selected);
					DrawDecoded(gui, _selected);
				}
			}
		}
	}

	private void DrawDetails(Gui gui, RpcMessageEntry entry)
	{
		gui.DrawText(entry.MethodName.Length > 0 ? entry.MethodName : entry.Kind.ToString());
		gui.DrawText(UiText.ConnectionDetail(ConnectionName(entry)));
		gui.DrawText(UiText.KindDetail(entry.Kind));
		gui.DrawText(UiText.TimeDetail(entry.TimestampUtc.ToLocalTime().ToString("HH:mm:ss.fff")));
		// An empty request id is left out of the details instead of being printed as zeros.
		if (entry.RequestId != Guid.Empty)
		{
			gui.DrawText(UiText.RequestIdDetail(entry.RequestId));
		}
		gui.DrawText(UiText.RequestDetail(FormatBytes(entry.RequestBytes)));
		// A response of 0 bytes is shown as "-" rather than "0 B".
		gui.DrawText(UiText.ResponseDetail(entry.ResponseBytes > 0 ? FormatBytes(entry.ResponseBytes) : "-"));
		gui.DrawText(UiText.DurationDetail(entry.IsComplete ? $"{entry.DurationMs:0.000} ms" : UiText.Pending));
		if (entry.Error != null)
		{
			gui.SetTextColor(Colors.Error);
			gui.DrawText(UiText.ErrorLine(entry.Error));
		}
	}

	private void DrawDecoded(Gui gui, RpcMessageEntry entry)
	{
		// Redecode when the selection or the exchange's completeness changed.
		if (!ReferenceEquals(_decodedEntry, entry) || _decodedComplete != entry.IsComplete)
		{
			_decodedEntry = entry;
			_decodedComplete = entry.IsComplete;
			_decoded = RpcFrameDecoder.Decode(entry);
		}
		// A fixed 6-unit spacer between the summary lines and the decoded tree.
		gui.Node().Height(6);
		using var scroll = gui.EnterScrollView(gui.Node(Size.Expand()));
		foreach (var line in _decoded)
		{
			// Each depth level indents by 14, so a depth-2 line starts 28 in; top-level lines use
			// the medium font.
			using (gui.Node().PaddingLeft(line.Depth*14).Enter())
			{
				if (line.Depth == 0)
				{
					gui.SetTextFont(Fonts.FontMedium);
				}
				gui.DrawText(line.Text);
			}
		}
	}

	/// <summary>The connection's name. A project opened before the account's projects arrived (the last project, at
	/// the start) is logged under its id, as <see cref="ProjectLoader.Start"/> found no name yet; it is named here once
	/// it is known.</summary>
	private string ConnectionName(RpcMessageEntry entry) =>
		Guid.TryParse(entry.Connection, out var projectId) && _projectScope.AppScope.FindProject(projectId) is { } project
			? project.Name
			: entry.Connection;

	private static string DescribeRow(RpcMessageEntry entry)
	{
		if (entry.MethodName.Length > 0)
		{
			// For notifications and broadcasts the method name goes through a separate text
			// format; every other kind shows the bare method name.
			return entry.Kind switch
			{
				RpcTraceKind.Notification or RpcTraceKind.Broadcast => UiText.NotificationMethod(entry.MethodName),
				_ => entry.MethodName,
			};
		}

		// Without a method name the row falls back to the name of the trace kind.
		return entry.Kind.ToString();
	}

	private static string FormatBytes(int bytes)
	{
		// From 1024 bytes up the value is shown in KB with one decimal place, so 1536 gives "1.5
		// KB"; 1023 stays "1023 B".
		if (bytes >= 1024)
		{
			return $"{bytes/1024.0:0.0} KB";
		}
		return $"{bytes} B";
	}

	public string GetTitle() => UiText.NetworkMessages;
	public string GetUri() => Uri;
}
