using SDL3;
using Torridor.Client.AppLifetime;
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
