using System.Diagnostics;
using System.Numerics;
using Microsoft.AspNetCore.Builder;
using RalnoNia;
using Torridor.Client.AppLifetime;
using Torridor.Client.AppLifetime.Ui;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared;
using Torridor.Core;
using Torridor.Data;
using Torridor.Diagnostics;
using Torridor.Ui.Host;

namespace Torridor.Tests;

/// <summary>
/// The client as the desktop program joins it, with no window, against the server stand-in: the client's
/// startup on a main thread of its own, the app scope with its settings, and frames of the app's GUI
/// (<see cref="AppRoot"/>) run between the posted work, taking the input queued for them as the desktop host's
/// frames do (<see cref="InputRelay.ApplyFrame"/>), so projects open through
/// <see cref="ProjectLoader"/> and the panels, commands and autosaver run as they do in the window.
/// </summary>
[Collection(nameof(ProcessLog))]
public abstract class ClientHarness : IAsyncLifetime
{
    protected WebApplication Server = null!;
    protected Uri Address = null!;
    protected string Folder = null!;
    /// <summary>The app whose frames run; the first app <see cref="Start"/>s.</summary>
    private protected AppScope? App;
    /// <summary>The apps quit once the frames have stopped, which would otherwise open a quit app's meta project again.</summary>
    private protected readonly List<AppScope> Apps = [];
    private readonly List<ProjectScope> _loaded = [];

    public async Task InitializeAsync()
    {
        Folder = TestModel.Folder();
        Directory.CreateDirectory(Folder);
        string settings = Path.Combine(Folder, "settings.json");
        await System.IO.File.WriteAllTextAsync(settings, """
            { "DataFolder": "data", "Accounts": [ { "Email": "ada@example.com", "Password": "lovelace-1843", "Name": "Ada", "Owner": true },
              { "Email": "bob@example.com", "Password": "bobbobbob", "Name": "Bob" } ] }
            """);
        Server = TorridorServer.ServerApp.Build([settings, "--urls", "http://127.0.0.1:0"]);
        await Server.StartAsync();
        Address = new Uri(Server.Urls.First() + "/");
    }

    // Stopped first: the stand-in closes its databases when the application stops, not on dispose.
    public async Task DisposeAsync()
    {
        await Server.StopAsync();
        await Server.DisposeAsync();
    }

    /// <summary>Signs in on a device of this name (Ada unless told) and starts the app on it.</summary>
    private protected async Task<AppScope> SignIn(string email = "ada@example.com", string password = "lovelace-1843", string device = "device")
    {
        var store = new FileDeviceStore(Path.Combine(Folder, device));
        var directory = new DirectoryClient(new HttpDirectoryEndpoint(Address), Address.Authority, store);
        Assert.Null(await directory.Login(email, password));
        return await Start(directory, store);
    }

    /// <summary>
    /// The app scope as the desktop program builds it, with the account's meta project open. The first
    /// is the app the frames draw, with its settings installed; a later one is another device's, whose
    /// projects <see cref="Load"/> opens.
    /// </summary>
    private protected async Task<AppScope> Start(DirectoryClient directory, IDeviceStore store)
    {
        var app = new AppScope(directory, new RemoteProjectServer(directory, Address, BuildVersion.Current),
            SynchronizationContext.Current!, store) { LocalFolder = Path.Combine(Folder, "local") };
        Apps.Add(app);
        if (App is null)
        {
            ClientData.InstallSettings(App = app);
            ProcessErrors.Install(app);
        }
        app.UpdateMeta();
        await Until(() => app.CurrentUser is not null);
        return app;
    }

    /// <summary>Creates a project through the meta project, as the new-project wizard does, and opens it.</summary>
    private protected async Task<ProjectScope> NewProject(AppScope app, string name = "Garden shed", params string[] members)
    {
        var created = await app.Meta!.Sync.DirectoryProcedures.CreateProject(name, "", 0, [], members);
        Assert.Null(created.Error);
        await Until(() => app.FindProject(created.ProjectId) is not null);
        return await Open(app, created.ProjectId);
    }

    /// <summary>Opens a project in the app the frames draw, as a project card does, until it is loaded.</summary>
    private protected static async Task<ProjectScope> Open(AppScope app, Guid projectId)
    {
        app.OpenProject(projectId);
        await Until(() => app.Project is { IsLoaded: true } project && project.ProjectId == projectId);
        return app.Project!;
    }

