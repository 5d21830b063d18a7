using System;
using System.Buffers;
using System.Text;
using RalnoNia;
using Torridor.Data.Localization;
using Torridor.Ui.Controls;

namespace Torridor.Ui.Files;

internal static class FilePreview
{
    /// <summary>
    /// The total amount of bytes a user can be expected to see.
    /// </summary>
    public const int Limit = 262144;

    public static unsafe TextLayoutDataLayouted PrepareHead(Gui gui, byte[] data, int limit)
    {
        ReadOnlySpan<byte> text = Head(data, limit);
        // Copied into per-frame scratch so the layout doesn't point into the blob array after this
        // call.
        var scratch = gui.Storage.Scratch.PushArray<byte>(text.Length);
        text.CopyTo(new Span<byte>(scratch.Ptr, text.Length));
        return gui.PrepareTextLayouted(new ReadOnlySpan<byte>(scratch.Ptr, text.Length), TextEncoding.Utf8);
    }

    /// <summary>
    /// The head of the file that can be displayed as plain multi-line text, trimmed to a whole character so the view never ends
    /// mid way through what can't be made printable anyway.
    /// </summary>
    public static ReadOnlySpan<byte> Head(byte[] data, int limit)
    {
        Span<byte> bytes = data.AsSpan(0, Math.Min(data.Length, limit));
        // Only trims when the cut fell inside the file; a partial multi-byte character at the cut
        // is removed. Example: limit 5 over a 4-byte character at offset 3 drops the last 2 bytes.
        if (bytes.Length < data.Length && Rune.DecodeLastFromUtf8(bytes, out _, out int count) == OperationStatus.NeedMoreData)
            bytes = bytes[..^count];
        return bytes;
    }

    public static void DrawLoading(Gui gui)
    {
        using var loading = gui.Node().Width(Size.Expand()).Height(Size.Expand()).Gap(8).ContentAlign(0.5f).Enter();
        gui.DrawSpinner(16f, Colors.Accent);
        gui.SetTextColor(Colors.TextMuted);
        gui.DrawText(UiText.LoadingPreview);
    }

    public static void DrawMessage(Gui gui, Text title, Text? detail)
    {
        using var message = gui.Node().Width(Size.Expand()).Height(Size.Expand()).Gap(8).ContentAlign(0.5f).Enter();
        gui.SetTextFont(Fonts.FontMedium);
        gui.SetTextColor(Colors.TextTitle);
        gui.DrawText(title);
        // Detail is optional; null shows only the title.
        if (detail is not { } d)
            return;
        gui.SetTextFont(Fonts.FontRegular);
        gui.SetTextColor(Colors.TextMuted);
        gui.DrawText(d);
    }
}
