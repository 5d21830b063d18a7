/*
 * Implements the host services by forwarding each request to the project scope and the objects it
 * carries: commands go to the plugin scope's command registry, layouts to the layout manager,
 * queries and history to the server procedures, live data to the sync object, and pickers and
 * prompts to panel and prompt helpers. Apart from the three references handed to the constructor,
 * it keeps no state. Running a command is deferred until after the current GUI frame, while saving
 * runs at once. An upload goes to the server first and then is kept locally under the returned
 * handle.
 */
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Client.PluginLifetime.Ui;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Host;

namespace Torridor.Client.ProjectLifetime;

internal sealed class ClientHostServices : IHostServices
{
    /// <summary>
    /// Every member except ImageService and BlobService reaches its target through this scope,
    /// reading properties such as PluginScope afresh on each call rather than caching them.
    /// </summary>
    private readonly ProjectScope _projectScope;
    private readonly ImageService _imageService;
    private readonly BlobService _blobService;

    public ClientHostServices(ProjectScope projectScope, ImageService imageService,
                              BlobService blobService)
    {
        _projectScope = projectScope;
        _imageService = imageService;
        _blobService = blobService;
    }

    public ImageService ImageService => _imageService;

    public BlobService BlobService => _blobService;

    public ContextMenuEntry[] GetObjectContextCommands(CommandContext context,
                                                       ReadOnlySpan<Guid>
                                                           objIds) =>
        _projectScope.PluginScope.CommandRegistry.GetObjectContextCommands(context, objIds);

    public bool TryGetCommandOn(string key, Guid objId, CommandContext context,
                                out CommandButton button) =>
        _projectScope.PluginScope.CommandRegistry.TryGetCommandOn(key, objId, context,
                                                                  out button);

    /// <summary>
    /// The command is queued with RunAfterFrame, so this returns before it runs and its effects
    /// show up only after the current frame ends.
    /// </summary>
    public void RunCommandOn(string key, Guid objId, CommandContext context) =>
        _projectScope.ManagedGui.RunAfterFrame(() =>
            _projectScope.PluginScope.CommandRegistry.RunCommandOn(key, objId, context));

    public void AskCommandAvailability(ReadOnlySpan<Guid> objIds,
                                       string[]? onlyKeys = null) =>
        _projectScope.PluginScope.CommandRegistry.AskAvailability(objIds, onlyKeys);

    /// <summary>
    /// Read from the registry on every access; callers can compare it with an earlier value to see
    /// whether availability answers have changed.
    /// </summary>
    public int CommandAnswersVersion =>
        _projectScope.PluginScope.CommandRegistry.AnswersVersion;

    public ContextMenuEntry[] GetListContextCommands(CommandContext context,
                                                     RootEntity owner, ReferenceField field) =>
        _projectScope.PluginScope.CommandRegistry.GetListContextCommands(context, owner, field);

    public WidgetRegistry Widgets => _projectScope.PluginScope.Widgets;

    public Torridor.Ui.Files.FileTypeRegistry FileTypes =>
        _projectScope.PluginScope.FileTypes;

    public Task<RootEntity?> Pick(EntityDefinition entity, string title) =>
        PickObjectPanel.Open(_projectScope, entity, title);

    public Task EditReference(RootEntity owner, ReferenceField field, EntityDefinition type) =>
        ReferencePickerPanel.Open(_projectScope, owner, field, type);

    /// <summary>
    /// The upload must finish first because the local copy is stored under the Guid of the handle
    /// the server returns. If the upload throws, nothing is kept and the exception reaches the
    /// caller.
    /// </summary>
    public async Task<BlobHandle> UploadFile(byte[] data, string fileName)
    {
        BlobHandle handle = await _projectScope.ServerProcedures.UploadFile(data, fileName);
        await _projectScope.Files.KeepAsync(handle.Guid, data);
        return handle;
    }

    public T Server<T>() where T : class
    {
        // The client is looked up by the exact type T, so asking for a base or derived interface
        // of the registered one misses and throws here.
        if (!_projectScope.PluginScope.RpcClients.TryGetValue(typeof(T), out object? client))
        {
            throw new InvalidOperationException(
                $"'{typeof(T).FullName}' is not a [PluginRpc] interface of a loaded plugin.");
        }

        // The cast fails with InvalidCastException if the object stored under typeof(T) is not in
        // fact a T.
        return (T)client;
    }

    public ObjectLayout GetLayout(EntityDefinition entity, ObjectLayout.KindEnum kind) =>
        _projectScope.LayoutManager.GetLayout(entity, kind);

    public bool IsEditable(ObjectLayout layout) => _projectScope.LayoutManager.IsEditable(layout);

    public ObjectLayout StoreLayout(ObjectLayout layout) =>
        _projectScope.LayoutManager.Store(layout);

    public void DrawObjectIcon(RalnoNia.Gui gui, RootEntity obj, float size) =>
        _projectScope.PluginScope.EntityUis.DrawIcon(gui, obj, size);

    public Task<RootEntity?> PickCreateObject(EntityDefinition entity, CreationContext context) =>
        CreateObjectPanel.Open(_projectScope, entity, context);

    /// <summary>
    /// Always passes 0 and int.MaxValue as the range arguments, so this method asks for the whole
    /// result in one call and offers no paging.
    /// </summary>
    public Task<ObjectQueryResult> Query(ObjectQuery query) =>
        _projectScope.ServerProcedures.Query(query, 0, int.MaxValue);

    public int ChangeSetVersion => _projectScope.Sync.ChangeSetVersion;

    public (ObjectQueryResult, int) LiveQuery(ObjectQuery query, string key) =>
        _projectScope.Sync.LiveQueries.Use(query, key);

    public Task<ObjectHistoryEntry[]> GetObjectHistory(Guid objId, CommitId before, int count) =>
        _projectScope.ServerProcedures.GetObjectHistory(objId, before, count);

    public Task<string?> GiveText(string title, string initialValue) =>
        Prompts.GiveText(_projectScope, title, initialValue);

    public Task<T?> PickFromList<T>(string title, T[] items, Func<T, string> toString,
                                    Func<T, string> toIcon) =>
        Prompts.PickFromList(_projectScope, title, items, toString, toIcon);

    /// <summary>
    /// Unlike the command methods, this is not deferred: SaveNow runs during the caller's frame.
    /// </summary>
    public void TrySave() => _projectScope.Autosaver.SaveNow();

    public IPanel? PanelFromUri(string uri) => PanelUri.PanelFromUri(uri, _projectScope);

    public IReadOnlyList<CommandRegistration> Commands =>
        _projectScope.PluginScope.CommandRegistry.Commands;

    public ICommand? GetCommand(string key) =>
        _projectScope.PluginScope.CommandRegistry.GetCommand(key);

    /// <summary>
    /// Deferred the same way as RunCommandOn; an unknown key is handled, if at all, by the registry
    /// once the frame ends.
    /// </summary>
    public void RunCommand(string key) =>
        _projectScope.ManagedGui.RunAfterFrame(() =>
            _projectScope.PluginScope.CommandRegistry.Run(key));

    public void Open(Guid objId, OpenOptions options) =>
        _projectScope.Workspace.Open(PanelUri.ObjectUri(objId, options.FocusField), options.Mode);
}
