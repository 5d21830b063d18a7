using System.Text.Json;
using Torridor.Data;
using Torridor.Ui;

namespace Torridor.Client.AppLifetime;

/// <summary>One theme file, decoded: which side it is, and the colors it supplies (a name it omits keeps its stock
/// color — the same rule as the wire form).</summary>
internal sealed record ThemeFile(ThemeKind Kind, Dictionary<string, string> Colors);

/// <summary>
/// The client's themes, as files: one <c>{Light,Dark}.json</c> each, sitting next to <c>settings.json</c> — a
/// stylesheet a person edits in a text editor while the client runs, versus <see cref="ClientSettings"/>' flat
/// key-value file. The directory is watched; every change bumps <see cref="Revision"/> and wakes the main thread,
/// which re-reads. A theme file that is missing is written with the compiled defaults; malformed JSON is reported as
/// an error that says what failed.
/// </summary>
internal sealed class ThemeFiles
{
    public string Folder { get; }
    private readonly FileSystemWatcher _watcher;
    private int _revision;

    /// <summary>
    /// Creates the folder and writes any missing theme file with the compiled defaults — so a person editing has the
    /// resolved palette to change rather than a blank. Existing files are never overwritten: local edits survive every
    /// restart. <paramref name="mainThread"/> is woken on every change the watcher reports.
    /// </summary>
    public ThemeFiles(SynchronizationContext mainThread, string folder)
    {
        Folder = folder;
        Directory.CreateDirectory(Folder);
        // Writes a default file only for a missing kind; existing files, even invalid ones, are
        // left alone.
        foreach (ThemeKind kind in Enum.GetValues<ThemeKind>())
        {
            string path = PathOf(kind.ToString());
            if (!File.Exists(path)) Write(path, kind, Colors.Defaults(kind));
        }

        // Filters on name and write time, so saves, creations, deletes and renames of any .json
        // here bump the revision, including custom themes.
        _watcher = new FileSystemWatcher(Folder, "*.json") { NotifyFilter = NotifyFilters.LastWrite |
            NotifyFilters.FileName };
        _watcher.Changed += (_, _) => Changed(mainThread);
        _watcher.Created += (_, _) => Changed(mainThread);
        _watcher.Deleted += (_, _) => Changed(mainThread);
        _watcher.Renamed += (_, _) => Changed(mainThread);
        _watcher.EnableRaisingEvents = true;
    }

    /// <summary>Bumps on every change to a <c>.json</c> under the folder (on the watcher's thread, which then wakes the
    /// main thread) — a pane reading <see cref="Revision"/> re-reads on the bump.</summary>
    public int Revision => Volatile.Read(ref _revision);

    /// <summary>The theme files present, name without extension (the two kinds, plus any custom theme a person names),
    /// for the themes submenu.</summary>
    public string[] Names() => Directory.EnumerateFiles(Folder, "*.json")
        .Select(Path.GetFileNameWithoutExtension)
        .OfType<string>()
        .Order()
        .ToArray();

    /// <summary>
    /// Reads one theme file. Malformed JSON — and anything that is JSON but not a theme — is a returned error (which
    /// names the file) rather than a reset to stock: on a save-commit race the file is momentarily degenerate, and the
    /// next read gets a clean file. A missing <c>colors</c> object means every name keeps its stock color.
    /// </summary>
    public (ThemeFile? File, string? Error) Read(string name)
    {
        string path = PathOf(name);
        // A missing file is not an error: both results are null.
        if (!File.Exists(path)) return (null, null);

        (string? text, string? error)
            = SafeFile.ReadAllText(path);
        if (text is null) return (null, error);

        (JsonDocument? document, string err)
            = SafeJson.ParseDocument(text, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true });
        // Errors are prefixed with the full path so the message says which file failed.
        if (document is null) return (null, $"{path}: {err}");

        using JsonDocument doc = document;

        JsonElement root = doc.RootElement;
        // "kind" must be a JSON string matching a ThemeKind name; Enum.TryParse is case-sensitive
        // here, so "dark" is rejected.
        if (root.ValueKind != JsonValueKind.Object
            || !root.TryGetProperty("kind", out JsonElement kindValue)
            || kindValue.ValueKind != JsonValueKind.String
            || !Enum.TryParse(kindValue.GetString(), out ThemeKind kind))
            return (null, path + ": \"kind\" must be \"Light\" or \"Dark\".");

        var colors = new Dictionary<string, string>();
        if (root.TryGetProperty("colors", out JsonElement colorsValue) && colorsValue.ValueKind != JsonValueKind.Object)
            return (null, path + ": \"colors\" must be an object.");

        // When "colors" is absent, colorsValue stays default (Undefined), so the dictionary stays
        // empty and every name keeps its stock color.
        if (colorsValue.ValueKind == JsonValueKind.Object)
            foreach (JsonProperty property in colorsValue.EnumerateObject())
            {
                // One non-string value rejects the whole file instead of skipping that entry.
                if (property.Value.ValueKind != JsonValueKind.String)
                    return (null, path + ": \"" + property.Name + "\" must be a string.");
                // A name repeated in the JSON keeps its last value.
                colors[property.Name] = property.Value.GetString()!;
            }

        return (new ThemeFile(kind, colors), null);
    }

    private string PathOf(string name) => Path.Combine(Folder, name + ".json");

    private void Changed(SynchronizationContext mainThread)
    {
        Interlocked.Increment(ref _revision);
        // The posted delegate does nothing; posting only wakes the main thread so it checks
        // Revision.
        mainThread.Post(_ => { }, null);
    }

    /// <summary>The first file's content, indented with <c>\n</c> line endings: a person opening it sees the
    /// resolved palette next to every name, ready to edit.</summary>
    private static void Write(string path, ThemeKind kind, Dictionary<string, string> colors)
    {
        using FileStream stream = File.Create(path);
        using Utf8JsonWriter writer = new(stream, new JsonWriterOptions { Indented = true, NewLine = "\n" });
        writer.WriteStartObject();
        writer.WriteString("kind", kind.ToString());
        writer.WriteStartObject("colors");
        foreach ((string name, string hex) in colors) writer.WriteString(name, hex);
        writer.WriteEndObject();
        writer.WriteEndObject();
    }
}
