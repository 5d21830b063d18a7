using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Ui;

/// <summary>
/// One entry of the command palette.
/// </summary>
internal struct SearchResult
{
    public string Text;
    public string Icon;
    public Shortcut Shortcut;
    /// <summary>
    /// Set when the entry shows greyed out and doesn't run; the palette shows it as the reason.
    /// </summary>
    public string? DisabledReason;
    public Action Execute;
}
