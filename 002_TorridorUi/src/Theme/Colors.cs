using System.Globalization;
using System.Reflection;
using RalnoNia;

namespace Torridor.Ui;

/// <summary>The two built-in themes; a theme file names the one it starts from.</summary>
public enum ThemeKind
{
    Light,
    Dark,
}

/// <summary>
/// The hues of tags and project markers. The first six follow the order of the project colour
/// palette, so a palette index casts straight to its hue.
/// </summary>
public enum TagHue
{
    Blue,
    Green,
    Plum,
    Red,
    Teal,
    Yellow,
    White,
}

/// <summary>
/// The theme's colour slots. Each slot is a static field, so drawing code can pass it by reference;
/// <see cref="Apply"/> rewrites them all and bumps <see cref="Version"/>.
/// </summary>
public static class Colors
{
    public static PgColor Text, TextTitle, TextHeader, TextLabel, TextSecondary, TextMuted, TextHint, TextPlaceholder,
        TextDisabled, PendingText;
    public static PgColor Surface, SurfaceSubtle, SurfaceHover, SurfaceActive, SurfacePressed;
    public static PgColor Border, BorderSubtle, BorderHover, BorderPressed, BorderDisabled, Divider, DividerStrong,
        GridLine, ChipBorder;
    public static PgColor Accent, AccentHover, AccentPressed, AccentSubtle, AccentFaint, AccentBorder, AccentText,
        AccentTextStrong, OnAccent, Focus, Selection, SelectionStrong;
    public static PgColor Error, ErrorText, ErrorSubtle, ErrorTint, ErrorBorder, ErrorBackground, Danger, DangerHover;
    public static PgColor Warning, WarningText, WarningSubtle, WarningTint, WarningBorder;
    public static PgColor Success, SuccessText, SuccessSubtle, SuccessTint;
    public static PgColor Overlay, Shadow, Track, ScrollbarThumb, ScrollbarThumbHover, CloseHover, ClosePressed,
        FilterHighlight, FilterBadge;
    public static PgColor SyntaxKeyword, SyntaxIdentifier, SyntaxLiteral, SyntaxReference, SyntaxPunctuation, SyntaxError;
    public static PgColor CanvasGrid, GraphReference, GraphInherits, GraphMarker, GraphEdgeSelected, GraphEdgeHighlighted,
        GraphPluginBadge, GraphPluginBadgeText;

    /// <summary>Bumped on every <see cref="Apply"/>, so caches of coloured output know to redo it.</summary>
    public static int Version { get; private set; }

    static ThemeKind _kind;

