using System.Runtime.CompilerServices;
using RalnoNia;
using Torridor.Ui.Host;

namespace Torridor.Ui.Controls;

public static class FilePickerStatic
{
	/// <summary>Draws a box that opens a file dialog when activated, and reports the picked file.</summary>
	public static Control<FilePickerResult> FilePicker(this Gui gui)
	{
		// File stays null except in the frame a pick arrives, so callers should act on Changed
		// rather than keep the value.
		var picked = new FilePickerResult();
		var picker = gui.GetPicker<UserFile?>();
		// The picked file's name, kept for the box across frames.
		var name = ScopedGui.Current.GetObj<StrongBox<string?>>();

		var node = DrawPickerBox(gui, name.Value ?? "", out var actable)
			.MinWidth(200);

		if (actable.OnInteract())
			picker.Open(ClientData.Files.Open(null));

		var changed = false;
		if (picker.TryGetPicked(out var pickedFile))
		{
			picked.File = pickedFile;
			name.Value = pickedFile?.Name;
			changed = true;
		}

		return new Control<FilePickerResult>
		{
			Value = picked,
			Changed = changed,
			ValueInteractable = actable,
			LayoutNode = node
		};
	}

	/// <summary>Draws a box showing <paramref name="path" /> that opens a folder dialog when activated, and reports the picked folder.</summary>
	/// <param name="path">The folder the dialog starts at, and the path kept on cancel.</param>
	public static Control<string> FolderPicker(this Gui gui, string path, string title)
	{
		var picker = gui.GetPicker<string>();

		// A null path draws empty but is still passed on to the dialog as the start folder.
		var node = DrawPickerBox(gui, path ?? "", out var actable);

		if (actable.OnInteract())
			picker.Open(ClientData.Files.PickFolder(title, path));

		bool changed = false;
		// Null or unchanged picks, such as a cancel, keep the given path and report no change.
		if (picker.TryGetPicked(out var pickedPath) && pickedPath is not null && pickedPath != path)
		{
			path = pickedPath;
			changed = true;
		}

		return new Control<string>
		{
			Value = path,
			Changed = changed,
			ValueInteractable = actable,
			LayoutNode = node
		};
	}

	private static LayoutNode DrawPickerBox(Gui gui, string text, out Interactable actable)
	{
		var node = gui.Node().Height(28)
			.Gap(8)
			.FlowX()
			.PaddingX(9)
			.ContentAlignY(0.5f);

		using var _ = node.Enter();
		// Focusable so the box can be activated from the keyboard and can show the focus stroke.
		actable = gui.CurrentNode.GetInteractable().MakeFocusable();

		if (actable.OnHover())
			gui.SetCursor(PgCursor.Hand);

		var rect = gui.DrawSdBackgroundRect(4);
		if (actable.HasFocus())
			rect.Stroke(Colors.Focus, 2f);
		else
			rect.Stroke(actable.OnHover() ? Colors.BorderHover : Colors.Border);

		using (gui.Node().Width(Size.Expand()).Enter())
		{
			gui.SetWordWrap(WordWrap.OVERFLOW);
			gui.SetLineTruncation(new LineTruncation(1, LineTruncationMode.Ellipsis)); // truncate, single line
			gui.DrawText(text);
		}

		Icons.DrawIcon(gui, Icons.Folder, 14);

		return node;
	}

	public struct FilePickerResult
	{
		/// <summary>The file picked in this frame, if any.</summary>
		public UserFile? File;
	}
}
