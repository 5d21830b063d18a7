using Torridor.BaseModel;
using Torridor.Ui.Controls;
using RalnoNia;

namespace Torridor.Ui;

/// <summary>
/// Step-by-step dialog. Counts the steps it declares every frame and shows one, so
/// reordering or inserting a step cannot desync the buttons from the content.
/// </summary>
public ref struct Wizard
{
    /// <summary>
    /// Counted from zero each frame; a Step call that matches currentStep is the one drawn. The
    /// host is expected to move nextStep into currentStep between frames.
    /// </summary>
    public int stepCounter, currentStep, nextStep;

    /// Declare the next step. Returns whether it is the one to draw.
    public bool Step() => stepCounter++ == currentStep;

    public LayoutNode FooterLeft, FooterRight;

    public Gui Gui;
    public bool Close;

    string? blockedReason;

    /// Prevent advancing, shown as the Next button's tooltip.
    public void Block(string reason)
    {
        // Only the first reason a frame gives is kept, so the earliest failing check is the one
        // shown.
        if (blockedReason == null)
            blockedReason = reason;
    }

    public void CancelButton()
    {
        if (Gui.Button(UiText.Cancel, false))
            Close = true;
    }

    public void NextButton()
    {
        // Disabled while any reason is set, so clicking cannot advance past a blocked step.
        var next = Gui.Button(UiText.Next, true, blockedReason != null);
        if (blockedReason != null)
            Gui.AddTooltip(next.LayoutNode, new Tooltip(blockedReason));
        if (next)
            nextStep = currentStep + 1;
    }

    public void BackButton()
    {
        // Not bounded here: on the first step this gives -1, which matches no Step call.
        if (Gui.Button(UiText.Back, false))
            nextStep = currentStep - 1;
    }
}
