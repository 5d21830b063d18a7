using MessagePack;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui.Files;

namespace Torridor.Ui.Host;

/// <summary>
/// The project's services as plugins and controls reach them (<see cref="ClientData.Host"/>); the
/// client installs one per opened project.
/// </summary>
public interface IHostServices
{
    ImageService ImageService { get; }
    BlobService BlobService { get; }
    WidgetRegistry Widgets { get; }
    internal FileTypeRegistry FileTypes { get; }

    ContextMenuEntry[] GetObjectContextCommands(CommandContext context, ReadOnlySpan<Guid> objIds);
    ContextMenuEntry[] GetListContextCommands(CommandContext context, RootEntity owner, ReferenceField field);
    /// <summary>Asks the server which of its commands apply to these objects, for the menus to come.</summary>
    void AskCommandAvailability(ReadOnlySpan<Guid> objIds, string[]? onlyKeys = null);
    /// <summary>Bumped whenever fresh answers from the server arrived.</summary>
    int CommandAnswersVersion { get; }
    bool TryGetCommandOn(string key, Guid objId, CommandContext context, out CommandButton button);
    void RunCommandOn(string key, Guid objId, CommandContext context);
    IReadOnlyList<CommandRegistration> Commands { get; }
    ICommand? GetCommand(string key);
    void RunCommand(string key);

    void Open(Guid objId, OpenOptions options);
    IPanel? PanelFromUri(string uri);
    Task<RootEntity?> Pick(EntityDefinition entity, string title);
    Task<RootEntity?> PickCreateObject(EntityDefinition entity, CreationContext context);
    Task EditReference(RootEntity owner, ReferenceField field, EntityDefinition type);
    Task<T?> PickFromList<T>(string title, T[] items, Func<T, string> toString, Func<T, string> toIcon);
    Task<string?> GiveText(string title, string initialValue);
    void DrawObjectIcon(Gui gui, RootEntity obj, float size);

    Task<BlobHandle> UploadFile(byte[] data, string fileName);
    /// <summary>The client of a plugin's <c>[PluginRpc]</c> interface.</summary>
    T Server<T>() where T : class;
    ObjectLayout GetLayout(EntityDefinition entity, ObjectLayout.KindEnum kind);
    bool IsEditable(ObjectLayout layout);
    ObjectLayout StoreLayout(ObjectLayout layout);
    void TrySave();

    /// <summary>Bumped whenever the server's data changed.</summary>
    int ChangeSetVersion { get; }
    internal Task<ObjectQueryResult> Query(ObjectQuery query);
    /// <summary>The current result of a query kept up to date by the server, under the caller's key.</summary>
    internal (ObjectQueryResult, int) LiveQuery(ObjectQuery query, string key);
    internal Task<ObjectHistoryEntry[]> GetObjectHistory(Guid objId, CommitId before, int count);
}

/// <summary>The blobs of the project's files: downloaded on request and kept on disk.</summary>
public interface IFileStore
{
    /// <summary>The blob's bytes, or null when the server has none.</summary>
    Task<byte[]?> GetAsync(HeldBlob file);
    /// <summary>Keeps bytes the client already has (an upload) under their blob id.</summary>
    Task KeepAsync(Guid blob, byte[] data);
}

/// <summary>Sends a plugin's RPC calls to the server.</summary>
public interface IPluginRpc
{
    MessagePackSerializerOptions Options { get; }
    /// <summary>Calls <paramref name="method"/> with its serialized arguments, and decodes its result.</summary>
    Task<T> Call<T>(string method, ReadOnlySpan<byte> arguments);
}

/// <summary>The files of the person using the client: the system's open, save and folder dialogs.</summary>
public interface IUserFiles
{
    /// <summary>A file the person picks, of the given extension if any; null when they cancel.</summary>
    Task<UserFile?> Open(string? extension);
    /// <summary>Saves the bytes where the person picks, proposing the name; false when they cancel.</summary>
    Task<bool> Save(string name, byte[] bytes);
    /// <summary>A folder the person picks, starting at <paramref name="start"/>; null when they cancel.</summary>
    Task<string?> PickFolder(string title, string? start);
}

/// <summary>The system clipboard; text fields copy to it and paste from it.</summary>
public interface ISystemClipboard : RalnoNia.ITextClipboard
{
}

/// <summary>Where an opened object or panel shows.</summary>
public enum OpenMode
{
    /// <summary>A tab that already shows it, else a new tab that is switched to.</summary>
    Tab,
    /// <summary>The current tab, when its panel can show it; else a new tab.</summary>
    InPlace,
    /// <summary>A new tab that is switched to.</summary>
    NewTab,
    /// <summary>A new tab left in the background.</summary>
    New,
}

/// <summary>How an object is opened.</summary>
public struct OpenOptions
{
    public OpenMode Mode;
    /// <summary>The field to focus in the opened object, if any.</summary>
    public Guid? FocusField;
}

/// <summary>What an activity waits on, which decides how it is shown and whether it can be stopped.</summary>
public enum WaitKind
{
    /// <summary>Work of the client's own.</summary>
    Work,
    /// <summary>Waiting in the background, shown only when nothing else is.</summary>
    Passive,
    /// <summary>Work that can be cancelled.</summary>
    Cancellable,
    /// <summary>A wait that can be stopped by disposing it.</summary>
    Disposable,
    Connecting,
    Reconnecting,
    /// <summary>Waiting for the server's answer.</summary>
    Server,
}

/// <summary>Where a blob's bytes are.</summary>
public enum BlobState
{
    Loading,
    Loaded,
    Missing,
}

/// <summary>An image as far as it has been fetched and decoded.</summary>
public struct ImageResponse
{
    public bool IsLoading;
    public bool Failed;
    public PgTexture? PgTexture;
}

/// <summary>A notification shown in the corner; repeats are counted into one.</summary>
public struct Notification
{
    public int Id;
    public MessageSeverity Severity;
    public string Title;
    public string Description;
    public string Detail;
    public string? Icon;
    public int Count;
    public string CountText;
    public long TimeStamp;
    public NotificationAction? Action;
}

/// <summary>A button of an alert.</summary>
public struct AlertButton
{
    public int Id;
    public string Text;
    public bool IsPrimary;
}

/// <summary>An alert: title, text, icon and buttons.</summary>
public struct AlertOptions
{
    public string Title;
    public string BodyText;
    public string? Icon;
    public AlertButton[] Buttons;
    /// <summary>The button focused when the alert opens.</summary>
    public int FocusedButtonId;
    /// <summary>The button Escape presses; 0 for none.</summary>
    public int ButtonIdTriggeredViaEscape;
}

/// <summary>An alert with a single OK button.</summary>
public struct SimpleAlertOptions
{
    public string Title;
    public string BodyText;
    public string? Icon;
}

/// <summary>The button an alert was closed with.</summary>
public struct AlertResult2
{
    public int ButtonId;
}

/// <summary>One frame's outcome of drawing an alert.</summary>
internal struct AlertResult
{
    public bool OnClose;
    public int ButtonId;
    public bool HasFocusWithin;
}
