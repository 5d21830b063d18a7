/*
 * For exactly one selected user, asks the project directory to send a sign-in code and always
 * reports the outcome. If the directory returns an error text, it is shown as an error
 * notification. Otherwise an info notification names the user's email address.
 */
using System;
using System.Threading.Tasks;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Ui.Host;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// <para>Asks the server to email a user a code for signing in.</para>
/// </summary>
internal class SendCodeCommand : IContextCommand<User>
{
    private readonly ProjectScope _projectScope;

    public SendCodeCommand(ProjectScope projectScope)
        => _projectScope = projectScope;

    public string GetTitle() => UiText.SendCode;

    public string IconName => "Unlocked";

    public Availability IsAvailable(User[] objs, CommandContext context)
    {
        if (objs.Length != 1)
            return Availability.Hidden;
        return Availability.Visible;
    }

    public async Task Execute(User[] objs, CommandContext context)
    {
        var userId = objs[0].ObjId;
        // The address is read before the await and is used only in the success message.
        var email = objs[0].Email;
        // A non-null result means no code was sent.
        if (await _projectScope.Directory.SendCode(userId) is { } error)
            _projectScope.Notifications.Show(MessageSeverity.Error,
                UiText.NoCodeSent, error);
        else
            _projectScope.Notifications.Show(MessageSeverity.Info,
                UiText.CodeSent, UiText.UserGotCodeEmail(email));
    }
}
