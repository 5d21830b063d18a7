/*
 * A global command that fetches the test data generators known to the server, lets the user choose
 * one, runs it on the server and reports the outcome as a notification.
 */
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Commands;

internal sealed class GenerateTestDataCommand : ICommand
{
    private readonly ProjectScope _projectScope;

    public GenerateTestDataCommand(ProjectScope projectScope)
    {
        _projectScope = projectScope;
    }

    public string GetTitle()
    {
        return (string)UiText.GenerateTestData;
    }

    public string? IconName => "Plus";

    public async Task Execute()
    {
        var generators = await _projectScope.ServerProcedures.GetTestDataGenerators();
        // When there are no generators, an info notification is shown in place of the picker and
        // the command stops.
        if (generators.Length == 0)
        {
            _projectScope.Notifications.Show(MessageSeverity.Info, UiText.NoTestDataGenerators,
                UiText.NoPluginProvidesGenerator);
            return;
        }

        // Each generator is labelled by itself through x => x; a null pick ends the command
        // without any server call.
        var generator = await ClientData.PickFromList(UiText.GenerateTestData, generators, x => x);
        if (generator is null)
            return;
        var result = await _projectScope.ServerProcedures.GenerateTestData(generator);
        // On failure the errors are joined one per line through ToString, and a null Errors list
        // gives an empty detail text.
        if (result.Success)
            _projectScope.Notifications.Show(MessageSeverity.Success, UiText.TestDataGenerated, generator);
        else
            _projectScope.Notifications.Show(MessageSeverity.Error, UiText.GeneratingTestDataFailed,
                string.Join("\n", result.Errors?.Select(x => x.ToString()) ?? Array.Empty<string>()));
    }
}