    // Name, light, dark.
    static readonly (string Name, string Light, string Dark)[] Stock =
    [
        ("Text", "#1F2329", "#E6E8EB"), ("TextTitle", "#111418", "#F4F5F7"), ("TextHeader", "#3A4049", "#C9CDD3"),
        ("TextLabel", "#4B525C", "#B4BAC2"), ("TextSecondary", "#5C636E", "#A3A9B2"), ("TextMuted", "#767D88", "#8C929B"),
        ("TextHint", "#8D939C", "#767C85"), ("TextPlaceholder", "#A2A8B0", "#646A73"), ("TextDisabled", "#B3B8BF", "#555A62"),
        ("PendingText", "#8D939C", "#767C85"),
        ("Surface", "#FFFFFF", "#1E2126"), ("SurfaceSubtle", "#F6F7F9", "#24272D"), ("SurfaceHover", "#EEF0F3", "#2C3037"),
        ("SurfaceActive", "#E4E7EC", "#353A42"), ("SurfacePressed", "#D9DDE3", "#3E434C"),
        ("Border", "#D5D9DF", "#3B4048"), ("BorderSubtle", "#E5E8EC", "#30343B"), ("BorderHover", "#B9BFC7", "#4B515A"),
        ("BorderPressed", "#A2A9B2", "#5A616B"), ("BorderDisabled", "#E5E8EC", "#30343B"), ("Divider", "#E5E8EC", "#30343B"),
        ("DividerStrong", "#CDD2D8", "#41464E"), ("GridLine", "#ECEEF1", "#2A2E34"), ("ChipBorder", "#D5D9DF", "#3B4048"),
        ("Accent", "#2F6FED", "#5B8FF5"), ("AccentHover", "#2760D4", "#74A1F7"), ("AccentPressed", "#1F50B5", "#8DB2F8"),
        ("AccentSubtle", "#DCE7FD", "#22345A"), ("AccentFaint", "#EEF3FE", "#1D2840"), ("AccentBorder", "#B3CBFA", "#33508A"),
        ("AccentText", "#2458C4", "#8DB2F8"), ("AccentTextStrong", "#173F91", "#B5CEFB"), ("OnAccent", "#FFFFFF", "#FFFFFF"),
        ("Focus", "#2F6FED", "#5B8FF5"), ("Selection", "#D3E1FC", "#28406E"), ("SelectionStrong", "#B3CBFA", "#33508A"),
        ("Error", "#D93A3A", "#F06A6A"), ("ErrorText", "#B42525", "#F59090"), ("ErrorSubtle", "#FDECEC", "#3A2224"),
        ("ErrorTint", "#F9D3D3", "#4E2A2D"), ("ErrorBorder", "#F0A9A9", "#6E3439"), ("ErrorBackground", "#FEF5F5", "#2E1E20"),
        ("Danger", "#D93A3A", "#E25555"), ("DangerHover", "#BF2D2D", "#F06A6A"),
        ("Warning", "#D98A0B", "#F0A93B"), ("WarningText", "#8F5A00", "#F5C270"), ("WarningSubtle", "#FEF5E3", "#362C1A"),
        ("WarningTint", "#FBE6BD", "#4A3A1E"), ("WarningBorder", "#F2CC82", "#6B5327"),
        ("Success", "#23A15A", "#44C27A"), ("SuccessText", "#1A7A44", "#7FD8A4"), ("SuccessSubtle", "#E8F6EE", "#1C3226"),
        ("SuccessTint", "#C9EBD7", "#24452F"),
        ("Overlay", "#000000", "#000000"), ("Shadow", "#0000001F", "#00000066"), ("Track", "#E4E7EC", "#353A42"),
        ("ScrollbarThumb", "#C2C7CE", "#4A5059"), ("ScrollbarThumbHover", "#A2A8B0", "#5E656F"),
        ("CloseHover", "#E81123", "#E81123"), ("ClosePressed", "#F1707A", "#F1707A"),
        ("FilterHighlight", "#FFF3C4", "#4A4120"), ("FilterBadge", "#2F6FED", "#5B8FF5"),
        ("SyntaxKeyword", "#8E3BC7", "#C792EA"), ("SyntaxIdentifier", "#1F2329", "#E6E8EB"), ("SyntaxLiteral", "#1A7A44", "#7FD8A4"),
        ("SyntaxReference", "#2458C4", "#82AAFF"), ("SyntaxPunctuation", "#767D88", "#8C929B"), ("SyntaxError", "#D93A3A", "#F06A6A"),
        ("CanvasGrid", "#E9ECF0", "#2A2E34"), ("GraphReference", "#2F6FED", "#5B8FF5"), ("GraphInherits", "#8E3BC7", "#C792EA"),
        ("GraphMarker", "#5C636E", "#A3A9B2"), ("GraphEdgeSelected", "#2F6FED", "#74A1F7"), ("GraphEdgeHighlighted", "#D98A0B", "#F0A93B"),
        ("GraphPluginBadge", "#EFE5FF", "#3A2E52"), ("GraphPluginBadgeText", "#5B2FA8", "#D2BCFA"),
    ];

