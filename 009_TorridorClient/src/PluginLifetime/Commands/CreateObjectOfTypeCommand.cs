/*
 * A global command that lets the user pick an entity type from the project model, opens the
 * creation panel for that type, and opens the resulting object in the workspace. Cancelling either
 * the type pick or the panel ends the command without effect.
 */
using Torridor.Client.PluginLifetime.Ui;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.Model;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

internal sealed class CreateObjectOfTypeCommand : ICommand
{
    private readonly ProjectScope _projectScope;

    public CreateObjectOfTypeCommand(ProjectScope projectScope)
    {
        _projectScope = projectScope;
    }

    public string GetTitle()
    {
        return (string)UiText.CreateObject;
    }

    public string? IconName => "Plus";

    public async Task Execute()
    {
        var entityUis = _projectScope.PluginScope.EntityUis;
        // The candidates are the non-abstract types from EntityDefinitionsWithoutLinks; a
        // server-owned type is kept only if the plugin UI has at least one creation flow for it.
        var all = _projectScope.Session.ModelCollection.EntityDefinitionsWithoutLinks
            .Where(x => !x.IsAbstract && (!x.IsServerOwned || entityUis.CreationFlows(x).Length != 0))
            .ToArray();
        var type = await Prompts.PickFromList(_projectScope, UiText.CreateObject, all,
            x => x.Label,
            x => x.Icon);
        if (type is null)
            return;
        // No owner is added to the CreationContext here, unlike the reference-list path.
        var obj = await CreateObjectPanel.Open(_projectScope, type,
            new CreationContext());
        if (obj is not null)
            _projectScope.Workspace.Open(obj.Value);
    }
}
