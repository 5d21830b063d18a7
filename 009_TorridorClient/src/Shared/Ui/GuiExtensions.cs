using Torridor.Ui.Host;

namespace Torridor.Client.Shared.Ui;

internal static class GuiExtensions
{
    /// <summary>Puts the text on the system clipboard the host installed.</summary>
    public static void CopyToClipboard(this string text) => ClientData.Clipboard.SetText(text);
}