    // Background and text per hue, light then dark; the light backgrounds are the project palette.
    static readonly (string LightBg, string LightText, string DarkBg, string DarkText)[] TagColors =
    [
        ("#D4E2FF", "#1F4FB0", "#263A66", "#B5CCFF"),
        ("#E6F7E9", "#1E7A3A", "#1F3B27", "#A8E2B8"),
        ("#EFE5FF", "#5B2FA8", "#352A4F", "#D2BCFA"),
        ("#FCE6D6", "#A8461A", "#4A2E20", "#F8C3A0"),
        ("#DAF4F5", "#17727A", "#1D3C3F", "#9FDFE3"),
        ("#FFF1D1", "#8F6300", "#463A1C", "#F5D48A"),
        ("#FFFFFF", "#3A4049", "#30343B", "#E6E8EB"),
    ];

    static readonly Dictionary<string, FieldInfo> Slots = typeof(Colors)
        .GetFields(BindingFlags.Public | BindingFlags.Static)
        .Where(x => x.FieldType == typeof(PgColor))
        .ToDictionary(x => x.Name);

    static Colors() => Apply(ThemeKind.Light);

    /// <summary>Every slot's stock colour in the theme, as <c>#RRGGBB</c> or <c>#RRGGBBAA</c>.</summary>
    public static Dictionary<string, string> Defaults(ThemeKind kind) =>
        Stock.ToDictionary(x => x.Name, x => kind == ThemeKind.Dark ? x.Dark : x.Light);

    /// <summary>
    /// Sets every slot to the theme's stock colour, then to <paramref name="overrides"/> where given.
    /// Returns the first problem (an unknown name or a colour that doesn't parse, which is skipped),
    /// or null.
    /// </summary>
    public static string? Apply(ThemeKind kind, Dictionary<string, string>? overrides = null)
    {
        _kind = kind;
        foreach (var (name, hex) in Defaults(kind))
            Slots[name].SetValue(null, Parse(hex)!.Value);
        string? error = null;
        foreach (var (name, hex) in overrides ?? [])
        {
            if (!Slots.TryGetValue(name, out var slot))
                error ??= $"Unknown color name \"{name}\".";
            else if (Parse(hex) is { } color)
                slot.SetValue(null, color);
            else
                error ??= $"\"{name}\": \"{hex}\" is not a #RRGGBB or #RRGGBBAA color.";
        }
        Version++;
        return error;
    }

    /// <summary>The background and text colours of a tag of <paramref name="hue"/> in the current theme.</summary>
    public static (PgColor Background, PgColor Text) Tag(TagHue hue)
    {
        var tag = TagColors[(int)hue];
        return _kind == ThemeKind.Dark
            ? (Parse(tag.DarkBg)!.Value, Parse(tag.DarkText)!.Value)
            : (Parse(tag.LightBg)!.Value, Parse(tag.LightText)!.Value);
    }

    static PgColor? Parse(string hex)
    {
        if (hex is not ['#', .. var digits] || digits.Length is not (6 or 8)
            || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            return null;
        if (digits.Length == 6) value = value << 8 | 0xFF;
        return (PgColor)new PgColor4B((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }
}

/// <summary>The draw-order layers of the client's own surfaces; higher draws in front.</summary>
public static class ZIndexes
{
    public static int TabBar = 10;
    public static int TabBarActiveBackground = 11;
    /// <summary>A tab's panel, drawn over the island of its active tab's background.</summary>
    public static int TabContent = 12;
    public static int TabBarActive = 12;
    /// <summary>The first popup layer; each stacked popup sits a <see cref="PopUpBand"/> above the one below.</summary>
    public static int PopUp = 100_000;
    public static int PopUpBand = 10_000;
    public static int Menu = 1_000_000;
    public static int DebugOverlay = 10_000_000;

    /// <summary>The layer of a control's own popup (an error tip, a list): just above what it is drawn over.</summary>
    public static int GetControlPopup(Gui gui) => gui.State.ZIndex + 1;
}
