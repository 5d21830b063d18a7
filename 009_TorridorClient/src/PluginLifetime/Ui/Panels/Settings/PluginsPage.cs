/*
 * Draws the plugins settings pane in two stacked sections: the project's own plugin and its disk
 * checkout, then the plugins installed into the project. Each frame, Draw runs both sections in
 * order. The first reads ProjectScope.PluginFolder and offers export, folder choice, apply and a
 * tooling refresh. The second polls an object query for Plugin objects and builds a PluginPicker
 * from the results once loading has finished. Buttons that change the model are disabled unless
 * the session may run EditModel, and they then carry a tooltip saying why.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Client.AppLifetime.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Ui;
using Torridor.Ui.ObjectViews;
using Torridor.Data.Querying;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using static Torridor.BaseModel.BaseModelCommands;
using static Torridor.Ui.Controls.GuiControls;
using static Torridor.Ui.UiText;
using Size = RalnoNia.Size;
using Icons = Torridor.Ui.Icons;
using Access = Torridor.BaseModel.Access;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Settings;

/// <summary>
///     The plugins pane of the project settings: the project's own in-model plugin and the
///     plugins installed into the project.
/// </summary>
internal sealed class PluginsPage
{
    public PluginsPage(ProjectScope projectScope)
    {
        _projectScope = projectScope;
        // Queries every object whose type is Plugin; DrawInstalled refreshes the set against the
        // session each frame.
        _plugins = new ObjectSet(new ObjectQuery { Sources = [new TypeSource { TypId = Plugin.TypId }] });
        // Filled together with _installed in DrawInstalled; until then the add button is disabled,
        // so the empty array is not passed on.
        _installedKeys = [];
    }

    /// <summary>Builds the pane for the current frame.</summary>
    public void Draw(Gui gui)
    {
        // Caps the pane at 860 units wide, with a gap of 22 between the project section and the
        // installed section.
        using var _ = gui.Node(Size.Expand()).MaxWidth(860).Gap(22).Enter();
        DrawProjectPlugin(gui);
        DrawInstalled(gui);
    }

    /// <summary>The project plugin: the folder it is checked out to and its round trip with the disk.</summary>
    private void DrawProjectPlugin(Gui gui)
    {
        using var _ = gui.Node().Width(Size.Expand()).Gap(10).Enter();
        DrawHeading(gui, ProjectPlugin);

        using (var box = gui.Node().Width(Size.Expand()).Padding(16).Gap(14).Enter())
        {
            gui.DrawSdBackgroundRect(10).Stroke(Colors.BorderSubtle);

            using (gui.Node().Width(Size.Expand()).Gap(12).FlowX().ContentAlignY().Enter())
            {
                ProjectIcon.Draw(gui, "PR", TagHue.Red, 40);
                using (gui.Node().Width(Size.Expand()).Gap(3).Enter())
                {
                    gui.SetTextFont(Fonts.FontSemiBold);
                    gui.SetTextSize(15);
                    gui.DrawText(UiText.Project);
                    gui.SetTextFont(Fonts.FontRegular);
                    gui.SetTextSize(12);
                    gui.SetTextColor(Colors.TextMuted);
                    gui.DrawText(ProjectPluginDescription);
                }
            }

            // With no checkout available, the hint replaces every control that follows in this
            // section.
            var checkout = _projectScope.PluginFolder;
            if (checkout is null)
            {
                gui.DrawHint(ProjectPluginNeedsDesktop);
                // Leaving early still disposes the enclosing using scopes, so the box and section
                // nodes are exited and the layout stays balanced.
                return;
            }

            // Before the plugin is checked out, there is no folder to pick or apply from, so only
            // the export action is offered.
            if (!checkout.IsCheckedOut)
            {
                using (gui.Node().Width(Size.Expand()).Gap(8).FlowX().ContentAlignY().Enter())
                {
                    if (gui.Button(ExportToDisk, true, false, Icons.Export))
                    {
                        ClientData.Run(ExportProjectPlugin, checkout.ExportAsync);
                    }

                    gui.DrawHint(ExportToDiskHint);
                }

                return;
            }

            using (gui.Node().Width(Size.Expand()).Gap(4).Enter())
            {
                gui.DrawFieldLabel(UiText.Folder);
                var folder = gui.FolderPicker(checkout.Location, UiText.ProjectPluginFolder);
                folder.LayoutNode.Width(Size.Expand());
                // Only a change that carries a non-null path moves the checkout; any other change
                // leaves the current location as it was.
                if (folder.Changed && folder.Value is { } path)
                {
                    checkout.SetCheckout(path);
                }
            }

            using (gui.Node().Width(Size.Expand()).Gap(8).FlowX().ContentAlignY().Enter())
            {
                // The button is disabled rather than hidden when MayEdit is false, so DrawRefusal
                // still has a node to attach its tooltip to.
                var apply = gui.Button(ApplyFromDisk, true, !MayEdit(), Icons.Import);
                DrawRefusal(gui, apply.LayoutNode);
                if (apply)
                {
                    checkout.Apply();
                }

                // Unlike Apply, this button is not gated on MayEdit.
                if (gui.Button(RefreshTooling, false, false, Icons.Refresh))
                {
                    ClientData.Run(RefreshProjectPluginTooling, checkout.RefreshToolingAsync);
                }

                gui.DrawHint(ApplyFromDiskHint);
            }
        }
    }

    /// <summary>Whether this session may run the edit-model command.</summary>
    private bool MayEdit() => Access.CanRun(_projectScope.Session, EditModel);

    /// <summary>
    ///     Explains on the given button, by a tooltip, that the edit-model command is not granted to this session.
    /// </summary>
    private void DrawRefusal(Gui gui, LayoutNode button)
    {
        if (!MayEdit())
        {
            // The refusal text is built the first time it is needed and is reused on every later
            // frame.
            gui.AddTooltip(button,
                new Tooltip(_refusal ??= UiText.CommandNotGranted(EditModel.Name)));
        }
    }

    /// <summary>Plugins installed on top of the model, as listings that can be updated and removed.</summary>
    private void DrawInstalled(Gui gui)
    {
        // Update runs every frame; the picker below is built only after the set has stopped
        // loading.
        _plugins.Update(_projectScope.Session);
        if (_installed is null && !_plugins.IsLoading)
        {
            var installed = new List<Plugin>();
            foreach (var id in _plugins.Ids)
            {
                // Keeps only ids that resolve to a Plugin with a non-null Root and whose key
                // differs from the active model's key.
                if (_projectScope.Session.GetObjFromGuid<Plugin>(id) is { Root: not null } plugin && plugin.Key != _projectScope.ActiveModelKey)
                {
                    installed.Add(plugin);
                }
            }

            // The keys are captured here so the add wizard receives exactly the plugins listed in
            // the picker.
            _installedKeys = installed.Select(x => x.Key).ToArray();
            // Once built, _installed is not reassigned in this class, so later frames reuse this
            // listing. A null Meta passes a null sync session.
            _installed = new PluginPicker(PluginPicker.FromInstalled(installed, _projectScope.Session.ModelCollection,
                _projectScope.AppScope.Meta?.Sync.Session), false);
        }

        using var _ = gui.Node().Width(Size.Expand()).Height(Size.Expand()).Gap(10).Enter();
        using (gui.Node().Width(Size.Expand()).Gap(8).FlowX().ContentAlignY().Enter())
        {
            using (gui.Node().Width(Size.Expand()).Enter())
            {
                DrawHeading(gui, InstalledPlugins);
            }

            var update = gui.Button(UpdatePlugins, false, !MayEdit(), Icons.Refresh);
            DrawRefusal(gui, update.LayoutNode);
            if (update)
            {
                ClientData.Run(UpdatePlugins, async () =>
                {
                    // A non-null result from UpdatePlugins is shown as an error notification; a
                    // null result shows nothing.
                    if (await _projectScope.Directory.UpdatePlugins(_projectScope.ProjectId) is { } failure)
                    {
                        _projectScope.Notifications.Show(MessageSeverity.Error, PluginsNotUpdated, failure);
                    }
                });
            }

            // The add button is also disabled while _installed is null, that is, until the query
            // has loaded.
            var add = gui.Button(AddPlugins, false, _installed is null || !MayEdit(), Icons.Plus);
            DrawRefusal(gui, add.LayoutNode);
            // Even after a click, the wizard opens only when the app has a Meta with a non-null
            // Sync.
            if (add && _projectScope.AppScope.Meta?.Sync is { } sync)
            {
                gui.OpenPopupWizard(new AddPluginsWizard(_projectScope,
                        PluginPicker.FromListings(sync.Session, _installedKeys)),
                    AddPlugins);
            }
        }

        using (gui.Node().Width(Size.Expand()).Height(Size.Expand()).Enter())
        {
            gui.DrawSdBackgroundRect(10).Stroke(Colors.BorderSubtle);
            // Clips the list to the box shrunk by 2 in each dimension, with radius 9 against the
            // background's 10, so rows stay inside the border; for example, a 400×300 box clips to
            // 398×298.
            gui.SetClipShape(gui.CurrentNode.Rect.Center,
                SdShape.RectangleRounded(gui.CurrentNode.Rect.Size - new System.Numerics.Vector2(2), 9));
            // Draws nothing here while the listing is still loading.
            _installed?.Draw(gui);
        }
    }

    private static void DrawHeading(Gui gui, string text)
    {
        using var _ = gui.Node().Enter();
        gui.SetTextSize(15);
        gui.SetTextFont(Fonts.FontSemiBold);
        gui.DrawText(text);
    }

    private readonly ProjectScope _projectScope;
    private readonly ObjectSet _plugins;
    private PluginPicker? _installed;
    private string[] _installedKeys;
    private string? _refusal;
}
