/*
 * Renders an immediate-mode account settings page where the signed-in user can rename themselves,
 * change their password, and manage the accounts saved on this device. Draw runs every frame and
 * keeps edit buffers and busy flags in fields. It hands submissions to Rename or ChangePassword,
 * which start async directory calls through ClientData.Run. Draw reads the busy flags to block
 * repeat submissions and show a loading button. Call results come back as error text that Draw
 * shows as hints until the user edits again.
 */
using System;
using System.Linq;
using System.Text.Json;
using MessagePack;
using RalnoNia;
using RalnoNia.Internal;
using Torridor.Core;
using Torridor.Data.Localization;
using Torridor.DirectoryModel.Entities;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using static Torridor.Ui.Controls.GuiControls;
namespace Torridor.Client.AppLifetime.Ui.UserSettings;

internal sealed class AccountPage
{
    private AppScope _appScope;
    private readonly SavedAccountList _accounts;

    /// <summary>
    /// Null means the name field shows the stored user name; non-null holds the user's unsubmitted
    /// edit.
    /// </summary>
    private string? _name;
    private Text? _nameError;
    private bool _renaming;

    private string _currentPassword;
    private string _newPassword;
    private string _repeated;
    private Text? _passwordError;
    private bool _passwordChanged;
    private bool _changingPassword;

    public AccountPage(AppScope appScope)
    {
        _appScope = appScope;
        _accounts = new SavedAccountList(_appScope.Directory);
        _currentPassword = "";
        _newPassword = "";
        _repeated = "";
    }

    private void Rename(IDirectoryProcedures directory,
        Guid userId,
        string name)
    {
        _nameError = null;
        // Set before the async call starts, so Draw neither resubmits nor discards the edit while
        // the rename is pending.
        _renaming = true;
        ClientData.Run(UiText.Rename, async () =>
        {
            try
            {
                // A null result is treated as success; non-null text is shown under the name
                // field.
                _nameError = await directory.RenameUser(userId, name);
            }
            finally
            {
                _renaming = false;
            }
        });
    }

    private void ChangePassword(IDirectoryProcedures directory)
    {
        _passwordError = null;
        _changingPassword = true;
        // The values are snapshotted because the callback later clears these fields, and the user
        // may keep typing while the call is awaited.
        var current = _currentPassword;
        var next = _newPassword;

        ClientData.Run(UiText.ChangePassword, async () =>
        {
            try
            {
                _passwordError = await directory.ChangePassword(current, next);
            }
            finally
            {
                _changingPassword = false;
            }

            // The current password is always cleared. The new and repeated passwords are kept
            // after a failure, so the user can retry without retyping them.
            _passwordChanged = _passwordError == null;
            _currentPassword = "";

            if (!_passwordChanged)
                return;

            _newPassword = "";
            _repeated = "";
        });
    }

    public void Draw(Gui gui)
    {
        using var scroll = gui.EnterScrollView(gui.Node(Size.Expand()).Padding(2));

        using var _ = gui.Node()
            .Width(Size.Expand())
            .MaxWidth(420)
            .Gap(12)
            .Enter();

        // Until sync metadata and a current user exist, only the empty scroll container is drawn.
        var sync = _appScope.Meta?.Sync;

        if (sync == null || _appScope.CurrentUser is not { } user)
            return;

        var userName = GuiControls.DrawLabeledInput(gui,
            UiText.Name, _name ?? user.Name,
            new() { Width = Size.Expand() });

        if (userName.Changed)
        {
            _name = userName.Value;
            _nameError = null;
        }

        var nameInteractable = userName.ValueInteractable;

        // Drops the edit buffer once the field loses focus and the text either matches the stored
        // name after trimming or the last rename failed. For example, typing "Ann " for user "Ann"
        // and leaving the field falls back to the stored name without renaming.
        if (_name != null && !nameInteractable.HasFocus() && !_renaming &&
            (_name.Trim() == user.Name || _nameError != null))
            _name = null;

        // Submits on Enter or focus loss only when the trimmed text differs and no rename is
        // running; the untrimmed text is what gets sent.
        if (_name != null && _name.Trim() != user.Name && !_renaming &&
            (nameInteractable.OnKeyDown(Key.Enter, KeyPropagationSettings.All) ||
                nameInteractable.OnLostFocus()))
            Rename(sync.DirectoryProcedures, sync.UserId, _name);
        
        GuiControls.DrawHint(gui, _nameError?.ToString(), Colors.Danger);
        GuiControls.DrawReadonlyLabeledInput(gui, UiText.Email, user.Email);

        using (gui.Node().PaddingTop(12).Enter())
        {
            gui.SetTextFont(Fonts.FontSemiBold);
            gui.DrawText(UiText.Password);
        }

        var current = GuiControls.DrawLabeledPasswordInput(gui,
            UiText.CurrentPassword, _currentPassword, Size.Expand());
        _currentPassword = current.Value;

        var newly = GuiControls.DrawLabeledPasswordInput(gui,
            UiText.NewPassword, _newPassword, Size.Expand());
        _newPassword = newly.Value;

        var repeat = GuiControls.DrawLabeledPasswordInput(gui,
            UiText.RepeatNewPassword, _repeated, Size.Expand());
        _repeated = repeat.Value;

        // Any edit hides the stale error or success message.
        if (current.Changed || newly.Changed || repeat.Changed)
        {
            _passwordError = null;
            _passwordChanged = false;
        }

        // Only one hint shows, in priority order: mismatch, then too short, then success, then the
        // error returned by the call.
        if (_repeated.Length > 0 && _repeated != _newPassword)
            GuiControls.DrawHint(gui, UiText.PasswordsDontMatch, Colors.Danger);
        else if (_newPassword.Length > 0 && _newPassword.Length < Passwords.MinimumLength)
            GuiControls.DrawHint(gui, Passwords.TooShort, Colors.Danger);
        else if (_passwordChanged)
            GuiControls.DrawHint(gui, UiText.PasswordChanged, Colors.TextHint);
        else
            GuiControls.DrawHint(gui, _passwordError?.ToString(), Colors.Danger);

        var changing = _changingPassword;
        // Ready requires a current password, a new one of at least Passwords.MinimumLength
        // characters, a matching repeat, and no change already running.
        var ready = !changing && _currentPassword.Length > 0 &&
            _newPassword.Length >= Passwords.MinimumLength && _newPassword == _repeated;

        var button = GuiControls.Button(gui, UiText.ChangePassword, true, !ready && !changing,
            loading: changing);

        // Pressing Enter in the repeat field submits the change just like the button does.
        if (ready && (button ||
                repeat.ValueInteractable.OnKeyDown(Key.Enter, KeyPropagationSettings.All)))
            ChangePassword(sync.DirectoryProcedures);

        DrawAccounts(gui);
    }

    private void DrawAccounts(Gui gui)
    {
        using (gui.Node().PaddingTop(12).Enter())
        {
            gui.SetTextFont(Fonts.FontSemiBold);
            gui.DrawText(UiText.AccountsOnThisDevice);
        }

        _accounts.Draw(gui, _appScope);

        using (gui.Node().FlowX().Gap(8).Enter())
        {
            // Passing null is how the Add Account action is requested.
            if (gui.Button(UiText.AddAccount, false, false, Icons.Plus))
                _appScope.SwitchAccount(null);

            if (gui.Button(UiText.LogOut, false, false, Icons.Locked))
                _appScope.Logout();
        }
    }
}
