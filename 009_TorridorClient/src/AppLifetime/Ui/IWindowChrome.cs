using RalnoNia;

namespace Torridor.Client.AppLifetime.Ui;

/// <summary>
/// A window drawn without the system's frame: the host tells the title bar which caption button the
/// pointer is on, and the title bar tells the host where its caption and buttons lie.
/// </summary>
internal interface IWindowChrome
{
    WindowButton Hovered { get; }
    WindowButton Pressed { get; }
    bool IsMaximized { get; }

    /// <summary>Where the draggable caption and the three buttons were drawn this frame.</summary>
    void SetHitTargets(TagId caption, TagId minimize, TagId maximize, TagId close);
}

internal enum WindowButton
{
    None,
    Minimize,
    Maximize,
    Close,
}
