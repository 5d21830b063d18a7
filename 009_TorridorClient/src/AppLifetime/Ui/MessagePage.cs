using RalnoNia;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.Client.AppLifetime.Ui;

/// <summary>
/// A page with one centred column: a title, an optional message under it, then what the caller
/// draws inside the scope (fields, buttons). The sign-in form, the update screen and the pages
/// that say why something can't go on use it.
/// </summary>
internal static class MessagePage
{
    public static EnteredLayoutNodeScope Enter(Gui gui, string name, string title, string? message = null, float width = 420f)
    {
        // The page fills what is left of the window and centres the column in it; the column is
        // entered straight from the current node, so the scope ends both.
        var page = gui.Node(Size.Expand()).Name(name).ContentAlign(0.5f);
        var scope = page.AppendNode().Width(width).Gap(12).Enter();
        gui.SetTextFont(Fonts.FontSemiBold);
        gui.SetTextSize(20f);
        gui.SetTextColor(in Colors.TextTitle);
        using (gui.Node().Width(Size.Expand()).Enter())
        {
            gui.SetWordWrap(WordWrap.SingleWord);
            gui.DrawText(title);
        }
        gui.SetTextFont(Fonts.FontRegular);
        gui.SetTextSize(13f);
        gui.SetTextColor(in Colors.Text);
        gui.DrawHint(message);
        return scope;
    }
}

/// <summary>
/// A small status chip in a bar: an icon and a label in the severity's colour (muted without
/// one), highlighted while hovered or while what it opens is open. The caller may add to it inside
/// the scope and reads clicks from its node.
/// </summary>
internal static class StatusChip
{
    public static EnteredLayoutNodeScope Enter(Gui gui, MessageSeverity? severity, string icon, string label, bool active)
    {
        var scope = gui.Node().Name("status-chip").Height(26).PaddingX(8).FlowX().Gap(6).ContentAlignY(0.5f).Enter();
        var color = severity switch
        {
            MessageSeverity.Error => Colors.ErrorText,
            MessageSeverity.Warning => Colors.WarningText,
            MessageSeverity.Success => Colors.SuccessText,
            MessageSeverity.Info => Colors.AccentText,
            _ => Colors.TextMuted,
        };
        if (active || gui.CurrentNode.GetInteractable().OnHover())
            gui.DrawSdBackgroundRect(6f).SolidColor(Colors.SurfaceHover);
        gui.DrawIcon(icon, 13f, color);
        gui.SetTextFont(Fonts.FontMedium);
        gui.SetTextColor(in color);
        gui.DrawText(label);
        return scope;
    }
}
