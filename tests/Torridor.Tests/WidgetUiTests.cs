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
    internal static WidgetRegistry Registry() => Registry(out _);

    private static WidgetRegistry Registry(out ClientConfigureContext registrations)
    {
        registrations = new();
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
        // In one frame, as a paste arrives: the colour box shows each value it parses anew. Typed key by
        // key, each frame parses what the box holds so far.
        if (keyByKey)
            foreach (var key in typed)
                Frame(InputEvent.CreateText(key));
        else
            Frame(typed.Select(InputEvent.CreateText).ToArray());
        return widget;
    }

    [Fact]
    public void Every_registered_widget_ui_has_its_declaration_and_every_field_type_its_default_widget()
    {
        // The registry throws on a widget UI that no model declares.
        var registry = Registry(out var registrations);
        Assert.Equal(30, registry.All.Count());
        Assert.Equal(19, registrations.FieldTypeUis.Count);
        // A default widget no model declares resolves to the unavailable placeholder, of no id.
        Assert.All(registrations.FieldTypeUis, x => Assert.NotEqual(Guid.Empty, registry.Get(x.DefaultWidget).Declaration.Id));
    }

    [Fact]
    public void A_text_field_shows_its_stored_value_and_typing_into_it_stores_the_new_one()
    {
        using var environment = BaseModelDatabase.CreateDatabase([], TestModel.Folder(), modelCollection: CoreTests.BaseModel());
        using var session = new DbSession(environment);
        var setting = new Setting(session) { Key = "Pins.List" };

        var widget = Edit(Registry(), session, setting.ObjId, Setting.Fields.Key, "2", replace: false);

        Assert.IsType<TextControl>(widget);
        Assert.Equal("Pins.List2", session.GetObjFromGuid<Setting>(setting.ObjId)!.Value.Key);
    }

    [Fact]
    public void A_time_field_takes_a_time_typed_key_by_key()
    {
        using var environment = ObjectViewTests.Tasks();
        using var session = new DbSession(environment);
        var task = session.CreateObj(ObjectViewTests.Task);

        var widget = Edit(Registry(), session, task, ObjectViewTests.Due, "9:30", replace: true, keyByKey: true);

        Assert.IsType<TimeControl>(widget);
        Assert.Equal(new TimeOnly(9, 30), session.GetTimeFldValue(task, ObjectViewTests.Due));
    }

    [Fact]
    public void A_colour_typed_as_hex_is_stored_in_the_colour_field()
    {
        var resolver = new AssemblyModelCodeResolver(Assemblies);
        using var stream = typeof(DirectoryModelPlugin).Assembly.GetManifestResourceStream("directoryModel.json")!;
        var directory = ModelJson.DeserializeModel(new StreamReader(stream).ReadToEnd()).Model!;
        using var environment = BaseModelDatabase.CreateDatabase([], TestModel.Folder(),
            modelCollection: ModelCollection.Create([BaseModelPlugin.ReadModelDocument(), directory], resolver),
            fieldTypeResolver: resolver, meta: true);
        using var session = new DbSession(environment);
        var project = new Project(session) { Name = "Shed" };

        var widget = Edit(Registry(), session, project.ObjId, Project.Fields.Color, "#FF3366CC", replace: true);

        Assert.IsType<ColorControl>(widget);
        Assert.Equal(0xFF3366CCu, session.GetObjFromGuid<Project>(project.ObjId)!.Value.Color);
        Assert.Equal(new PgColor4B(0x33, 0x66, 0xCC, 0xFF), (PgColor4B)ColorControl.Swatch(0xFF3366CCu));
    }
}
