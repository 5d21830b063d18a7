/*
 * Draws the sign-in page and its two-step password reset as one form. The form's state lives in a
 * scoped Form object, so the typed text, the current step and any pending request survive between
 * frames. Each step's draw method checks its fields and, when a button is pressed or Enter is hit,
 * passes an async request to Submit, which marks the form busy and opens a picker on the task.
 * When the picker yields an Outcome on a later frame, DrawForm moves to the step it names, shows
 * its error or info and clears both password fields; links change steps directly through GoTo.
 */
using System.Threading.Tasks;

using RalnoNia;
using RalnoNia.Internal;

using Torridor.Core;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.AppLifetime.Ui;

internal static class LoginScreen
{
    // What the user is typing that outlives a frame.
    private sealed class Form
    {
        /// <summary>
        /// A fresh form starts at SignIn; DrawForm relies on this when it focuses the password
        /// field of a fresh, prefilled form.
        /// </summary>
        public Step Step = Step.SignIn;
        public string Email = "";
        public string Password = "";
        public string Code = "";
        public string Repeated = "";
        public string? Error;
        public string? Info;
        /// <summary>
        /// Set by Submit and cleared only when an Outcome is picked; while it is true, no step can
        /// submit again.
        /// </summary>
        public bool Submitting;

        // The accounts saved on this device, built when the form is first shown.
        public SavedAccountList? Accounts;
    }

    private enum Step
    {
        SignIn,
        RequestCode,
        EnterCode
    }

    public static void Draw(RalnoNia.Gui gui, AppScope appScope)
    {
        // The title bar is entered and left at once with an empty body, so only the bar is drawn
        // above the form.
        using (TitleBar.Enter(gui, appScope)) { }
        DrawForm(gui, appScope);
    }

    private static void DrawForm(RalnoNia.Gui gui, AppScope appScope)
    {
        DirectoryClient directory = appScope.Directory;
        ScopedGui scopedGui = ScopedGui.Current;
        // fresh is true only the first time the form is fetched in this scope, so the prefill and
        // the account list are built once.
        Form form = scopedGui.GetObj<Form>(out bool fresh);
        if (fresh)
        {
            form.Email = directory.PrefilledEmail;
            form.Accounts = new SavedAccountList(directory);
        }

        Picker<Outcome> outcome = gui.GetPicker<Outcome>();
        // Every outcome, success or failure, clears both password fields, so a retry means typing
        // them again; Email and Code are kept.
        if (outcome.TryGetPicked(out Outcome result))
        {
            form.Submitting = false;
            form.Step = result.Next;
            form.Error = result.Error;
            form.Info = result.Info;
            form.Password = "";
            form.Repeated = "";
        }

        using (MessagePage.Enter(
            gui, "login-form", form.Step == Step.SignIn ? UiText.SignIn : UiText.SetYourPassword,
            width: 340f))
        {
            // The session-ended note gives way to a real error so the two don't stack. The notes
            // are drawn in a data scope of their own, so the fields below keep their keys, and the
            // focus, when a note goes.
            using (gui.EnterDataScope("notes"))
            {
                if (form.Step == Step.SignIn && directory.SessionExpired && form.Error == null)
                {
                    gui.DrawHint(UiText.SessionEnded, Colors.TextHint);
                }
                if (form.Info != null)
                {
                    gui.DrawHint(form.Info, Colors.TextHint);
                }
            }

            Control<string> emailInput = gui.DrawLabeledInput(
                UiText.Email, form.Email, new GuiControls.TextInputOptions { Width = Size.Expand() });
            form.Email = emailInput.Value;
            // Focus goes to the email field only on the fresh frame and only when nothing was
            // prefilled; with a prefilled email the sign-in password field is focused instead.
            if (fresh && form.Email.Length == 0)
            {
                emailInput.ValueInteractable.RequestFocus();
            }

            switch (form.Step)
            {
                case Step.SignIn: DrawSignIn(gui, directory, form, outcome, fresh && form.Email.Length > 0); break;
                case Step.RequestCode: DrawRequestCode(gui, directory, form, outcome, emailInput.ValueInteractable); break;
                case Step.EnterCode: DrawEnterCode(gui, directory, form, outcome); break;
            }

            // Accounts is always set on the fresh frame, so it is not null here; a divider, a
            // label and a second divider come before the account list.
            if (!form.Accounts!.IsEmpty)
            {
                using (gui.Node()
                    .Width(Size.Expand())
                    .FlowX().Gap(10)
                    .ContentAlignY(0.5f)
                    .PaddingTop(6)
                    .Enter())
                {
                    using (gui.Node().Width(Size.Expand()).Height(1).Enter())
                    {
                        gui.DrawBackgroundRect(Colors.DividerStrong);
                    }
                    using (gui.Node().Enter())
                    {
                        gui.SetTextSize(12);
                        gui.SetTextColor(Colors.TextMuted);
                        gui.DrawText(UiText.SignedInOnThisDevice);
                    }
                    using (gui.Node().Width(Size.Expand()).Height(1).Enter())
                    {
                        gui.DrawBackgroundRect(Colors.DividerStrong);
                    }
                }
                form.Accounts.Draw(gui, appScope);
            }
        }
    }

