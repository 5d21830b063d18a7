/*
 * Draws text files from the client blob cache. The thumbnail and the preview both show a loading
 * view, or an error message for any state other than loaded, until the blob arrives. The thumbnail
 * draws the first 1024 bytes in small text, clipped to its padded node. The preview shows up to
 * FilePreview.Limit bytes as selectable text in a scroll view. When the file is cut short, it adds
 * a footer giving the shown and total sizes.
 */
using System;
using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Ui.Files;

internal sealed class TextFileTypeUi : IFileTypeUi
{
    public void DrawThumbnail(Gui gui, Guid objId, Guid fieldId, ReadOnlySpan<byte> file)
    {
        var (state, bytes) = ClientData.GetBlob(new HeldBlob(objId, fieldId, BlobHandle.GuidOf(file)));
        if (state == BlobState.Loading)
        {
            FilePreview.DrawLoading(gui);
            return;
        }

        if (state != BlobState.Loaded)
        {
            FilePreview.DrawMessage(gui, UiText.CouldNotLoadFile, null);
            return;
        }

        // Show the beginning of the file as a first-lines preview, clipped to the thumbnail.
        gui.DrawSdBackgroundRect(6, topLeftRadius: 6).SolidColor(Colors.Surface);
        using var pad = gui.Node().Width(Size.Expand()).Height(Size.Expand()).Padding(10, 8).Enter();
        // Clips to the padded node so long lines and extra rows can't draw past the thumbnail.
        gui.SetClipRect(gui.CurrentNode.Rect);
        gui.SetTextSize(10f);
        gui.SetTextColor(Colors.TextSecondary);
        TextLayoutDataLayouted layout = FilePreview.PrepareHead(gui, bytes, 1024);
        gui.DrawText(ref layout);
    }

    public void DrawPreview(Gui gui, Guid objId, Guid fieldId, ReadOnlySpan<byte> file)
    {
        var (state, bytes) = ClientData.GetBlob(new HeldBlob(objId, fieldId, BlobHandle.GuidOf(file)));
        if (state == BlobState.Loading)
        {
            FilePreview.DrawLoading(gui);
            return;
        }

        if (state != BlobState.Loaded)
        {
            FilePreview.DrawMessage(gui, UiText.CouldNotLoadFile, null);
            return;
        }

        int limit = FilePreview.Limit;
        // Head drops a partial trailing UTF-8 character, so length can end just under the limit.
        // For a 300,000-byte file, the footer gets "256 KB" and "293 KB".
        int length = FilePreview.Head(bytes, limit).Length;
        using var sized = gui.Node().Width(Size.Expand()).Height(Size.Expand()).Enter();
        using (gui.EnterScrollView(gui.Node().Width(Size.Expand()).Height(Size.Expand()).Padding(12f, 10f)))
        {
            gui.SetTextColor(Colors.TextTitle);
            TextLayoutDataLayouted layout = FilePreview.PrepareHead(gui, bytes, limit);
            gui.SelectableText(ref layout);
        }

        // Equal lengths mean the whole file fits in the view, so no footer is shown.
        if (length == bytes.Length)
            return;

        using var notice = gui.EnterPopupFooter();
        gui.SetTextColor(Colors.TextMuted);
        gui.DrawText(UiText.ShowingFirstOf(FileSize.ToText(length), FileSize.ToText(bytes.Length)));
    }
}
