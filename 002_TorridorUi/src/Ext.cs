/*
 * Shows a step-by-step wizard in a popup overlay whose callback draws the whole popup on each
 * call. Two locals captured by the callback, the opened flag and the current step, carry state
 * from one call to the next. Each call creates a new Wizard value from the saved step and passes
 * it by ref to the wizard's Draw, which may change nextStep, stepCounter or Close. After drawing,
 * the requested step is clamped and saved, and the callback returns whether the popup is still
 * open.
 */
using RalnoNia;
using Torridor.Ui.Controls;
using Gui = RalnoNia.Gui;
using Torridor.Ui.Host;

namespace Torridor.Ui;

public static class Ext
{
    /// <summary> Will open a wizard window where you can select things can press next or back </summary>
    public static void OpenPopupWizard(this Gui gui, IWizard wizard, string name)
    {
        // Makes popup.Open() run only on the first call of the callback.
        bool opened = false;
        int currentStep = 0;
        ScopedGui.Current.Overlays.Open(g =>
        {
            Popup popup = g.GetPopup();

            if (!opened)
            {
                popup.Open();
                opened = true;
            }

            g.SetZIndex(ref ZIndexes.PopUp);

            g.BlockInputBehindPopup();
            g.DrawRect(g.Rect.X, g.Rect.Y, g.Rect.Width, g.Rect.Height, Colors.Overlay.WithAlpha(0.2f));

            using (PopupScope scope = popup.Enter(g.OnAppScreen(0.5f, 0.5f, 0.5f, 0.5f), PopupBehavior.ContentBounds))
            using (gui.Node().Name("wizard").Width(820).Height(600).Enter())
            {
                gui.DrawPopupBackgroundBorderAndShadow(gui.CurrentNode);
                LayoutNode root = gui.Node();
                LayoutNode content = gui.Node();
                // nextStep starts equal to currentStep, so if Draw leaves it alone the wizard
                // stays on the same step.
                Wizard ed = new Wizard { currentStep = currentStep, nextStep = currentStep, Gui = gui };

                // The footer nodes are created before Draw runs so the wizard can put its buttons
                // into FooterLeft and FooterRight.
                using (gui.EnterPopupFooter())
                {
                    ed.FooterLeft = gui.Node().FlowX().Gap(6);
                    gui.Node().Width(Size.Expand());
                    ed.FooterRight = gui.Node().FlowX().Gap(6);
                }

                using (content.Width(Size.Expand()).Height(Size.Expand()).Padding(24).Enter())
                    wizard.Draw(g, ref ed);

                using (root.Height(52).PaddingLeft(20).PaddingRight(10).ContentAlignY(0.5f).Width(Size.Expand()).FlowX().Gap(10).Enter())
                {
                    gui.DrawRect(gui.CurrentNode.Rect.BottomCenter, gui.CurrentNode.Rect.Width, 1, Colors.Divider);

                    using (gui.EnterStateScope())
                    {
                        gui.SetTextFont(Fonts.FontSemiBold);
                        gui.SetTextSize(15);
                        gui.DrawText(name);
                    }

                    if (ed.stepCounter > 1)
                    {
                        using (gui.EnterStateScope())
                        {
                            gui.SetTextColor(Colors.TextPlaceholder);
                            gui.DrawText(UiText.StepOf(ed.currentStep + 1, ed.stepCounter));
                        }
                    }

                    gui.Node().Width(Size.Expand());
                    if (gui.IconButton(Icons.Cross))
                        ed.Close = true;
                }

                if (ed.Close) popup.Close();

                // Math.Max keeps the upper bound at zero or above, so Clamp never gets a minimum
                // larger than its maximum. For example, 3 steps and nextStep 5 gives 2, and 0
                // steps gives 0.
                currentStep = Math.Clamp(ed.nextStep, 0, Math.Max(0, ed.stepCounter - 1));
            }

            return popup.IsOpen();
        });
    }
}
