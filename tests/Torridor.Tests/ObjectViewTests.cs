using System.Numerics;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Host;
using File = Torridor.BaseModel.Entities.File;
using Folder = Torridor.BaseModel.Entities.Folder;

namespace Torridor.Tests;

/// <summary>The object views as a project's workspace shows them, against the server stand-in; and a client's copy
/// of a project whose own model has the Task type a user adds in the model graph, for the widgets' tests.</summary>
public sealed class ObjectViewTests : ClientHarness
{
    internal static readonly Guid Task = new("b0000000-0000-0000-0000-000000000001");
    internal static readonly Guid Status = new("b0000000-0000-0000-0000-000000000002");
    internal static readonly Guid Due = new("b0000000-0000-0000-0000-000000000003");
    private static readonly Guid Todo = new("b0000000-0000-0000-0000-000000000004");
    private static readonly Guid Doing = new("b0000000-0000-0000-0000-000000000005");

    /// <summary>A client's copy of a project whose LocalModel holds Task, with a Status of Todo, Doing or
    /// Done and a Due time.</summary>
    internal static DbEnvironment Tasks()
    {
        var resolver = new AssemblyModelCodeResolver(BaseModelPlugin.ModelAssembly);
        var local = ModelJson.DeserializeModel($$"""
            { "Format": 2, "Name": "LocalModel", "Key": "LocalModel", "ImportedModelKeys": ["BaseModel"], "TypeDefinitions": [
              { "Id": "{{Task}}", "Name": "Task", "Key": "Task", "ParentRef": { "Key": "BaseModel::RootEntity" }, "FieldDefinitions": [
                { "Id": "{{Status}}", "Name": "Status", "Key": "Status", "FieldTypeInfo": { "Ref": { "Key": "BaseModel::Enum" }, "Data": { "Options": [
                  { "Id": "{{Todo}}", "Key": "Todo", "Name": "Todo" }, { "Id": "{{Doing}}", "Key": "Doing", "Name": "Doing" },
                  { "Id": "b0000000-0000-0000-0000-000000000006", "Key": "Done", "Name": "Done" } ] } } },
                { "Id": "{{Due}}", "Name": "Due", "Key": "Due", "FieldTypeInfo": { "Ref": { "Key": "BaseModel::Time" } } } ] } ] }
            """).Model!;
        return BaseModelDatabase.CreateEmptyClientDb(ModelCollection.Create([BaseModelPlugin.ReadModelDocument(), local], resolver), resolver);
    }

    /// <summary>A card of a project's board dragged in one quick motion onto another column takes that column's value,
    /// and it is saved.</summary>
    [Fact]
    public Task ACardDroppedOnAnotherColumnTakesThatColumnsValue() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var beds = new View(project.Session) { Name = "Beds", Kind = View.KindEnum.List }.ObjId;
        var board = new View(project.Session)
        {
            Name = "Garden board",
            Kind = View.KindEnum.Kanban,
            Query = new ObjectQuery { Sources = [new TypeSource { TypId = View.TypId }], Groups = [new GroupLevel { FieldId = View.Fields.Kind }] }.Encode(),
        }.ObjId;
        await Until(() => !project.Sync.HasUnsavedChanges());
        project.Workspace!.Open(RouteLinks.Link(new ViewRoute(board)));

        await Until(() => Shown("Beds") is not null && Shown("Grid") is not null);
        var card = Find("kanban-card").Single(card => card.Contains(Shown("Beds")!.Value.Center));
        var grid = Find("kanban-column").Single(column => column.Contains(Shown("Grid")!.Value.Center));
        await Drag(card.Center, card.Center + new Vector2(20, 20), grid.Center);