    private static void DrawSignIn(
        RalnoNia.Gui gui,
        DirectoryClient directory,
        Form form,
        Picker<Outcome> picker,
        bool focusPassword)
    {
        Control<string> passwordInput = gui.DrawLabeledPasswordInput(UiText.Password, form.Password);
        form.Password = passwordInput.Value;
        if (focusPassword)
        {
            passwordInput.ValueInteractable.RequestFocus();
        }
        gui.DrawHint(form.Error, Colors.Danger);

        // The email is trimmed for this check and for the request, but the password is not, so
        // spaces in it count.
        bool canSubmit = !form.Submitting
                         && form.Email.Trim().Length > 0
                         && form.Password.Length > 0;
        // The button is disabled whenever submitting is not allowed, including while a request
        // runs; during that time its label changes to the signing-in text.
        bool pressed = gui.Button(
            form.Submitting ? UiText.SigningIn : UiText.SignIn, primary: true, disabled: !canSubmit);
        // canSubmit is checked first, so pressing Enter while busy or with a field empty does
        // nothing.
        if (canSubmit && (pressed ||
                          passwordInput.ValueInteractable.OnKeyDown(Key.Enter, KeyPropagationSettings.Enable)))
        {
            Submit(form, picker, SignIn(directory, form.Email.Trim(), form.Password));
        }

        using (gui.Node().Width(Size.Expand()).FlowX().Gap(12).Enter())
        {
            if (gui.Link(UiText.ForgotPassword))
            {
                GoTo(form, Step.RequestCode);
            }
            if (gui.Link(UiText.IHaveACode))
            {
                // Already holding a code, so there is nothing to send first.
                GoTo(form, Step.EnterCode);
            }
        }
    }

    private static void DrawRequestCode(
        RalnoNia.Gui gui,
        DirectoryClient directory,
        Form form,
        Picker<Outcome> picker,
        Interactable emailInput)
    {
        gui.DrawHint(UiText.WellEmailYouACode, Colors.TextHint);
        gui.DrawHint(form.Error, Colors.Danger);

        bool canSubmit = !form.Submitting && form.Email.Trim().Length > 0;
        // Unlike on the sign-in step, the button stays enabled but shows as loading while
        // submitting; canSubmit is false then, so no second request goes out.
        bool pressed = gui.Button(UiText.SendCode, primary: true, disabled: !canSubmit && !form.Submitting, loading: form.Submitting);
        // Enter in the email field, passed in from DrawForm, sends the code.
        if (canSubmit && (pressed || emailInput.OnKeyDown(Key.Enter, KeyPropagationSettings.Enable)))
        {
            Submit(form, picker, RequestCode(directory, form.Email.Trim()));
        }

        if (gui.Link(UiText.BackToSignIn))
        {
            GoTo(form, Step.SignIn);
        }
    }

