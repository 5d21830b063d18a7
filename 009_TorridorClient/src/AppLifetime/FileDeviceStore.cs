using System.IO;
using Torridor.Client.Shared;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// The desktop's device store: one file per key under a folder, the key's '/' parts being
/// subfolders ("Accounts/{directory}/{id}/token" is a file three folders down). Each part is
/// escaped as in a URI ("127.0.0.1%3A5000"), so it is a file name on every platform and reads back.
/// </summary>
internal sealed class FileDeviceStore(string folder) : IDeviceStore
{
    // Writes of one key happen one at a time, whether from the UI thread or in the background.
    private readonly Lock _lock = new();

    private string PathOf(string key) => Path.Combine([folder, .. key.Split('/').Select(Uri.EscapeDataString)]);

    public string? Read(string key)
    {
        try
        {
            return File.ReadAllText(PathOf(key));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // A missing or unreadable file reads as no value.
            return null;
        }
    }

    public string? Write(string key, string text)
    {
        var path = PathOf(key);
        // Written beside the file and moved over it, so a crash mid-write never leaves half a value.
        var temporary = path + ".tmp";
        try
        {
            using (_lock.EnterScope())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllText(temporary, text);
                File.Move(temporary, path, overwrite: true);
            }
            return null;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return e.Message;
        }
    }

    public string? Delete(string key)
    {
        try
        {
            using (_lock.EnterScope())
                File.Delete(PathOf(key));
            return null;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return e.Message;
        }
    }

    public string[] Keys(string prefix)
    {
        if (!Directory.Exists(folder))
            return [];
        return Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
            .Where(path => !path.EndsWith(".tmp", StringComparison.Ordinal))
            .Select(path => string.Join('/', Path.GetRelativePath(folder, path).Split(Path.DirectorySeparatorChar).Select(Uri.UnescapeDataString)))
            .Where(key => key.StartsWith(prefix, StringComparison.Ordinal))
            .ToArray();
    }

    public Task<string?> WriteInBackground(string key, string text) => Task.Run(() => Write(key, text));
}
