using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;
using Torridor.Ui.Host;
using Torridor.Ui;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// <para>A command with its logic on the server: available where the server says it is, run
/// there if it has no input type, and opened as a draft of its input otherwise.</para>
/// </summary>
internal sealed class ServerCommand(
    ProjectScope projectScope, CommandDeclaration declaration, CommandUi ui) : ICommand
{
    private const int RunButtonId = 1;
    private const int CancelButtonId = 2;

    public CommandDeclaration Declaration => declaration;

    public string GetTitle() => declaration.Name;

    public string IconName => declaration.Icon;

    /// <summary>
    /// With no selection, Run gets a single empty id, so the command runs once with no object.
    /// </summary>
    public Task Execute() => Run([Guid.Empty]);

    /// <summary>
    /// <para>The host-level command that puts this on a workspace and a ribbon.</para>
    /// </summary>
    public ContextCommand ContextCommand() => new()
    {
        Key = declaration.Key,
        TypId = declaration.BoundType,
        Icon = Icons.GlyphFromName(declaration.Icon),
        Title = GetTitle,
        IsAvailable = (objs, _) => AvailabilityOn(objs),
        Execute = (objs, _) => Run([.. objs.Select(x => x.ObjId)]),
    };

    /// <summary>
    /// <para>The server's say on it for what's selected: hidden if any of it is new or it's
    /// hidden for all of it, disabled by the first disabled reason, otherwise visible.</para>
    /// </summary>
    public Availability AvailabilityOn(RootEntity[] objs)
    {
        var registry = projectScope.PluginScope.CommandRegistry;
        // Starts at Hidden so an empty selection stays hidden, and the first Visible answer
        // replaces it.
        var combined = Availability.Hidden;
        foreach (var obj in objs)
        {
            // An object not yet saved is unknown to the server, so the whole selection is hidden.
            if (obj.DbSession.IsNew(obj.ObjId))
                return Availability.Hidden;
            var availability = registry.ServerAvailability(declaration.Key, obj.ObjId);
            if (availability.AvailabilityType == AvailabilityType.Disabled)
                return availability;
            if (availability.AvailabilityType == AvailabilityType.Visible
                && combined.AvailabilityType == AvailabilityType.Hidden)
                combined = availability;
        }
        return combined;
    }

    private async Task Run(Guid[] objIds)
    {
        // Server commands see only saved state, so unsaved edits would be missing from the run.
        if (!await projectScope.Autosaver.SavedAsync())
        {
            projectScope.Notifications.Show(MessageSeverity.Error,
                UiText.CommandNotRun(declaration.Name), UiText.ChangesNotSavedFirst);
            return;
        }

        if (declaration.Input == Guid.Empty)
        {
            // Confirmation before, so cancelling runs nothing.
            if (ui.Confirm is { } question && !await Confirmed(question))
                return;
            await Send(null, objIds);
            return;
        }

        var entity = projectScope.Session.ModelCollection.GetById<EntityDefinition>(declaration.Input);
        var draft = new CreationContext();

        // A single selected object is linked into every reference field of the input that
        // can point at its type.
        if (objIds is [var onlyId] && onlyId != Guid.Empty)
        {
            var selectedEntity = projectScope.Session.ModelCollection.GetById<EntityDefinition>(
                projectScope.Session.GetTypId(onlyId));
            foreach (var field in entity.GetAllReferenceFields())
                if (ReferenceEquals(selectedEntity, field.OtherEntity)
                    || selectedEntity.IsSubtypeOf(field.OtherEntity))
                    draft.Links.Add((field.Id, field.OtherId, onlyId));
        }

        // The command's own flow is used when it has one, and a form flow otherwise.
        var flow = ui.Flow?.Invoke() ?? new FormCreationFlow(projectScope);
        await CreateObjectPanel.Open(projectScope, entity, draft, flow, new CommandTarget(this, objIds));
    }

    /// <summary>
    /// <para>Whether the user confirmed: nothing runs and nothing changes otherwise.</para>
    /// </summary>
    private static async Task<bool> Confirmed(string confirm)
    {
        var result = await ScopedGui.Current.Alerts.ShowAlert(new AlertOptions
        {
            Title = confirm,
            Buttons =
            [
                new AlertButton { Id = CancelButtonId, Text = UiText.Cancel },
                new AlertButton
                {
                    Id = RunButtonId, Text = UiText.Run, IsPrimary = true,
                }
            ],
            FocusedButtonId = RunButtonId,
            ButtonIdTriggeredViaEscape = CancelButtonId,
        });
        // Escape gives Cancel, so anything but the Run button counts as declined.
        return result.ButtonId == RunButtonId;
    }

    /// <summary>
    /// <para>Sends the changes in the draft over with it, if it has any, running the command
    /// once for each of the objects. Returns the ones it didn't get through.</para>
    /// </summary>
    public async Task<Guid[]> Send(CreationDraft? draft, Guid[] objIds)
    {
        var session = projectScope.Session;
        // Without a draft, or with a draft that has no change set, the server gets an empty
        // container.
        var input = draft?.Session.Store.ChangeSet is { } changeSet
            ? NetworkChangeSetContainer.FromChangeSet(changeSet)
            : NetworkChangeSetContainer.Empty;
        var messages = new List<string>();
        var refusals = new List<string>();
        var open = Guid.Empty;
        var done = 0;

        try
        {
            // The index counts only objects that were attempted, so after a break or an exception
            // the objects not yet reached remain for the return value.
            while (done < objIds.Length)
            {
                var result = await projectScope.ServerProcedures.RunCommand(
                    declaration.Key, objIds[done], input, projectScope.Sync.Environment.ModelVersion);

                // A missing message becomes "", and then a Done result adds nothing to the info
                // note.
                var message = result.Message?.ToString() ?? "";
                if (result.Outcome == CommandOutcome.Done)
                {
                    if (message != "")
                        messages.Add(message);
                    // Only the last object that reports something to open is kept; earlier ones
                    // are overwritten.
                    if (result.Open != Guid.Empty)
                        open = result.Open;
                }
                // With a draft open, the server's errors go onto it and the run stops there.
                else if (result.Outcome == CommandOutcome.Replay && draft is not null)
                {
                    draft.Session.SetErrors(result.Errors);
                    break;
                }
                else
                    refusals.Add(objIds.Length == 1
                        ? message : $"{ObjectName(objIds[done])}: {message}");
                done++;
            }
        }
        catch (Exception exception)
        {
            Logging.LogException(exception);
            projectScope.Notifications.Show(MessageSeverity.Error,
                UiText.CommandNotRun(declaration.Name), exception.Message);
        }

        // Availability may have changed after the run, so the server is asked for it again.
        projectScope.PluginScope.CommandRegistry.AskAgain();

        if (refusals.Count > 0)
            projectScope.Notifications.Show(
                MessageSeverity.Warning, UiText.CommandNotRun(declaration.Name),
                string.Join("\n", refusals));
        if (messages.Count > 0)
            projectScope.Notifications.Show(MessageSeverity.Info, declaration.Name,
                string.Join("\n", messages));

        // The object is opened only if the user can read it and it is already in the session.
        if (open != Guid.Empty && session.ReportedAccess(open).Level >= AccessLevel.Read
            && session.GetObjFromGuid<RootEntity>(open) is { } created)
            projectScope.Workspace.Open(created);
        // For example, with 3 objects and a replay on the second, done is 1 and the last two are
        // returned.
        return objIds[done..];
    }

    /// <summary>
    /// <para>The object's display name, to tell refusals apart when several objects ran.</para>
    /// </summary>
    private string ObjectName(Guid objId)
        => GeneratedCodeHelper.GetDisplayName(projectScope.Session, objId);
}

/// <summary>
/// <para>What the command input panel is opened on, along with what it should send the
/// draft to: which command, and which objects it should run against.</para>
/// </summary>
internal readonly record struct CommandTarget(ServerCommand Command, Guid[] ObjIds);
