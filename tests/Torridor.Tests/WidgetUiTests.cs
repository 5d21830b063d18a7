using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Ui.Controls;
using Torridor.BaseModel.Values;
using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.DirectoryModel;
using Torridor.DirectoryModel.Ui.Controls;
using Torridor.Ui;
using Project = Torridor.DirectoryModel.Entities.Project;

namespace Torridor.Tests;

/// <summary>The base and directory models' widget UIs, registered as a plugin scope does and drawn in
/// a headless frame over a real database.</summary>
public sealed class WidgetUiTests : IDisposable
{
    private readonly Gui gui = Gui.Create();

    public WidgetUiTests()
    {
        gui.Rect = new PgRect(0, 0, 400, 300);
        gui.Config.DefaultFont = PgFont.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
    }

    public void Dispose() => gui.Dispose();

    private static readonly ModelAssembly[] Assemblies = [BaseModelPlugin.ModelAssembly, DirectoryModelPlugin.ModelAssembly];

    /// <summary>Both models' client plugins configured and joined with their declarations, as PluginScope does.</summary>
    internal static WidgetRegistry Registry()
    {
        var registrations = new ClientConfigureContext();
        registrations.Configure(typeof(TextControl).Assembly, "BaseModel");
        registrations.Configure(typeof(ColorControl).Assembly, "Directory");
        IModelCodeResolver code = new AssemblyModelCodeResolver(Assemblies);
        return new WidgetRegistry([.. code.Widgets("BaseModel"), .. code.Widgets("Directory")],
            registrations.WidgetUis, registrations.FieldTypeUis);
    }

    /// <summary>The widget the registry picks for a field of an object, drawn with focus while the
    /// text is typed; returns it once the last frame is drawn.</summary>
    private IWidget Edit(WidgetRegistry registry, DbSession session, Guid objId, Guid fieldId, string typed, bool replace,
        bool keyByKey = false)
    {
        Assert.True(session.ModelCollection.TryGetById(fieldId, out FieldDefinition field));
        var (ui, data) = registry.For(field);
        var widget = ui.Create(new WidgetSetup { Session = session, Data = data, ObjIdOrNull = objId, FieldOrNull = field });
        void Frame(params InputEvent[] events)
        {
            foreach (var e in events)
                gui.InputSystem.Devices.Apply(e);
            gui.RunFrame(0.016, () => widget.Draw(gui, new WidgetDrawContext { Focus = true }));
        }
        Frame();
        Frame();
        // The caret to the end of what the field shows; replacing selects all of it.
        Frame(InputEvent.CreateKeyDown(Key.End));
        Frame(InputEvent.CreateKeyUp(Key.End));
        if (replace)
        {
            Frame(InputEvent.CreateKeyDown(Key.LeftShift), InputEvent.CreateKeyDown(Key.Home));
            Frame(InputEvent.CreateKeyUp(Key.Home), InputEvent.CreateKeyUp(Key.LeftShift));
        }
        // In one frame, as a paste arrives; typed key by key, each frame parses what the box holds so far.
        if (keyByKey)
            foreach (var key in typed)
                Frame(InputEvent.CreateText(key));
        else
            Frame(typed.Select(InputEvent.CreateText).ToArray());
        return widget;
    }

    /// <summary>Every field of the base and directory models is drawn by a widget the registry holds, not by the
    /// placeholder for one it lacks (the registry throws on a widget UI that no model declares).</summary>
    [Fact]
    public void EveryFieldOfTheModelsHasAWidgetThatDrawsIt()
    {
        var registry = Registry();
        var model = ModelCollection.Create([BaseModelPlugin.ReadModelDocument(), BaseModelTests.DirectoryModel()],
            new AssemblyModelCodeResolver(Assemblies));
        Assert.All(model.EntityDefinitions.SelectMany(x => x.GetAllFields()),
            field => Assert.NotEqual(Guid.Empty, registry.For(field).Ui.Declaration.Id));
    }

