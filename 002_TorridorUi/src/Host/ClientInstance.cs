/*
 * Holds one client's services and GUI state, which ClientData reads through the replaceable static
 * Current instance. Time defaults to the system clock, and MotionSpeed defaults to 1.
 */
using Torridor.Data.PluginInterfaces;

namespace Torridor.Ui.Host;

public sealed class ClientInstance
{
    public IHostServices Host;
    public NotificationList Notifications;
    public ISettingStores Settings;
    public IUserFiles Files;
    public ISystemClipboard Clipboard;
    public ManagedGui ManagedGui;

    public ScopedGui AppScopedGui;

    public ScopedGui ScopedGui;

    public Thread MainThread;
    public TaskScheduler TaskScheduler;
    public float MotionSpeed = 1;
    public TimeProvider Time = TimeProvider.System;

    public static ClientInstance Current = new ();
}