    /// <summary>
    /// Opens a project on another device's app: <see cref="ProjectLoader"/> starts and loads it as the
    /// program's frames do. It takes the process-wide host, so a test loads it before it opens the
    /// project it draws.
    /// </summary>
    private protected async Task<ProjectScope> Load(AppScope app, Guid projectId)
    {
        var project = ProjectLoader.Start(app, projectId);
        _loaded.Add(project);
        await Until(() =>
        {
            ProjectLoader.Update(project);
            return project.IsLoaded;
        });
        return project;
    }

    /// <summary>
    /// A new project open in the app the frames draw, and loaded on another device: Ada's own, or that of the
    /// account given, which the project takes as a member.
    /// </summary>
    private protected async Task<(ProjectScope Mine, ProjectScope Theirs)> OpenOnTwoDevices(string email = "ada@example.com", string password = "lovelace-1843")
    {
        var app = await SignIn();
        var created = await app.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], email == "ada@example.com" ? [] : [email]);
        var theirs = await Load(await SignIn(email, password, "laptop"), created.ProjectId);
        return (await Open(app, created.ProjectId), theirs);
    }

    /// <summary>Presses the keys together for a frame, then lets them go for the next.</summary>
    private protected static async Task Press(params Key[] keys)
    {
        await Frame([.. keys.Select(key => InputEvent.CreateKeyDown(key))]);
        await Frame([.. keys.Select(InputEvent.CreateKeyUp)]);
    }

    /// <summary>Types the text in one frame.</summary>
    private protected static Task Type(string text) => Frame([.. text.Select(InputEvent.CreateText)]);

    /// <summary>The input the window received that no frame has applied yet, as the desktop host queues it.</summary>
    private static readonly InputRelay Input = new();

    /// <summary>Gives the window these events and waits until the frames have taken them.</summary>
    private protected static async Task Frame(params InputEvent[] events)
    {
        var gui = GuiRoot.ManagedGui.gui;
        foreach (var e in events)
            Input.Enqueue(e);
        var frame = gui.State.CompletedFrameCount;
        await Until(() => !Input.HasPendingInput() && gui.State.CompletedFrameCount > frame);
    }

    /// <summary>
    /// The screen rects of the elements taking input that the last frame laid out under this node name, in the
    /// order they were drawn.
    /// </summary>
    private protected static unsafe List<PgRect> Find(string name)
    {
        var gui = GuiRoot.ManagedGui.gui;
        TagId tag = name;
        var found = new List<PgRect>();
        void Visit(RalnoNia.Internal.ZIndexNode* node)
        {
            for (var child = node->LastChild; child != null; child = child->Previous)
                Visit(child);
            for (var i = (int)node->Interactables.Count - 1; i >= 0; i--)
            {
                var data = node->Interactables[i].DataPtr;
                if (data is null || data->LayoutNodePtr is null || !data->LayoutNodePtr->Name.Equals(tag)) continue;
                ref var transform = ref new GuiStateReference(data->StateIndex).GetTransform(gui);
                found.Add(PgRect.Transform(data->LayoutNodePtr->Rect, transform.Transform));
            }
        }
        if (gui.InternalData.ZIndexNodeSystem.Root is not null)
            Visit(gui.InternalData.ZIndexNodeSystem.Root);
        found.Reverse();
        return found;
    }

    /// <summary>Each font's characters by glyph, to read the drawn glyphs back.</summary>
    private static readonly Dictionary<PgFontFile, Dictionary<int, char>> Characters = [];

    /// <summary>
    /// Where the last frame shows this text, the index-th time in drawing order, read back from the glyphs it drew
    /// as a person reads the screen: glyphs on one baseline make a line (a kerned glyph may start a little before the
    /// last one ends), and a gap of half a space or more a space; null while it isn't shown. Within a rect (an element,
    /// a popup), only the places whose middle lies in it count.
    /// </summary>
    private protected static PgRect? Shown(string text, int index = 0, PgRect? within = null)
    {
        var found = new List<PgRect>();
        var line = new System.Text.StringBuilder();
        var boxes = new List<PgRect>();
        void EndLine()
        {
            for (var at = line.ToString().IndexOf(text, StringComparison.Ordinal); at >= 0; at = line.ToString().IndexOf(text, at + 1, StringComparison.Ordinal))
                if (PgRect.FromMinMax(boxes[at].Position, boxes[at + text.Length - 1].BottomRight) is var shown
                    && (within?.Contains(shown.Center) ?? true))
                    found.Add(shown);
            line.Clear();
            boxes.Clear();
        }
        var pen = new Vector2(float.NaN);
        foreach (ref var command in GuiRoot.ManagedGui.gui.CurrentUiMesh.Commands.AsSpan())
        {
            if (command.Kind != DrawCommandKind.Glyph || !command.Font.IsAlive) continue;
            var file = command.Font.FontFile;
            if (!Characters.TryGetValue(file, out var characters))
            {
                Characters[file] = characters = [];
                for (var c = ' '; c < '\u2200'; c++) characters.TryAdd(file.GlyphIndex(c), c);
            }
            var at = PgMath.TransformPoint(command.Position, command.Transform);
            // Advances scale with the transform, as on a zoomed canvas.
            var scale = command.GlyphScale * Vector2.Distance(PgMath.TransformPoint(command.Position + Vector2.UnitX, command.Transform), at);
            var space = file.HorizontalMetrics(file.GlyphIndex(' ')).Advance * scale;
            if (MathF.Abs(at.Y - pen.Y) > 1 || at.X < pen.X - space / 2 || at.X > pen.X + 3 * space || float.IsNaN(pen.X))
                EndLine();
            else if (at.X > pen.X + space / 2)
            {
                line.Append(' ');
                boxes.Add(new PgRect(pen.X, at.Y - 3 * space, at.X - pen.X, 3 * space));
            }
            var advance = file.HorizontalMetrics(command.GlyphIndex).Advance * scale;
            line.Append(characters.GetValueOrDefault(command.GlyphIndex, '?'));
            boxes.Add(new PgRect(at.X, at.Y - 3 * space, advance, 3 * space));
            pen = at with { X = at.X + advance };
        }
        EndLine();
        return index < found.Count ? found[index] : null;
    }

    /// <summary>Clicks where the text is shown, once it is.</summary>
    private protected static async Task Click(string text, int index = 0, MouseButtons button = MouseButtons.Left)
    {
        await Until(() => Shown(text, index) is not null);
        await Click(Shown(text, index)!.Value, button);
    }

    /// <summary>Clicks the middle of a rect with the button, pressed in one frame and let go in the next.</summary>
    private protected static async Task Click(PgRect rect, MouseButtons button = MouseButtons.Left)
    {
        await Frame(InputEvent.CreateSetCursorPosition(rect.Center), InputEvent.CreateMouseButtonDown(button));
        await Frame(InputEvent.CreateMouseButtonUp(button));
    }

    /// <summary>Drags in one quick motion: pressed at the first point, moved through the others and let go at the last,
    /// all given to the window before a frame.</summary>
    private protected static Task Drag(params Vector2[] path) =>
        Frame([InputEvent.CreateSetCursorPosition(path[0]), InputEvent.CreateMouseButtonDown(MouseButtons.Left),
            .. path[1..].Select(InputEvent.CreateSetCursorPosition), InputEvent.CreateMouseButtonUp(MouseButtons.Left)]);

    // Gives up with the job, when the main thread's pump times out.
    protected static async Task Until(Func<bool> condition)
    {
        while (!condition())
            await Task.Delay(10);
    }

    /// <summary>
    /// The client's startup on a thread of its own, then its context pumped and the app's frames drawn
    /// until the job ends; the projects close and the apps quit, and the process-wide client state is put
    /// back.
    /// </summary>
    protected Task OnMainThread(Func<Task> job)
    {
        var ended = new TaskCompletionSource();
        new Thread(() =>
        {
            var flags = Logging.LogFlags;
            var context = new RalnoNiaSynchronizationContext();
            ClientStartup.InitializeApp(context);
            var gui = Gui.Create();
            gui.Rect = new PgRect(0, 0, 1280, 800);
            GuiRoot.InitializeGui(gui);
            try
            {
                var task = job();
                var clock = Stopwatch.StartNew();
                var last = clock.Elapsed;
                while (!task.IsCompleted && clock.Elapsed < TimeSpan.FromSeconds(60))
                {
                    context.RunPendingWork();
                    if (App is { } app)
                    {
                        // As the desktop host's user frame: the input one frame takes, then the frame.
                        Input.ApplyFrame(ref gui.InputSystem.Devices);
                        gui.RunFrame((clock.Elapsed - last).TotalSeconds, () => AppRoot.OnGui(gui, app));
                        GuiRoot.AfterFrame();
                        last = clock.Elapsed;
                    }
                    Thread.Sleep(1);
                }
                Assert.True(task.IsCompleted, "Timed out waiting for the client.");
                task.GetAwaiter().GetResult();
                ended.SetResult();
            }
            catch (Exception e)
            {
                ended.SetException(e);
            }
            finally
            {
                _loaded.ForEach(ProjectLoader.Close);
                Apps.ForEach(app => app.Quit());
                Input.Clear();
                gui.Dispose();
                Logging.LogFlags = flags;
                ClientInstance.Current = new ClientInstance();
            }
        }).Start();
        return ended.Task;
    }
}
