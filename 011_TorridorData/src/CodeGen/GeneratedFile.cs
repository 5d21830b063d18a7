using System.IO;

namespace Torridor.Data.CodeGen;

/// <summary>
/// Writes generated source without touching the file when the content is unchanged, so builds
/// don't see a timestamp change for generation that produced nothing new. The whole content is
/// compared. Line endings are normalized to LF for the comparison and the write.
/// </summary>
internal static class GeneratedFile
{
    public static void Write(string path, string text)
    {
        // The normalized text is what gets compared, so a file that was saved with CRLF is
        // rewritten once as LF.
        var normalized = text.ReplaceLineEndings("\n");
        if (File.Exists(path) && File.ReadAllText(path) == normalized)
            return;
        File.WriteAllText(path, normalized);
    }
}
