/*
 * Loads the compiled plugins next to the base and directory model assemblies, then builds the
 * plugin-level registries from them: commands, entity UIs, file types, widgets, panel routes and
 * RPC clients. The constructor first collects every registration into one ClientConfigureContext,
 * and only then builds the registries from it together with the declarations the plugin host
 * reports for each plugin key. InitializeUi must run after construction to create the palette, the
 * popups and the panels already open. Dispose ends the context, disposes the popups and panels,
 * then unloads the plugins.
 */
using Torridor.BaseModel;
using Torridor.BaseModel.Ui.Controls;
using Torridor.Client.AppLifetime;
using Torridor.Client.AppLifetime.Ui;
using Torridor.Client.PluginLifetime.Commands;
using Torridor.Client.PluginLifetime.Ui;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Core;
using Torridor.Core.Plugins;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;
using Torridor.DirectoryModel;
using Torridor.Ui;
using Torridor.Ui.Files;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime;

internal sealed class PluginScope : IDisposable
{
    public readonly PluginHost PluginHost;
    public readonly ScopedGui ScopedGui = new(GuiRoot.ManagedGui);
    public readonly ScopeSynchronizationContext Context;
    public readonly CommandRegistry CommandRegistry;
    public readonly EntityUiRegistry EntityUis;
    public readonly FileTypeRegistry FileTypes;
    public readonly WidgetRegistry Widgets;
    public readonly DraftCollection DraftCollection;
    public readonly PanelInstances Panels;
    public readonly PanelRoute[] PanelRoutes;
    /// <summary>
    /// Keyed by the client type; each value is what that type's registered factory returned for the
    /// shared PluginRpc.
    /// </summary>
    public readonly Dictionary<Type, object> RpcClients;
    private readonly AppScope _appScope;
    public CommandPalette CommandPalette = null!;
    public PanelPopups Popups = null!;

    public PluginScope(ProjectScope projectScope, CompiledPluginSet plugins)
    {
        _appScope = projectScope.AppScope;
        Context = new ScopeSynchronizationContext(projectScope.Context, null);
        PluginHost = new PluginHost([BaseModelPlugin.ModelAssembly, DirectoryModelPlugin.ModelAssembly]);
        using (BeginEventScope _ = Systrace.BeginEvent("LoadPlugins"))
        {
            PluginHost.LogResult(PluginHost.Load(plugins));
        }

        _appScope.UseText(plugins);

        // Built-ins come first, then BaseModel, Directory and each loaded plugin's assemblies.
        // EntityUiRegistry throws when two of these register an EntityUi for the same type id, so
        // such a clash stops the whole scope from being built.
        ClientConfigureContext registrations = new();
        BuiltInCommands.Register(registrations, projectScope);
        BuiltInPanels.Register(registrations, projectScope);
        registrations.RegisterWidgetUi(TabsWidget.Ui(projectScope));
        registrations.RegisterWidgetUi(GroupWidget.Ui(projectScope));
        registrations.Configure(typeof(TextControl).Assembly, "BaseModel");
        registrations.Configure(typeof(Torridor.DirectoryModel.Ui.Controls.ColorControl).Assembly,
            "Directory");
        foreach (PluginAssemblyContext plugin in PluginHost.LoadedPlugins)
        {
            foreach (System.Reflection.Assembly assembly in plugin.Assemblies)
            {
                registrations.Configure(assembly, plugin.PluginKey);
            }
        }

        IModelCodeResolver code = PluginHost;
        // The two built-in keys match the names passed to Configure above, so declarations are
        // read for the same keys that registrations were made under.
        string[] pluginKeys =
        [
            "BaseModel",
            "Directory",
            ..PluginHost.LoadedPluginKeys
        ];

        List<WidgetDeclaration> widgets = [];
        widgets.AddRange(pluginKeys.SelectMany(key => code.Widgets(key)));
        Widgets = new WidgetRegistry(widgets, registrations.WidgetUis, registrations.FieldTypeUis);

        CommandRegistry = new CommandRegistry(projectScope, registrations,
            pluginKeys.SelectMany(key => code.Commands(key)));
        EntityUis = new EntityUiRegistry(registrations);
        FileTypes = new FileTypeRegistry(registrations.FileTypes, registrations.FileTypeUis);

        List<RouteDeclaration> routes = [];
        routes.AddRange(pluginKeys.SelectMany(key => code.Routes(key)));
        // Pairs the declared routes with the panels registered for them.
        PanelRoutes = PanelRoute.Join(routes, registrations.Panels);

        // Sync.WhenOpen serves as the request sender and the model version as the build number.
        // Sync.Model must already hold a value here, otherwise .Value throws.
        PluginRpc rpc = new(projectScope.Sync.WhenOpen, projectScope.Sync.Model!.Value.ModelVersion,
            projectScope.Sync.Session);
        // Each factory runs once, so all RPC clients share this single PluginRpc.
        RpcClients = registrations.RpcClients.ToDictionary(x => x.Key, x => x.Value(rpc));

        DraftCollection = new DraftCollection(projectScope);
        // Starts empty; InitializeUi fills it from the open tabs and the sidebar.
        Panels = new PanelInstances(projectScope);
    }

    /// <summary>Creates the command palette and the popups, then the panels of the open tabs
    /// and of the sidebar entries.</summary>
    public void InitializeUi(ProjectScope projectScope)
    {
        // Not done in the constructor; CommandPalette and Popups stay null until this runs.
        CommandPalette = new CommandPalette(projectScope);
        Popups = new PanelPopups(projectScope.ManagedGui);
        foreach (TabPanel tab in projectScope.Workspace.TabPanels())
        {
            tab.CreatePanels(Panels);
        }

        foreach (SidePanelEntry entry in projectScope.Sidebar.Entries)
        {
            // Get parses the entry's uri only if no panel is kept under its id yet.
            Panels.Get(entry.Id, entry.Uri);
        }
    }

    public void Dispose()
    {
        Context.End();
        // A scope discarded before its UI was initialized has no popups yet.
        Popups?.Dispose();
        Panels.Dispose();
        // The plugins are unloaded only after the panels are disposed, and the unload result is
        // handed to the watcher.
        PluginUnloadCheck.Watch(_appScope, PluginHost.Unload());
    }
}
