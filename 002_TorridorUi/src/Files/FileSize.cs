/*
 * Formats a byte count as short text in B, KB, MB or GB, dividing by 1024 per step. Write fills a
 * caller's buffer and returns the number of chars written. DrawFileSize and ToText copy that
 * result into GUI scratch storage or into a new string.
 */
using System;
using RalnoNia;

namespace Torridor.Ui.Files;

public static class FileSize
{
    public static unsafe void DrawFileSize(this Gui gui, long bytes)
    {
        var scratch = gui.Storage.Scratch.PushArray<char>(24);
        var n = Write(new Span<char>(scratch.Ptr, 24), bytes);
        gui.DrawText(new View<char>(scratch.Ptr, n));
    }

    public static string ToText(long bytes)
    {
        Span<char> buffer = stackalloc char[24];
        return new string(buffer[..Write(buffer, bytes)]);
    }

    public static int Write(Span<char> destination, long bytes)
    {
        if (bytes < 1024)
        {
            bytes.TryFormat(destination, out var written);
            return written + Append(destination[written..], " B");
        }

        double value = bytes / 1024.0;
        string unit = " KB";
        if (value >= 1024) { value /= 1024; unit = " MB"; }
        if (value >= 1024) { value /= 1024; unit = " GB"; }

        // Values under 10 keep at most one decimal: 1536 gives 1.5, so "1.5 KB". 20480 gives 20,
        // so "20 KB".
        value.TryFormat(destination, out var n, value < 10 ? "0.#" : "0");
        return n + Append(destination[n..], unit);
    }

    private static int Append(Span<char> destination, string text)
    {
        text.CopyTo(destination);
        return text.Length;
    }
}
