using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;

namespace Torridor.Ui.Host;

public static class ClientData
{
    /// <summary>
    /// Each accessor throws until its Install method has run on the current ClientInstance.
    /// </summary>
    public static IHostServices Host => ClientInstance.Current.Host
        ?? throw new InvalidOperationException("No IHostServices installed - the host calls ClientData.Install during startup.");

    public static void Install(IHostServices hostServices) => ClientInstance.Current.Host = hostServices;


    public static NotificationList Notifications => ClientInstance.Current.Notifications
        ?? throw new InvalidOperationException("No notification list installed - the app calls ClientData.InstallNotifications at startup.");

    public static void InstallNotifications(NotificationList list) => ClientInstance.Current.Notifications = list;

    static ISettingStores Settings => ClientInstance.Current.Settings
        ?? throw new InvalidOperationException("No ISettingStores installed - the app calls ClientData.InstallSettings at startup.");

    public static void InstallSettings(ISettingStores stores) => ClientInstance.Current.Settings = stores;

    public static IUserFiles Files => ClientInstance.Current.Files
        ?? throw new InvalidOperationException("No IUserFiles installed - the host calls ClientData.InstallFiles at startup.");

    public static void InstallFiles(IUserFiles userFiles) => ClientInstance.Current.Files = userFiles;

    public static ISystemClipboard Clipboard => ClientInstance.Current.Clipboard
        ?? throw new InvalidOperationException("No ISystemClipboard installed - the host calls ClientData.InstallClipboard at startup.");

    public static void InstallClipboard(ISystemClipboard clipboard) =>
        ClientInstance.Current.Clipboard = RalnoNia.TextEditUtils.Clipboard = clipboard;

    public static TimeProvider Time => ClientInstance.Current.Time;

    public static ImageService ImageService => Host.ImageService;

    public static (BlobState State, byte[] Data) GetBlob(HeldBlob file) => Host.BlobService.GetBlob(file);

    public static void ShowNotification(string title, Exception exception) => Notifications.ShowException(title, exception);

    /// <summary>
    /// Uses the current activity when there is one. Otherwise it creates an activity that the
    /// returned scope removes on dispose.
    /// </summary>
    public static ActivityWaitScope Step(string label)
    {
        if (Activity.Current is { } activity)
            return activity.Begin(new ActivityWait(label, WaitKind.Work));
        var tracking = Notifications.StartActivity(label, null);
        tracking.Scope = SynchronizationContext.Current as ScopeSynchronizationContext;
        return tracking.Begin(new ActivityWait(label, WaitKind.Work), ownsActivity: true);
    }

    public static void Open(Guid objId, OpenOptions options = default) => Host.Open(objId, options);

    public static void OpenContextMenu(ContextMenuEntry[] entries, PopupPlacement placement) => ScopedGui.Current.ContextMenu.Open(entries, placement);
    public static void OpenContextMenu(Action<ContextMenuBuilder> build, PopupPlacement placement) => ScopedGui.Current.ContextMenu.Open(build, placement);

    public static ContextMenuEntry[] GetObjectContextCommands(CommandContext context, ReadOnlySpan<Guid> objIds) => Host.GetObjectContextCommands(context, objIds);
    public static void AskCommandAvailability(ReadOnlySpan<Guid> objIds, string[] onlyKeys = null) => Host.AskCommandAvailability(objIds, onlyKeys);
    public static ContextMenuEntry[] GetListContextCommands(CommandContext context, RootEntity owner, ReferenceField field) => Host.GetListContextCommands(context, owner, field);

    public static T GetSetting<T>(SettingKey<T> key) where T : class => key.Get(Settings);
    public static void SetSetting<T>(SettingKey<T> key, T value) where T : class => key.Set(Settings, value);

    public static Task<RootEntity?> PickCreateObject(EntityDefinition otherEntity, CreationContext context)
        => Host.PickCreateObject(otherEntity, context);

