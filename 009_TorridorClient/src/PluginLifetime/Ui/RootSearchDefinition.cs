namespace Torridor.Client.PluginLifetime.Ui;

using System;
using System.Collections.Generic;
using System.Linq;
using RalnoNia;
using Shared.Commands;
using Torridor.Client.PluginLifetime.Commands;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;
using Torridor.DirectoryModel;
using Torridor.Ui;
using Torridor.Ui.Host;
using Panels;

/// <summary>
/// The command-palette root over a <see cref="ProjectScope"/>: the available commands, and — if the typed
/// thing is a link or a panel uri — a jump to it.
/// </summary>
internal class RootSearchDefinition : SearchDefinition
{
    private readonly ProjectScope _projectScope;

    /// <summary>The available commands, rebuilt whenever the command answers change.</summary>
    private SearchResult[] _results;

    /// <summary>The <see cref="CommandRegistry.AnswersVersion"/> the current <see cref="_results"/> was built from.</summary>
    private int _answersVersion;

    /// <summary>The stored shortcut overrides the current <see cref="_results"/> show.</summary>
    private Dictionary<string, string[]>? _shortcuts;

    public RootSearchDefinition(ProjectScope projectScope) : base(UiText.CommandPalette)
    {
        _projectScope = projectScope;
        _results = Results();
    }

    public override void DrawCustomUi(Gui gui)
    {
        // The availability request is issued on every draw; the answers it brings in are picked up
        // through the version check below.
        ClientData.AskCommandAvailability([Guid.Empty], null);
        // The command list is rebuilt only when the registry's answers version moves or a
        // shortcut is rebound, so an unchanged version keeps the same array across frames.
        if (_answersVersion != _projectScope.PluginScope.CommandRegistry.AnswersVersion
            || _shortcuts != ClientData.GetSetting(DirectoryModelSettings.Shortcuts)) _results = Results();
    }

    public override SearchResults GetSearchResults(string input)
    {
        // Surrounding whitespace is trimmed before parsing, so a pasted link with spaces still
        // matches, and the shown text and hash use the trimmed input.
        input = input.Trim();

        // A link jumps to that project/path.
        var web = WebLink.Parse(input);
        if (web is { } link)
        {
            var (projectId, relative) = link;
            var results = new[]
            {
                new SearchResult
                {
                    Text = input,
                    Icon = Icons.Open,
                    Execute = () => _projectScope.AppScope.OpenProject(projectId, relative),
                }
            };
            return new SearchResults
            {
                Hash = input.GetHashCode(),
                NeedsFilterAndSorting = false,
                Results = results,
            };
        }
        else
        {
            // Assume an uri since anything else doesn't make sense in this context.
            var uri = input.StartsWith('/') ? input[1..] : input;
            // Requiring a slash keeps plain search words from being tried as panel routes; a
            // leading slash is stripped only for the lookup, so "/a/b" and "a/b" open the same
            // panel.
            if (input.Contains('/') && PanelUri.Target(_projectScope.PluginScope.PanelRoutes, uri).Kind != null)
            {
                var results = new[]
                {
                    new SearchResult
                    {
                        Text = input,
                        Icon = Icons.Open,
                        Execute = () => _projectScope.Workspace.Open(uri, OpenMode.InPlace),
                    }
                };
                return new SearchResults
                {
                    Hash = input.GetHashCode(),
                    NeedsFilterAndSorting = false,
                    Results = results,
                };
            }
        }

        // The hash stays at 0 because the palette does its own filtering and sorting over the same
        // array, so the cache can be kept whatever is typed.
        return new SearchResults
        {
            NeedsFilterAndSorting = true,
            Results = _results,
            Hash = 0, // always reuse cache
        };
    }

    private SearchResult[] Results()
    {
        var registry = _projectScope.PluginScope.CommandRegistry;
        var results = new List<SearchResult>();
        // The version is read before the commands are walked, so answers that change during the
        // walk leave a stale version and cause another rebuild.
        _answersVersion = registry.AnswersVersion;
        _shortcuts = ClientData.GetSetting(DirectoryModelSettings.Shortcuts);
        foreach (var command in registry.Commands)
        {
            var commandName = command.Key;
            // Commands that have no entry for the default context are left out of the list rather
            // than shown disabled.
            if (!registry.TryGetCommandOn(commandName, Guid.Empty, CommandContext.Default, out var info))
                continue; // not available here
            var availability = info.Availability;
            // Only greyed-out commands carry a reason; every other availability gets a null
            // reason.
            results.Add(new SearchResult
            {
                Text = info.Title,
                Execute = () => registry.Run(commandName),
                Icon =  info.Icon ?? "",
                Shortcut = registry.ShortcutActions.FirstOrDefault(action => action.Id == commandName) is {} shortcutAction
                    ? _projectScope.AppScope.Shortcuts.Primary(shortcutAction)
                    : default,
                DisabledReason = availability.AvailabilityType == AvailabilityType.GreyedOut
                    ? availability.GreyedOutReason
                    : null,
            });
        }

        return results.ToArray();
    }
}
