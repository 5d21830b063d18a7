using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Files;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui.Files;
using Torridor.Ui.Host;

namespace Torridor.Ui;

public sealed class ClientConfigureContext
{
    // Registrations name their node as a child of this assembly's own root ("Task"), and
    // are qualified with this model's key; a full key ("Core::Task") is kept as it is.
    private string? _modelKey;

    internal readonly List<ContextCommand> ContextCommands = [];
    internal readonly List<ContextSubmenu> ContextSubmenus = [];
    internal readonly List<ListCommand> ListCommands = [];
    internal readonly List<IListCommandProvider> ListCommandProviders = [];
    internal readonly List<EntityUi> EntityUis = [];
    internal readonly List<WidgetUiDefinition> WidgetUis = [];
    internal readonly List<FieldTypeUiDefinition> FieldTypeUis = [];
    internal readonly List<PanelRegistration> Panels = [];
    internal readonly List<CommandRegistration> Commands = [];
    internal readonly List<IFileType> FileTypes = [];
    internal readonly Dictionary<string, IFileTypeUi> FileTypeUis = [];
    internal readonly Dictionary<Type, Func<IPluginRpc, object>> RpcClients = [];
    internal readonly Dictionary<string, CommandUi> CommandUis = []; // by command key

    internal ClientConfigureContext() { }

    public void RegisterCommand(string key, ICommand command)
        => Commands.Add(new(key, command));

    public void RegisterCommandUi(string key, string confirm) => AddCommandUi(key, new(confirm, null));
    public void RegisterCommandUi(string key, Func<CreationFlow> flow) => AddCommandUi(key, new(null, flow));

    private void AddCommandUi(string key, CommandUi ui)
    {
        // A second UI for the same command key throws rather than replacing the first.
        if (!CommandUis.TryAdd(key, ui))
            throw new ArgumentException($"Command '{key}' already has a UI registered");
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void RegisterRpcClient<T>(Func<IPluginRpc, T> create) where T : class
        => RpcClients[typeof(T)] = create;

    // A registered factory resolves a route to its RouteResult.
    public void RegisterPanel<T>(Func<T, RouteResult> bind) where T : IRoute
        => Panels.Add(Registration(bind, shared: true));

    // For a route only this client declares.
    public void RegisterClientPanel<T>(Func<T, RouteResult> bind) where T : IRoute
        => Panels.Add(Registration(bind, shared: false));

    private static PanelRegistration Registration<T>(Func<T, RouteResult> bind, bool shared) where T : IRoute
    {
        var record = RouteRecord.Of(typeof(T));
        // The route values are read into a T only when the factory is called, not at registration.
        return new(record.Template, shared, values => bind((T)record.Read(values)));
    }

    public void RegisterContextSubmenu(string key, Func<string> title, string? iconName = null, Group group = default,
        float order = 0)
        => ContextSubmenus.Add(new(key, title, Icons.GlyphFromName(iconName), group, order));

    public void RegisterListCommandProvider(IListCommandProvider provider) => ListCommandProviders.Add(provider);

    /// <summary>Offers <paramref name="command"/> in the context menu of objects of type <typeparamref name="T"/>,
    /// in <paramref name="group"/> at <paramref name="order"/>, or in the submenu <paramref name="parentKey"/>.</summary>
    public void RegisterContextCommand<T>(string key, IContextCommand<T> command, Group group = default, float order = 0,
        string? parentKey = null) where T : struct, ITransactionObject
        => ContextCommands.Add(new()
        {
            Key = key,
            TypId = T.TypId,
            Title = command.GetTitle,
            Icon = Icons.GlyphFromName(command.IconName),
            IsAvailable = (objs, context) => command.IsAvailable(AsTyped<T>(objs), context),
            Execute = (objs, context) => command.Execute(AsTyped<T>(objs), context),
            CacheableAvailability = command.CacheableAvailability,
            Parent = parentKey,
            Group = group,
            Order = order,
        });

    /// <summary>Offers <paramref name="command"/> in the menu of lists of objects of type <typeparamref name="T"/>.</summary>
    public void RegisterListCommand<T>(string key, IListCommand<T> command, Group group = default, float order = 0)
        where T : struct, ITransactionObject
        => ListCommands.Add(new()
        {
            Key = key,
            TypId = T.TypId,
            Title = command.GetTitle,
            Icon = Icons.GlyphFromName(command.IconName),
            IsAvailable = command.IsAvailable,
            Execute = command.Execute,
            Group = group,
            Order = order,
        });

    // Within a plugin's Configure a short key is qualified with this assembly's model key.
    public void RegisterWidgetUi(WidgetUiDefinition widget)
        => WidgetUis.Add(widget with { Key = Qualify(widget.Key) });

    /// <summary>
    /// Both the field type key and its default widget key are qualified, so a short widget key
    /// resolves within this model.
    /// </summary>
    public void RegisterFieldTypeUi(FieldTypeUiDefinition fieldTypeUi) => FieldTypeUis.Add(fieldTypeUi with
    {
        FieldTypeKey = Qualify(fieldTypeUi.FieldTypeKey),
        DefaultWidget = new(Qualify(fieldTypeUi.DefaultWidget.Key))
    });

    // Registrations are local to this assembly; an already-qualified key only occurs where
    // a registration explicitly names another model's node.
    internal void Configure(Assembly assembly, string modelKey)
    {
        // Set before any plugin runs, so every short key registered by these plugins is qualified
        // with this model.
        _modelKey = modelKey;
        // Every concrete IClientPlugin in the assembly is created through its parameterless
        // constructor and configured in the order GetTypes returns.
        foreach (var type in assembly.GetTypes().Where(x =>
                     typeof(IClientPlugin).IsAssignableFrom(x) && x is { IsAbstract: false, IsInterface: false }))
            ((IClientPlugin)Activator.CreateInstance(type)!).Configure(this);
    }

    private string Qualify(string key)
    {
        // A key that already holds "::" names another model's node and is kept as given.
        if (key.Contains("::", StringComparison.Ordinal)) return key;

        // Outside Configure no model key is set, so only full keys can be registered.
        var model = _modelKey ?? throw new InvalidOperationException(
            $"'{key}' has no model: register it with its full key outside a plugin's Configure.");
        return QualifiedName.Of(model, key);
    }

    public void RegisterEntityUi(EntityUi entityUi) => EntityUis.Add(entityUi);

    // The content types the database can hold, and how a client draws and edits each.
    public void RegisterFileType(IFileType fileType) => FileTypes.Add(fileType);
    /// <summary>
    /// A later registration for the same media type replaces the earlier one.
    /// </summary>
    public void RegisterFileTypeUi(string mediaType, IFileTypeUi fileTypeUi) => FileTypeUis[mediaType] = fileTypeUi;

    private static T[] AsTyped<T>(RootEntity[] objs) where T : struct, ITransactionObject
    {
        // The result has the same length and order as objs; a missing object throws.
        var typed = new T[objs.Length];
        for (var i = 0; i < objs.Length; i++)
            typed[i] = objs[i].DbSession.GetObjFromGuid<T>(objs[i].ObjId).OrThrow();
        return typed;
    }
}
