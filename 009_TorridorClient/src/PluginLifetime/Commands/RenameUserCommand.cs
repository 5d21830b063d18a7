/*
 * Offers a rename action for exactly one selected user. It opens a text prompt that starts with
 * the user's current name and, unless the prompt gives back null, sends the new name to the
 * project directory. If the directory returns an error text, that text is shown as an error
 * notification; otherwise nothing further happens.
 */
using System;
using System.Threading.Tasks;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.PluginLifetime.Ui;
using Torridor.Data;
using Torridor.Ui.Host;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// <para>Sets a user's name, on the server, through the project's directory.</para>
/// </summary>
internal class RenameUserCommand : IContextCommand<User>
{
    private readonly ProjectScope _projectScope;

    public RenameUserCommand(ProjectScope projectScope)
        => _projectScope = projectScope;

    public string GetTitle() => UiText.Rename;

    public string IconName => "Edit";

    public Availability IsAvailable(User[] objs, CommandContext context)
    {
        // Zero or several users hide the command instead of disabling it.
        if (objs.Length != 1)
            return Availability.Hidden;
        return Availability.Visible;
    }

    public async Task Execute(User[] objs, CommandContext context)
    {
        var userId = objs[0].ObjId;
        var name = objs[0].Name;
        var newName = await Prompts.GiveText(_projectScope, UiText.RenameUser, name);
        // A null answer ends the command without contacting the directory.
        if (newName is null)
            return;
        // A non-null result is taken as the error text.
        if (await _projectScope.Directory.RenameUser(userId, newName) is { } error)
            _projectScope.Notifications.Show(MessageSeverity.Error,
                UiText.NotRenamed, error);
    }
}
