using System;
using System.Threading.Tasks;
using RalnoNia;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.BaseModel.Entities;
using Torridor.Client.PluginLifetime.Commands;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Ui.Panels
{
    /// <summary>
    /// The `Create(TypId)` route panel: one row in a draft branch of its own, run through a <see cref="CreationFlow"/> --
    /// either the one chosen from the entity's registered flows, or <see cref="FormCreationFlow"/> when it has none --
    /// until the row is saved; `Result` is the saved row.
    /// </summary>
    internal class CreateObjectPanel : IPanel, IDisposable
    {
        private readonly ProjectScope _projectScope;
        private readonly TaskCompletionSource<RootEntity?> _result;
        private readonly CreationFlow _flow;

        private readonly CreationDraft _draft;
        private readonly string _title;
        private readonly string _link;
        private readonly string _icon;
        private CommandTarget? _command;

        /// <summary>
        /// Builds the draft at once: a separate edit session holding one new object of the entity
        /// type, with the creation context applied before any flow step draws.
        /// </summary>
        public CreateObjectPanel(EntityDefinition entityToCreate, ProjectScope projectScope, CreationContext context, CreationFlow flow,
                                 CommandTarget? command = null)
        {
            _result = new TaskCompletionSource<RootEntity?>();
            _projectScope = projectScope;
            _flow = flow;
            _command = command;
            _title = command?.Command.GetTitle() ?? (string)UiText.NewEntity(entityToCreate.Label);
            _link = RouteLinks.Link(new CreateRoute(entityToCreate.Id));
            _icon = entityToCreate.Icon ?? Icons.Default;

            var session = projectScope.Sync.Edit();
            var objId = session.CreateObj(entityToCreate.Id);
            context.Apply(session, objId);
            // RunsCommand tells the flow that saving goes through the command rather than the
            // ordinary saver.
            _draft = new CreationDraft { Session = session, Object = session.GetObjFromGuid<RootEntity>(objId).OrThrow(), Context = context, RunsCommand = command != null };
        }

        /// <summary>Completes with the created object once saved, and with null when the panel is closed unsaved.</summary>
        public Task<RootEntity?> Result => _result.Task;

        /// <summary>
        /// Opens the created-object panel for an entity the caller supplies, and completes with the saved row once saved
        /// -- or with null when the panel is closed unsaved, or there is no creation flow to make the row with.
        /// </summary>
        public static async Task<RootEntity?> Open(ProjectScope projectScope, EntityDefinition entity, CreationContext context)
        {
            // Zero registered flows fall back to the form flow, exactly one is used directly, and
            // with several the user picks; dismissing that pick yields null and no panel opens.
            var flow = projectScope.PluginScope.EntityUis.CreationFlows(entity) switch
            {
                { Length: 0 } => new FormCreationFlow(projectScope),
                { Length: 1 } flows => flows[0],
                var flows => (CreationFlow?)await ClientData.PickFromList((string)UiText.NewEntity(entity.Label), flows, x => x.Name)
            };
            if (flow is null)
                return null;

            return await Open(projectScope, entity, context, flow);
        }

        /// <summary>Opens a <see cref="CreateObjectPanel"/> to create <paramref name="entity"/> through <paramref name="flow"/>.</summary>
        public static async Task<RootEntity?> Open(ProjectScope projectScope, EntityDefinition entity, CreationContext context, CreationFlow flow,
                                                   CommandTarget? command = null)
        {
            var panel = new CreateObjectPanel(entity, projectScope, context, flow, command);
            projectScope.PluginScope.Popups.Open(new PanelPopup(panel) { Width = Size.Pixels(640), Height = Size.Fit, GrayBackground = false });

            return await panel.Result;
        }

        public void DrawGui(Gui gui, bool focused)
        {
            // The picker must be fetched every frame, even with no command, so its result can be
            // read at the end of the draw.
            var picker = gui.GetPicker<Guid[]>();

            var step = _flow.Draw(gui, _draft);
            // An abandoned flow closes the popup, which disposes the panel and completes Result
            // with null.
            if (step == CreationStep.Cancel || step == CreationStep.Done)
                _projectScope.PluginScope.Popups.Close(this);

            // Saving guards against starting a second save or command while one is still running,
            // since the flow may report Create on every frame.
            if (step == CreationStep.Create && !_draft.Saving)
            {
                _draft.Saving = true;
                // With a command, the draft is sent through it and the object ids come back
                // through the picker; otherwise it is saved directly.
                if (_command is { } command)
                    picker.Open(command.Command.Send(_draft, command.ObjIds));
                else
                    Saver.StartSave(_draft.Session, _projectScope, OnSaveComplete);
            }

            if (picker.TryGetPicked(out var picked))
                if (_command != null)
                {
                    // An empty pick closes the panel; otherwise the command is kept with the
                    // picked ids, and Saving is cleared so the next Create sends again.
                    _draft.Saving = false;
                    if (picked.Length == 0)
                        _projectScope.PluginScope.Popups.Close(this);
                    else
                        _command = _command.Value with { ObjIds = picked };
                }
        }

        /// <summary>
        /// Called when the save ends; a failure only clears Saving, so the user can retry from the
        /// same draft.
        /// </summary>
        private void OnSaveComplete(bool success)
        {
            // A saved draft stays Saving: its popup closes only after the next frame, and a Create in
            // that frame would send the draft again from the session the close disposes.
            _draft.Saving = success;
            if (!success)
                return;

            _draft.Context.LinkCreated(_draft.Session, _draft.Object.ObjId);
            // The result is read from the project's main session, not the draft one, so callers
            // get the saved copy rather than one tied to the draft about to be disposed.
            _result.TrySetResult(_projectScope.Session.GetObjFromGuid<RootEntity>(_draft.Object.ObjId).OrThrow());
            _projectScope.PluginScope.Popups.Close(this);
        }

        // IPanel
        public string GetTitle() => _title;
        public string GetIcon() => _icon;
        public string GetUri() => _link;

        // IDisposable
        public void Dispose()
        {
            // TrySetResult makes this a no-op after a successful save, so closing unsaved is the
            // only path that yields null.
            _result.TrySetResult(null);
            // The draft session is disposed here, so anything still unsaved in it is dropped.
            _draft.Session.Dispose();
            (_flow as IDisposable)?.Dispose();
        }
    }
}
