/*
 * Users are drawn as a badge built from the object id and the name. A creation flow is offered
 * only inside the meta project. The flow collects an email and an optional name, then starts the
 * directory's CreateUser through a picker. A later frame reads the picked result. A created user
 * switches the popup to a confirmation view, and an error is shown under the email field. All
 * input and outcome state lives in fields, so it survives across frames.
 */
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Core;
using Torridor.Data.Localization;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// A user shows as avatar + name, and the meta project's *Users* table can add one
/// (creation flow below).
internal sealed class UserUi(ProjectScope projectScope) : EntityUi<User>
{
    /// <summary>
    /// Outside the meta project the array is empty, so no way to create a user is offered.
    /// </summary>
    public override CreationFlow[] CreationFlows()
        => projectScope.ProjectId != ProjectIds.Meta ? [] : [new UserCreationFlow(projectScope)];

    public override bool DrawIcon(Gui gui, User user, float size)
    {
        var name = Torridor.BaseModel.Values.BuiltInValueAccessors.GetStringFldValueForFrame(user.DbSession, user.ObjId, User.Fields.Name);
        GuiControls.DrawUserBadge(gui, user.ObjId, name, size);
        return true;
    }
}

/// Email is the stable part (identifier); name is change-friendly and defaults to the part
/// of the email before the '@'. Creating the user goes through the project's directory, which
/// sends a verification code to the email; the result says whether that email went out.
internal sealed class UserCreationFlow(ProjectScope projectScope) : CreationFlow
{
    private string _email = "";
    private string _name = "";
    private Text? _error;
    /// <summary>
    /// One-shot flag, so focus is requested only on the first frame and not every frame.
    /// </summary>
    private bool _focused;
    /// <summary>
    /// Once this is set, the form is no longer drawn and only the confirmation view is shown.
    /// </summary>
    private CreatedUser? _created;

    public override string Name => UiText.User;

    public override CreationStep Draw(Gui gui, CreationDraft draft)
    {
        // The picker carries the async result between frames. It is checked before any drawing, so
        // a result that has just arrived decides what this frame shows.
        var discover = gui.GetPicker<CreateUserResult>();
        if (discover.TryGetPicked(out var result))
        {
            _created = result.Created;
            _error = result.Error;
        }
        if (_created is { } created) return DrawCreated(gui, created);
        var email = _email.Trim();
        var at = email.IndexOf('@');
        using (EnterContent(gui))
        {
            var emailInput = gui.DrawLabeledInput(UiText.Email, _email, new TextInputOptions { Width = Size.Expand() });
            if (!_focused)
            {
                _focused = true;
                emailInput.ValueInteractable.RequestFocus();
            }
            if (emailInput.Changed)
            {
                // Editing the email clears any earlier error, so it doesn't linger next to changed
                // input.
                _email = emailInput.Value;
                _error = null;
            }
            if (_error is { } error)
            {
                using var errorScope = gui.EnterStateScope();
                gui.SetTextSize(12f);
                gui.SetTextColor(Colors.Error);
                gui.DrawText(error);
            }
            var nameInput = gui.DrawLabeledInput(UiText.Name, _name, new TextInputOptions
            {
                Width = Size.Expand(),
                Placeholder = at > 0 ? email[..at] : null
            });
            if (nameInput.Changed) _name = nameInput.Value;
            gui.SetTextSize(12f);
            gui.SetTextColor(Colors.TextHint);
            gui.DrawText(UiText.UserGetsCodeEmail);
        }
        using (gui.EnterPopupFooter())
        {
            // Tells the draft a save is in progress while the picker's request is still open.
            draft.Saving = discover.IsOpen();
            // Cancel, or any step other than Create, is returned as it is. The request starts only
            // on Create, and it uses the trimmed email.
            if (CancelAndCreate(gui, draft, at > 0) is var step && step != CreationStep.Create) return step;
            discover.Open(projectScope.Directory.CreateUser(email, _name));
            return CreationStep.Working;
        }
    }

    /// <summary>
    /// Shows the new user's name, then either the reason the code email failed or which address it
    /// went to. Only Done ends the flow; every other frame returns Working, so the popup stays
    /// open.
    /// </summary>
    private static CreationStep DrawCreated(Gui gui, CreatedUser created)
    {
        using (EnterContent(gui))
        {
            using (gui.Node().Enter())
            {
                gui.SetTextFont(Fonts.FontSemiBold);
                gui.DrawText(UiText.UserWasCreated(created.Name));
            }
            using (gui.Node().Width(Size.Expand()).Enter())
            {
                gui.SetTextSize(12f);
                gui.SetWordWrap(WordWrap.Character);
                if (created.EmailError is { } error)
                {
                    gui.SetTextColor(Colors.Error);
                    gui.DrawText(UiText.CodeEmailNotSent(error));
                }
                else
                {
                    gui.SetTextColor(Colors.TextHint);
                    gui.DrawText(UiText.WeEmailedCode(created.Email));
                }
            }
        }
        using (gui.EnterPopupFooter())
        {
            gui.Node().Width(Size.Expand());
            if (gui.Button(UiText.Done)) return CreationStep.Done;
        }
        return CreationStep.Working;
    }
}