    /// <summary>A text field shows its stored value, and typing into it stores the new one.</summary>
    [Fact]
    public void ATextFieldShowsItsStoredValueAndTypingIntoItStoresTheNewOne()
    {
        using var environment = BaseModelDatabase.CreateDatabase([], TestModel.Folder(), modelCollection: CoreTests.BaseModel());
        using var session = new DbSession(environment);
        var setting = new Setting(session) { Key = "Pins.List" };

        var widget = Edit(Registry(), session, setting.ObjId, Setting.Fields.Key, "2", replace: false);

        Assert.IsType<TextControl>(widget);
        Assert.Equal("Pins.List2", session.GetObjFromGuid<Setting>(setting.ObjId)!.Value.Key);
    }

    /// <summary>A time field takes a time typed key by key.</summary>
    [Fact]
    public void ATimeFieldTakesATimeTypedKeyByKey()
    {
        using var environment = ObjectViewTests.Tasks();
        using var session = new DbSession(environment);
        var task = session.CreateObj(ObjectViewTests.Task);

        var widget = Edit(Registry(), session, task, ObjectViewTests.Due, "9:30", replace: true, keyByKey: true);

        Assert.IsType<TimeControl>(widget);
        Assert.Equal(new TimeOnly(9, 30), session.GetTimeFldValue(task, ObjectViewTests.Due));
    }

    /// <summary>An integer field's grid cell editor, entered with Tab, takes a number typed key by key past the 32-bit range that
    /// its 64-bit field holds.</summary>
    [Fact]
    public void AnIntegerCellTakesANumberPastThe32BitRange()
    {
        using var environment = BaseModelDatabase.CreateDatabase([], TestModel.Folder(), modelCollection: CoreTests.BaseModel());
        using var session = new DbSession(environment);
        var layout = new ObjectLayout(session).ObjId;
        Assert.True(session.ModelCollection.TryGetById(ObjectLayout.Fields.SortOrder, out FieldDefinition field));
        var editor = Registry().FieldTypeUi(field.FieldType).CreateCellEditor(session, layout, field)!;
        void Frame(params InputEvent[] events)
        {
            foreach (var e in events)
                gui.InputSystem.Devices.Apply(e);
            gui.RunFrame(0.016, () => editor.Draw(gui, new EditContext()));
        }

        Frame();
        Frame(InputEvent.CreateKeyDown(Key.Tab));
        Frame(InputEvent.CreateKeyUp(Key.Tab));
        Frame(InputEvent.CreateKeyDown(Key.End));
        Frame(InputEvent.CreateKeyUp(Key.End));
        foreach (var key in "5000000000")
            Frame(InputEvent.CreateText(key));

        Assert.Equal(5000000000, session.GetObjFromGuid<ObjectLayout>(layout)!.Value.SortOrder);
    }

    /// <summary>A colour typed key by key into a colour field's box is stored once it is whole, and none of the text
    /// typed before it is.</summary>
    [Fact]
    public void AColourTypedIntoAColourFieldIsStoredOnceItIsWhole()
    {
        var model = ModelCollection.Create([BaseModelPlugin.ReadModelDocument(), BaseModelTests.DirectoryModel()],
            new AssemblyModelCodeResolver(Assemblies));
        using var environment = BaseModelDatabase.CreateDatabase([], "", inMemory: true, modelCollection: model);
        using var session = new DbSession(environment);
        var project = session.CreateObj(Project.TypId);
        var registry = Registry();

        Assert.IsType<ColorControl>(Edit(registry, session, project, Project.Fields.Color, "#2E7D32", replace: true, keyByKey: true));
        Assert.Equal(0u, session.GetObjFromGuid<Project>(project)!.Value.Color);
        Edit(registry, session, project, Project.Fields.Color, "FF", replace: false, keyByKey: true);
        Assert.Equal(0x2E7D32FFu, session.GetObjFromGuid<Project>(project)!.Value.Color);
    }
}
