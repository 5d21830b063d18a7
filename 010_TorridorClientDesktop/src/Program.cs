using RalnoNia;
using RalnoNia.SDL3;
using Torridor.Client.AppLifetime;
using Torridor.Client.AppLifetime.Ui;
using Torridor.Core;
using Torridor.Data;
using Torridor.Ui.Host;
using static SDL3.SDL;

namespace Torridor.Client.Desktop;

/// <summary>
/// The desktop program: the window and its GUI host on this thread, the app scope, and the frame
/// loop. The directory server's address is the first argument; a <c>torridor://open?url=…</c>
/// link may follow.
/// </summary>
internal static class Program
{
    public static int Main(string[] args)
    {
        if (args.FirstOrDefault(x => Uri.TryCreate(x, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https") is not { } address)
        {
            Console.Error.WriteLine("Usage: Torridor.Client.Desktop <directory server address> [torridor://open?url=…]");
            return 2;
        }

        var directoryUri = new Uri(address.EndsWith('/') ? address : address + "/");
        var syncContext = new RalnoNiaSynchronizationContext();
        ClientStartup.InitializeApp(syncContext);

        string localFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Torridor");
        var deviceStore = new FileDeviceStore(Path.Combine(localFolder, "Device"));
        using var host = new PgSdlHost();
        var placement = new WindowPlacement(deviceStore);
        var bounds = placement.Initial();
        var window = host.CreateWindow("Torridor", bounds.Width, bounds.Height);
        placement.Apply(window.Handle);
        GuiRoot.InitializeGui(host.UserGui);

        var directory = new DirectoryClient(new HttpDirectoryEndpoint(directoryUri), directoryUri.Authority, deviceStore);
        var server = new RemoteProjectServer(directory, directoryUri, BuildVersion.Current);
        var appScope = new AppScope(directory, server, syncContext, deviceStore)
        {
            LocalFolder = localFolder,
            OpenBlobCache = accountId => DiskBlobCache.Open(Path.Combine(localFolder, "Blobs", accountId.ToString()), 512L * 1024 * 1024),
            OtherClient = new DesktopBrowser(),
            Updater = new DesktopUpdater(directory),
            SystemTheme = SystemThemeKind(),
        };
        if (OperatingSystem.IsWindows())
            appScope.WindowChrome = new WindowsChrome(window, host);
        ClientData.InstallSettings(appScope);
        ClientData.InstallFiles(new DesktopFiles(window.Handle));
        ClientData.InstallClipboard(new DesktopClipboard());
        ProcessErrors.Install(appScope);
        if (args.FirstOrDefault(x => x.StartsWith("torridor:", StringComparison.OrdinalIgnoreCase)) is { } handOff)
            appScope.OpenHandOff(handOff);

        var scheduler = new FrameScheduler(new FrameHost(host), () => AppRoot.OnGui(host.UserGui, appScope), GuiRoot.AfterFrame);
        // Work posted from other threads wakes the loop's wait with an event of its own.
        uint wake = RegisterEvents(1);
        syncContext.Wake = () => PushUserEvent(wake);

        bool running = true;
        while (running)
        {
            while (running && PollEvent(out var e))
                running = Handle(e, host, placement, appScope);
            // Work that ran may have changed what is shown, so a frame not yet due is made due, even
            // if only pointer moves wait.
            if (syncContext.RunPendingWork() && scheduler.MsUntilNextFrame() > 0)
                scheduler.WakeFromIdle();
            host.UiScaleMultiplier = appScope.UiScaleMultiplier;
            scheduler.ProcessFramesAndPresent();

            double wait = scheduler.MsUntilNextFrame();
            if (running && wait > 0 && !syncContext.HasPendingWork)
            {
                if (WaitEventTimeout(out var e, double.IsPositiveInfinity(wait) ? -1 : (int)Math.Ceiling(wait)))
                    running = Handle(e, host, placement, appScope);
                scheduler.WakeFromIdle();
            }
        }

        appScope.Quit();
        placement.Save();
        return 0;
    }

    /// <summary>
    /// Hands an event to the window placement and the host, and a change of the system's theme to
    /// the app; false when the program is to end.
    /// </summary>
    private static bool Handle(in SDL3.Event e, PgSdlHost host, WindowPlacement placement, AppScope appScope)
    {
        if (e.Type is (uint)SDL3.EventType.Quit or (uint)SDL3.EventType.WindowCloseRequested)
            return false;
        if (e.Type == (uint)SDL3.EventType.SystemThemeChanged)
            appScope.SystemTheme = SystemThemeKind();
        placement.Track(e);
        host.HandleEvent(e);
        return true;
    }

    /// <summary>The system's theme as SDL reads it; light when SDL can't tell.</summary>
    private static Ui.ThemeKind SystemThemeKind() => GetSystemTheme() == SDL3.SystemTheme.Dark ? Ui.ThemeKind.Dark : Ui.ThemeKind.Light;

    /// <summary>The frame scheduler's view of the SDL host.</summary>
    private sealed class FrameHost(PgSdlHost host) : IFrameHost
    {
        public long Timestamp => host.Timestamp;
        public bool VsyncPaced => host.VsyncPaced;
        public float RefreshRate => host.RefreshRate;
        public long LastFrameTimestamp { get => host.LastFrameTimestamp; set => host.LastFrameTimestamp = value; }
        public InputRelay InputRelay => host.InputRelay;
        public Gui UserGui => host.UserGui;
        public bool SkipUserFrame(Action onGui) => host.SkipUserFrame(onGui);
        public void RunUserFrame(Action onGui) => host.RunUserFrame(onGui);
        public bool Present(bool haveFrame) => host.Present(haveFrame);
    }
}
