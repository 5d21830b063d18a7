using System.Diagnostics;
using System.Runtime.InteropServices;
using SDL3;
using Torridor.Client.AppLifetime;
using Torridor.Core;
using Torridor.Ui;
using Torridor.Ui.Host;
using static SDL3.SDL;

namespace Torridor.Client.Desktop;

/// <summary>The system clipboard, through SDL.</summary>
internal sealed class DesktopClipboard : ISystemClipboard
{
    public string? GetText() => GetClipboardText();

    public void SetText(string text) => SetClipboardText(text);
}

/// <summary>
/// The person's files, through SDL's file dialogs. A dialog the system cannot show answers as a
/// cancel does.
/// </summary>
internal sealed class DesktopFiles(nint window) : IUserFiles
{
    public async Task<UserFile?> Open(string? extension)
    {
        string? path = await ShowFileDialog(window, FileDialog.Open, extension, null);
        return path is null ? null : new UserFile(Path.GetFileName(path), await File.ReadAllBytesAsync(path));
    }

    public async Task<bool> Save(string name, byte[] bytes)
    {
        // A name with no extension gets no filter: SDL may refuse an empty one.
        string extension = Path.GetExtension(name).TrimStart('.');
        string? path = await ShowFileDialog(window, FileDialog.Save, extension is "" ? null : extension, name);
        if (path is null)
            return false;
        await File.WriteAllBytesAsync(path, bytes);
        return true;
    }

    public Task<string?> PickFolder(string title, string? start) => ShowFileDialog(window, FileDialog.Folder, null, start);
}

/// <summary>The other client from the desktop: the browser, which a web link opens in through SDL.</summary>
internal sealed class DesktopBrowser : IOtherClient
{
    public string Name => UiText.Browser;
    public string OpenTitle => UiText.OpenInBrowser;
    public bool IsDesktopApp => false;

    public void Open(string link) => OpenURL(link);
}

/// <summary>
/// Brings the desktop program to the build the server runs: downloads that version's installer for
/// this platform (<see cref="Downloads"/>), starts it and quits.
/// </summary>
internal sealed class DesktopUpdater(DirectoryClient directory) : IClientUpdater
{
    private static readonly HttpClient Http = new();

    public int Progress { get; private set; }

    public async Task<string?> Update()
    {
        Progress = 0;
        try
        {
            string url = Downloads.Installer(directory.IncompatibleServerVersion, RuntimeInformation.OSDescription)
                ?? throw new PlatformNotSupportedException();
            string path = Path.Combine(Path.GetTempPath(), Path.GetFileName(url));
            using (var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                long length = response.Content.Headers.ContentLength ?? 0, done = 0;
                await using var source = await response.Content.ReadAsStreamAsync();
                await using var file = File.Create(path);
                var buffer = new byte[81920];
                for (int read; (read = await source.ReadAsync(buffer)) > 0;)
                {
                    await file.WriteAsync(buffer.AsMemory(0, read));
                    done += read;
                    if (length > 0) Progress = (int)(done * 100 / length);
                }
            }
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            PushUserEvent((uint)EventType.Quit);
            return null;
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }
}