        await Until(() => project.Session.GetObjFromGuid<View>(beds)!.Value.Kind == View.KindEnum.Grid && !project.Sync.HasUnsavedChanges());
        await Until(() => Shown("Beds") is { } shown && grid.Contains(shown.Center));
    });

    /// <summary>A selected cell of a grid's single reference column opens the reference picker on a click, not while
    /// the pointer rests on what the cell shows: here the chip, with its tooltip, of a folder the member may not see.</summary>
    [Fact]
    public Task AGridsReferenceCellOpensThePickerOnAClickNotOnHover() => OnMainThread(async () =>
    {
        var bobs = await SignIn("bob@example.com", "bobbobbob");
        var adas = await SignIn(device: "laptop");
        var created = await adas.Meta!.Sync.DirectoryProcedures.CreateProject("Garden shed", "", 0, [], ["bob@example.com"]);
        var theirs = await Load(adas, created.ProjectId);
        // Everyone's rule for all objects replaced by one for files, so Bob sees the file but not its folder.
        var session = theirs.Session;
        await theirs.ServerProcedures.GetObjData([BuiltInRoles.Everyone, BuiltInRules.AllObjects]);
        var everyone = session.GetObjFromGuid<Role>(BuiltInRoles.Everyone)!.Value;
        everyone.ObjectRules.Remove(session.GetObjFromGuid<ObjectRule>(BuiltInRules.AllObjects)!.Value);
        var files = new ObjectRule(session) { Name = "Files", TargetType = File.TypId.ToString() };
        everyone.ObjectRules.Add(files);
        var link = everyone.ObjectRulesLink(files);
        link.Level = RoleObjectRulesLink.LevelEnum.Full;
        new File(session) { Name = "Seeds.txt", Parent = new Folder(session) { Name = "Garden" } };
        Assert.True(await theirs.Autosaver.SavedAsync());
        var project = await Open(bobs, created.ProjectId);
        project.Workspace!.Open(RouteLinks.Link(new TableRoute(File.TypId.ToString())));

        // The Parent column added from the Name column's menu.
        await Until(() => Shown("Seeds.txt") is not null);
        await Click(Shown("Name")!.Value, MouseButtons.Right);
        await Click(UiText.AddColumn);
        await Click(project.Session.ModelCollection.GetById<IField>(File.Fields.Parent).ToString()!);
        await Until(() => Shown(UiText.NoAccess) is not null);
        var chip = Shown(UiText.NoAccess)!.Value;

        // A click in the cell above the chip selects the cell; the pointer then rests on the chip for some frames.
        var cell = new PgRect(chip.Center.X, Find("row").Single().Top + 2, 0, 0);
        await Click(cell);
        for (var i = 0; i < 5; i++)
            await Frame(InputEvent.CreateSetCursorPosition(chip.Center));
        Assert.False(project.PluginScope.Popups.HasOpen);

        await Click(cell);
        Assert.True(project.PluginScope.Popups.HasOpen);
        // Closed again: a picker left open holds up the end of the test by some 30 seconds.
        await Press(Key.Escape);
        await Until(() => !project.PluginScope.Popups.HasOpen);
    });

    /// <summary>A search's live query, drawn on every frame, stays subscribed over a pause of the frames longer than the
    /// 5 seconds the sweep keeps an unused query: the frames after it ask the server for no query anew.</summary>
    [Fact]
    public Task ALiveQueryInUseOutlastsAPauseOfTheFrames() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        new Tag(project.Session) { Name = "Tools" };
        await Until(() => !project.Sync.HasUnsavedChanges());
        await Press(Key.LeftCtrl, Key.F);
        await Type("Tools");
        await Until(() => Find("row").Count == 1);
        var held = project.Sync.LiveQueries.All().Select(query => query.Id).ToHashSet();

        ClientInstance.Current.Time = new After(TimeSpan.FromSeconds(6));
        await Frame();
        await Frame();
        Assert.Subset(held, project.Sync.LiveQueries.All().Select(query => query.Id).ToHashSet());
    });

    /// <summary>A name typed into an object's form over several frames stays unsaved while the clock stands before the
    /// autosaver's idle time, and Tab to the next field saves it at once.</summary>
    [Fact]
    public Task AnEditIsSavedWhenTheFocusMovesOnNotOnEveryFrame() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var tag = new Tag(project.Session) { Name = "Tools" }.ObjId;
        await Until(() => !project.Sync.HasUnsavedChanges());
        ClientInstance.Current.Time = new Stopped();
        project.Workspace!.Open(RouteLinks.Link(new ObjectRoute(tag)));

        await Until(() => Find("text-input").Any(box => Shown("Tools", within: box) is not null));
        await Click(Find("text-input").First(box => Shown("Tools", within: box) is not null));
        foreach (var letter in "ABC")
        {
            await Type(letter.ToString());
            // Time for a save to come back, well under the idle time the stopped clock never reaches.
            await System.Threading.Tasks.Task.Delay(300);
            Assert.True(project.Sync.HasUnsavedChanges());
        }
        await Press(Key.Tab);
        await Until(() => !project.Sync.HasUnsavedChanges());
        Assert.Equal("ToolsABC", project.Session.GetObjFromGuid<Tag>(tag)!.Value.Name);
    });

    /// <summary>The system's clock stood still, so the autosaver's idle time never runs out.</summary>
    private sealed class Stopped : TimeProvider
    {
        private readonly long _at = System.GetTimestamp();
        public override long GetTimestamp() => _at;
    }

    /// <summary>The system's clock run on, as it is once the frames have paused that long.</summary>
    private sealed class After(TimeSpan pause) : TimeProvider
    {
        public override long GetTimestamp() => base.GetTimestamp() + (long)(pause.TotalSeconds * TimestampFrequency);
    }
}