    private static void DrawEnterCode(
        RalnoNia.Gui gui,
        DirectoryClient directory,
        Form form,
        Picker<Outcome> picker)
    {
        Control<string> codeInput = gui.DrawLabeledInput(
            UiText.Code, form.Code, new GuiControls.TextInputOptions { Width = Size.Expand() });
        form.Code = codeInput.Value;
        Control<string> passwordInput = gui.DrawLabeledPasswordInput(UiText.NewPassword, form.Password);
        form.Password = passwordInput.Value;
        Control<string> repeatedInput = gui.DrawLabeledPasswordInput(UiText.RepeatPassword, form.Repeated);
        form.Repeated = repeatedInput.Value;

        // Only one hint is shown, in this order: mismatch, then too short, then the server error.
        // With Password "abc" and Repeated "abd" the mismatch is shown; with Repeated empty, "abc"
        // shows the too-short hint if it is under MinimumLength.
        if (form.Repeated.Length > 0 && form.Repeated != form.Password)
        {
            gui.DrawHint(UiText.PasswordsDontMatch, Colors.Danger);
        }
        else if (form.Password.Length > 0 && form.Password.Length < Passwords.MinimumLength)
        {
            gui.DrawHint(Passwords.TooShort, Colors.Danger);
        }
        else
        {
            gui.DrawHint(form.Error, Colors.Danger);
        }

        // A new password needs a non-empty trimmed email and code, at least MinimumLength
        // characters, and an exact match with the repeated field.
        bool canSubmit = !form.Submitting
                         && form.Email.Trim().Length > 0
                         && form.Code.Trim().Length > 0
                         && form.Password.Length >= Passwords.MinimumLength
                         && form.Password == form.Repeated;
        bool pressed = gui.Button(UiText.SetPasswordAndSignIn, primary: true, disabled: !canSubmit && !form.Submitting, loading: form.Submitting);
        // Enter submits only from the repeat field, the last of the three inputs.
        if (canSubmit && (pressed || repeatedInput.ValueInteractable.OnKeyDown(Key.Enter, KeyPropagationSettings.Enable)))
        {
            Submit(form, picker, ResetPassword(directory, form.Email.Trim(), form.Code.Trim(), form.Password));
        }

        using (gui.Node().Width(Size.Expand()).FlowX().Gap(12).Enter())
        {
            // Going back to request another code keeps the typed email and code.
            if (gui.Link(UiText.SendNewCode))
            {
                GoTo(form, Step.RequestCode);
            }
            if (gui.Link(UiText.BackToSignIn))
            {
                GoTo(form, Step.SignIn);
            }
        }
    }

    // A failure comes back as the message to show rather than as an exception.
    private static async Task<Outcome> SignIn(DirectoryClient directory, string email, string password)
    {
        string? error = await directory.Login(email, password);
        // Sign-in always comes back to the SignIn step, with the error set or null.
        return new Outcome(Step.SignIn, error, null);
    }

    private static async Task<Outcome> RequestCode(DirectoryClient directory, string email)
    {
        string? error = await directory.RequestCode(email);
        // On a failure the form stays on RequestCode and shows the error; on success it moves to
        // EnterCode with a note that names the email.
        return error != null
            ? new Outcome(Step.RequestCode, error, null)
            : new Outcome(Step.EnterCode, null, UiText.CodeSentIfAccountExists(email));
    }

    private static async Task<Outcome> ResetPassword(DirectoryClient directory, string email, string code, string password)
    {
        string? error = await directory.ResetPassword(email, code, password);
        // The form stays on EnterCode whether or not the reset failed; only the error tells the
        // two cases apart.
        return new Outcome(Step.EnterCode, error, null);
    }

    /// <summary>
    /// The task is already running when it gets here, because async methods start when called; the
    /// picker hands its result to DrawForm on a later frame.
    /// </summary>
    private static void Submit(Form form, Picker<Outcome> picker, Task<Outcome> work)
    {
        form.Submitting = true;
        form.Error = null;
        picker.Open(work);
    }

    /// <summary>
    /// Clears the messages and both passwords, but keeps Email and Code and leaves Submitting
    /// unchanged.
    /// </summary>
    private static void GoTo(Form form, Step step)
    {
        form.Step = step;
        form.Error = null;
        form.Info = null;
        form.Password = "";
        form.Repeated = "";
    }

    /// <summary>
    /// The step to show next, plus an error or info message to display; either message may be null.
    /// </summary>
    private sealed record Outcome(Step Next, string? Error, string? Info);
}
