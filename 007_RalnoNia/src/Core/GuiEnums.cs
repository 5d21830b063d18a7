namespace RalnoNia;

/// <summary>
/// The interaction mode of a subtree. Callers name the normal mode in several ways; they all mean
/// Enabled.
/// </summary>
public enum GuiMode
{
    Enabled,
    Disabled,
    Readonly,
    Default = Enabled,
    Edit = Enabled,
    Input = Enabled,
    ReceivingInput = Enabled,
}

public enum PgCursor
{
    Default,
    Hand,
    Text,
    HorizontalResize,
    VerticalResize,
    NwseResize,
    NeswResize,
    Move,
    Crosshair,
    NotAllowed,
    Wait,
    PointingHand = Hand,
    Pointer = Hand,
    Ibeam = Text,
    EwResize = HorizontalResize,
    NsResize = VerticalResize,
}
