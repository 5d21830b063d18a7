namespace Torridor.Client.AppLifetime;

/// <summary>
/// The other app a link can be handed to (the desktop app from a browser, or back).
/// </summary>
internal interface IOtherClient
{
    string Name { get; }
    /// <summary>The label of the button or menu entry that opens a link there.</summary>
    string OpenTitle { get; }
    bool IsDesktopApp { get; }
    void Open(string link);
}
