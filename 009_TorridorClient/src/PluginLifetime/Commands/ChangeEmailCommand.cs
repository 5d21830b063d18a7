/*
 * Lets the user edit one user's email. A text prompt is prefilled with the current address, the
 * scope's Directory applies the change, and a returned localized Text is shown as an error
 * notification.
 */
using System.Threading.Tasks;
using Torridor.BaseModel.Entities;
using Torridor.Client.PluginLifetime.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

internal class ChangeEmailCommand : IContextCommand<User> {
    private ProjectScope projectScope;

    public ChangeEmailCommand(ProjectScope projectScope) {
        this.projectScope = projectScope;
    }

    public string GetTitle() {
        return UiText.ChangeEmail;
    }

    public string? IconName => "Edit";

    public Data.Availability IsAvailable(User[] objs, CommandContext context) {
        // Only a single selected user is supported; Execute reads objs[0].
        if (objs.Length != 1) {
            return Data.Availability.Hidden;
        }
        return Data.Availability.Visible;
    }

    public async Task Execute(User[] objs, CommandContext context) {
        var userId = objs[0].ObjId;
        string currentEmail = objs[0].Email;
        
        string? email = await Prompts.GiveText(projectScope, UiText.ChangeEmail, currentEmail);
        // A null from the prompt ends the command without calling the directory.
        if(email is null) return;
        var result = await projectScope.Directory.ChangeEmail(userId, email);
        // Only a Text result counts as failure; any other result is ignored without a
        // notification.
        if (result is Data.Localization.Text error) {
            projectScope.Notifications.Show(
                MessageSeverity.Error,
                title: UiText.EmailNotChanged,
                description: error
            );
        }
    }
}
