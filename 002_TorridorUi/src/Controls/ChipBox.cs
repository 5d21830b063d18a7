using System;
using System.Runtime.CompilerServices;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;

namespace Torridor.Ui.Controls;

public static class ChipBox
{
	/// <summary>Opens a box laying out chips in a wrapping row; dispose the returned scope after drawing the chips and the input.</summary>
	public static EnteredLayoutNodeScope Enter(
		Gui gui,
		bool readOnly,
		out Interactable actable)
	{
		var scope = gui.Node().Name("chip-box")
			.Width(Size.Expand())
			.MinWidth(200)
			.MinHeight(29)
			.FlowX()
			.Wrap()
			.Padding(5f, 4.5f)
			.Gap(4)
			.Enter();
		actable = gui.CurrentNode.GetInteractable();

		// A read-only box never takes focus, so it never gets the focus stroke or the text cursor.
		var isFocused = !readOnly && actable.MakeFocusable(Interactions.TextInput).HasFocus();
		var box = gui.DrawSdBackgroundRect(4f).SolidColor(Colors.Surface);
		if (isFocused)
			box.Stroke(Colors.Focus, 2f);
		else
			box.Stroke(Colors.Border);
		if (!readOnly && actable.OnHover())
			gui.SetCursor(PgCursor.Text);

		// Clips the chips and input to the box so overflowing text doesn't draw past its border.
		gui.SetClipRect(gui.CurrentNode.Rect);

		return scope;
	}

	/// <summary>Draws one chip of an object within the hosting session, <c>true</c> if its removal button was pressed.</summary>
	public static bool ObjectChip(Gui gui, DbSession session, Guid objId, bool removable)
	{
		var lookup = session.LookupObj<RootEntity>(objId);
		var name = lookup.Presence == ObjPresence.Alive ? lookup.Value.DisplayName : ObjPresenceText.AbsentText(lookup.Presence);

		// Keys each chip's data by the object id so chip state doesn't shift when chips are added
		// or removed before it.
		using var _ = gui.EnterDataScope((TagId)objId.GetHashCode());
		// The text is copied to scratch storage and passed as UTF-16 bytes, matching the encoding
		// given to DrawText.
		var text = StringView.CopyFromString(gui.Storage.Scratch, name);
		return Chip(gui, text.Bytes.AsSpan(), removable);
	}

	/// <summary>Draws one chip of the given text, <c>true</c> if its removal button was pressed.</summary>
	public static bool Chip(Gui gui, ReadOnlySpan<byte> utf16Text, bool removable)
	{
		var removeClicked = false;

		using (gui.Node().Height(20)
			       .PaddingLeft(8f).PaddingRight(removable ? 3 : 8)
			       .FlowX()
			       .Gap(2)
			       .ContentAlignY(0.5f)
			       .Enter())
		{
			gui.DrawSdBackgroundRect(3f).SolidColor(Colors.AccentSubtle).Stroke(Colors.ChipBorder);
			gui.SetTextSize(12);
			gui.SetTextColor(Colors.AccentText);
			gui.DrawText(utf16Text, TextEncoding.Utf16);

			if (removable)
			{
				using var _ = gui.Node(14, 14).ContentAlign(0.5f).Enter();
				var remove = gui.CurrentNode.GetInteractable();
				if (remove.OnClick())
					removeClicked = true;
				if (remove.OnHover())
					gui.DrawSdCircle(gui.CurrentNode.Rect.Center, 7).SolidColor(Colors.ChipBorder);
				Icons.DrawCross(gui, gui.CurrentNode.Rect.Center, 6, 1.2f, Colors.AccentHover);
			}
		}

		return removeClicked;
	}

	public static unsafe ChipInput DrawInput(Gui gui, Interactable box, string placeholder)
	{
		var input = new ChipInput
		{
			Draft = gui.Storage.GetString(32, TextEncoding.Utf16, out _),
			Focused = box.HasFocus(),
			Gui = gui
		};

		using (gui.Node().Width(Size.Expand()).MinWidth(80).Height(20).PaddingX(4)
			       .ContentAlignY(0.5f).Enter())
		{
			gui.SetTextSize(13);

			// Without focus no editor runs and the draft or placeholder is drawn as plain text;
			// Layout stays null.
			if (!input.Focused)
			{
				if (input.Draft.IsEmpty)
				{
					gui.SetTextColor(Colors.TextHint);
					gui.DrawText(placeholder);
				}
				else
				{
					gui.SetTextColor(Colors.Text);
					gui.DrawText(input.Draft.AsStringView());
				}

				return input;
			}

			gui.SetTextColor(Colors.Text);
			var typed = gui.PrepareTextLayouted(input.Draft);
			input.Layout = typed.TextData.CrossPassLayout;

			var editor = TextEditUtils.GetTextEditor(gui, box, ref typed);
			editor.cursorColor = Colors.Text;
			editor.selectionColor = Colors.Selection;

			// Enter only flags the submit; the draft is kept until the host calls Clear.
			if (box.OnKeyDown(Key.Enter))
				input.Submitted = true;
			else
			{
				var wasEmpty = input.Draft.IsEmpty;
				editor.ApplyTextEditToStorageString(editor.HandleTextEditing(), input.Draft, ref input.Changed);
				if (input.Changed)
				{
					// Bumping the version makes the cross-pass layout re-read the changed draft,
					// and the extra pass shows the edit at once.
					input.Layout->NativeStringVersionId++;
					Drawing.RequestPass(gui, "Chip input changed", true);
				}
				// backspace on an empty draft takes away the last chip
				else if (wasEmpty && box.OnKeyDownWithRepeat(Key.Backspace))
					input.RemoveLast = true;
			}

			gui.DrawText(ref typed.TextData);
		}

		return input;
	}
}

/// <summary>
/// A ref struct because it holds a raw layout pointer valid only within the frame that drew the
/// input.
/// </summary>
public ref struct ChipInput
{
	public StorageString Draft;
	public bool Focused;

	/// <summary>Whether <see cref="Draft" /> was edited this frame.</summary>
	public bool Changed;

	/// <summary>Whether enter was pressed in the input; the host commits the draft into a chip.</summary>
	public bool Submitted;

	/// <summary>Whether backspace was pressed on the empty draft; the host takes away the last chip.</summary>
	public bool RemoveLast;

	internal Gui Gui;
	internal unsafe CrossPassTextLayout* Layout;

	/// <summary>Empties the draft, repassing the text like a keystroke edit.</summary>
	public unsafe void Clear()
	{
		Draft.Reset();
		// Layout is null when the input was drawn unfocused, so there is no layout to refresh.
		if (Layout is not null)
			Layout->NativeStringVersionId++;
		Drawing.RequestPass(Gui, "Chip input cleared", true);
	}
}
