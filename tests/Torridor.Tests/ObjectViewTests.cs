using System.Numerics;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.BaseModel.Widgets;
using Torridor.Core;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Files;
using Torridor.Ui.Host;
using Torridor.Ui.ObjectViews;

namespace Torridor.Tests;

/// <summary>The object views drawn in a headless frame over a client's copy of a project whose own model
/// has the Task type a user adds in the model graph.</summary>
[Collection(nameof(ProcessLog))]
public sealed class ObjectViewTests : IDisposable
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

    /// <summary>The host a project scope installs, as far as a board asks it: the plugins' widgets, a live
    /// query run on the session, and a save left to the test; nothing else is asked.</summary>
    private sealed class BoardHost(DbSession session) : IHostServices
    {
        (ObjectQueryResult, int) IHostServices.LiveQuery(ObjectQuery query, string key) =>
            (ObjectQueryExecutor.Execute(session, query), session.Version);
        public void TrySave() { }

        public ImageService ImageService => throw new NotSupportedException();
        public BlobService BlobService => throw new NotSupportedException();
        public WidgetRegistry Widgets { get; } = WidgetUiTests.Registry();
        FileTypeRegistry IHostServices.FileTypes => throw new NotSupportedException();
        public ContextMenuEntry[] GetObjectContextCommands(CommandContext context, ReadOnlySpan<Guid> objIds) => throw new NotSupportedException();
        public ContextMenuEntry[] GetListContextCommands(CommandContext context, RootEntity owner, ReferenceField field) => throw new NotSupportedException();
        public void AskCommandAvailability(ReadOnlySpan<Guid> objIds, string[]? onlyKeys = null) => throw new NotSupportedException();
        public int CommandAnswersVersion => throw new NotSupportedException();
        public bool TryGetCommandOn(string key, Guid objId, CommandContext context, out CommandButton button) => throw new NotSupportedException();
        public void RunCommandOn(string key, Guid objId, CommandContext context) => throw new NotSupportedException();
        public IReadOnlyList<CommandRegistration> Commands => throw new NotSupportedException();
        public ICommand? GetCommand(string key) => throw new NotSupportedException();
        public void RunCommand(string key) => throw new NotSupportedException();
        public void Open(Guid objId, OpenOptions options) => throw new NotSupportedException();
        public IPanel? PanelFromUri(string uri) => throw new NotSupportedException();
        public Task<RootEntity?> Pick(EntityDefinition entity, string title) => throw new NotSupportedException();
        public Task<RootEntity?> PickCreateObject(EntityDefinition entity, CreationContext context) => throw new NotSupportedException();
        public Task EditReference(RootEntity owner, ReferenceField field, EntityDefinition type) => throw new NotSupportedException();
        public Task<T?> PickFromList<T>(string title, T[] items, Func<T, string> toString, Func<T, string> toIcon) => throw new NotSupportedException();
        public Task<string?> GiveText(string title, string initialValue) => throw new NotSupportedException();
        public void DrawObjectIcon(Gui gui, RootEntity obj, float size) => throw new NotSupportedException();
        public Task<BlobHandle> UploadFile(byte[] data, string fileName) => throw new NotSupportedException();
        public T Server<T>() where T : class => throw new NotSupportedException();
        public ObjectLayout GetLayout(EntityDefinition entity, ObjectLayout.KindEnum kind) => throw new NotSupportedException();
        public bool IsEditable(ObjectLayout layout) => throw new NotSupportedException();
        public ObjectLayout StoreLayout(ObjectLayout layout) => throw new NotSupportedException();
        public int ChangeSetVersion => throw new NotSupportedException();
        Task<ObjectQueryResult> IHostServices.Query(ObjectQuery query) => throw new NotSupportedException();
        Task<ObjectHistoryEntry[]> IHostServices.GetObjectHistory(Guid objId, CommitId before, int count) => throw new NotSupportedException();
    }

    private readonly Gui gui = Gui.Create();

    public ObjectViewTests()
    {
        gui.Rect = new PgRect(0, 0, 900, 400);
        gui.Config.DefaultFont = PgFont.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
    }

    public void Dispose()
    {
        ClientInstance.Current.Host = null!;
        gui.Dispose();
    }

    /// <summary>A kanban card dragged to the column right of its own takes that column's value.</summary>
    [Fact]
    public void ACardDroppedOnTheColumnRightOfItsOwnTakesThatColumnsValue()
    {
        using var environment = Tasks();
        using var session = new DbSession(environment);
        var card = session.CreateObj(Task);
        session.SetEnumFldValue(card, Status, Todo);
        ClientData.Install(new BoardHost(session));
        Assert.True(session.ModelCollection.TryGetById(Task, out EntityDefinition type));
        var set = new ObjectSet(new ObjectQuery
        {
            Sources = [new TypeSource { TypId = Task }],
            Groups = [new GroupLevel { FieldId = Status, IncludeEmpty = true }],
        });
        var board = new ObjectKanban();
        void Frame(params InputEvent[] events)
        {
            foreach (var e in events)
                gui.InputSystem.Devices.Apply(e);
            gui.RunFrame(0.016, () => board.Draw(gui, session, type, set, new CardView()));
        }

        Frame();
        Frame();
        // The columns are Todo, Doing and Done, 264 wide and 10 apart; the card is Todo's first.
        Frame(InputEvent.CreateSetCursorPosition(new Vector2(100, 60)), InputEvent.CreateMouseButtonDown(MouseButtons.Left));
        Frame(InputEvent.CreateSetCursorPosition(new Vector2(200, 100)));
        Frame(InputEvent.CreateSetCursorPosition(new Vector2(400, 200)));
        Frame(InputEvent.CreateMouseButtonUp(MouseButtons.Left));

        Assert.Equal(Doing, session.GetEnumFldValue(card, Status));
    }
}