    public static Task<RootEntity?> Pick(EntityDefinition entity, string title = null) => Host.Pick(entity, title ?? UiText.PickEntity(entity.Label));

    public static Task EditReference(RootEntity owner, ReferenceField field, EntityDefinition? type = null) => Host.EditReference(owner, field, type ?? field.OtherEntity);

    public static void TrySave() => Host.TrySave();

    public static Task<T> PickFromList<T>(string title, T[] items, Func<T, string> toString, Func<T, string>? toIcon = null)
        => Host.PickFromList(title, items, toString, toIcon);


    public static Task Run(Func<Task> action) => Start(null, action, null);
    public static Task<T> Run<T>(Func<Task<T>> action) => Run(null, action, null);
    public static Task Run(string? title, Func<Task> action, string? icon = null) => Start(title, action, icon);
    /// <summary>
    /// Start runs the delegate synchronously, so task is assigned before it is returned.
    /// </summary>
    public static Task<T> Run<T>(string? title, Func<Task<T>> action, string? icon = null)
    {
        Task<T> task = null;
        Start(title, () => task = Invoke(action), icon);
        return task;
    }


    /// <summary>Without a context there are no listeners to outlive the task - just capture the fault</summary>
    static Task Start(string? title, Func<Task> action, string? icon)
    {
        var baseContext = SynchronizationContext.Current;
        if (baseContext == null)
            return Observe(Invoke(action), title);
        // Nested runs join the parent activity and do not create a second notification.
        if (Activity.Current is { } parent)
            return Observe(RunIn(parent, action), title);
        var activity = Notifications.StartActivity(title, icon);
        var scopeContext = new ScopeSynchronizationContext(baseContext, activity);
        activity.Scope = scopeContext;
        // Entering the scope context makes continuations of the action resume inside this
        // activity.
        using var _ = scopeContext.Enter();
        return Observe(RunIn(activity, action), title);
    }

    /// <summary>Outlives this line - the work may resume after our caller has returned</summary>
    static Task RunIn(Activity activity, Func<Task> action)
    {
        // Runs counts how many tasks are still in flight. The activity is removed when the last
        // one ends, whether it succeeded or failed.
        activity.Runs++;
        var task = Invoke(action);
        task.ContinueWith(_ =>
        {
            if (--activity.Runs == 0)
                Notifications.Activities.Remove(activity);
        }, CancellationToken.None, TaskContinuationOptions.None, ManagedGui.ContinuationScheduler);
        return task;
    }

    /// <summary>Synchronous throws enter the same pipeline as a faulted task</summary>
    internal static Task Invoke(Func<Task> action)
    {
        try
        {
            return action();
        }
        catch (Exception exception)
        {
            return Task.FromException(exception);
        }
    }

    static Task<T> Invoke<T>(Func<Task<T>> action)
    {
        try
        {
            return action();
        }
        catch (Exception exception)
        {
            return Task.FromException<T>(exception);
        }
    }

    internal static Task Observe(Task task, string? title)
    {
        task.ContinueWith(faultedTask =>
        {
            // Every inner exception of an aggregate is reported separately under the same title.
            foreach (var exception in faultedTask.Exception.InnerExceptions)
                ReportFault(title == null ? UiText.AnErrorOccurred : UiText.TaskFailed(title), exception);
        }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, ManagedGui.ContinuationScheduler);
        return task;
    }

    /// <summary>Tagged so nested handlers defer to the first - one report per exception</summary>
    internal static void ReportFault(string title, Exception exception)
    {
        // Cancellation counts as a normal end, not an error. The Data tag stops a rethrown
        // exception from being logged and shown twice.
        if (exception is OperationCanceledException || exception.Data.Contains(ReportedKey))
            return;
        exception.Data[ReportedKey] = true;
        Logging.LogException(exception);
        ShowNotification(title, exception);
    }

    const string ReportedKey = "Torridor.Reported";
}
