/*
 * A global command that asks the user to pick one of the session's models and then asks the server
 * to export it by key. It then shows either a success notification naming the key or an error
 * notification with the server's error text.
 */
using Torridor.Client.PluginLifetime.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Core;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Commands;

internal sealed class ExportModelCommand : ICommand
{
    private readonly ProjectScope _projectScope;

    public ExportModelCommand(ProjectScope projectScope)
    {
        _projectScope = projectScope;
    }

    public string GetTitle()
    {
        return (string)UiText.ExportModel;
    }

    public string? IconName => "Export";

    public async Task Execute()
    {
        var all = _projectScope.Session.ModelCollection.Models.ToArray();
        // The picker gets no icon selector, so models are listed by label only; a null pick
        // cancels before any server call is made.
        var type = await Prompts.PickFromList(_projectScope, UiText.ExportModel, all,
            x => x.Label, null);
        if (type is null)
            return;
        var result = await _projectScope.ServerProcedures.ExportModel(type.Key);
        if (result.Success)
            _projectScope.Notifications.Show(MessageSeverity.Success, UiText.ModelExported, type.Key,
                icon: Icons.Export);
        else
            _projectScope.Notifications.Show(MessageSeverity.Error, UiText.ExportFailed, result.Error);
    }
}
