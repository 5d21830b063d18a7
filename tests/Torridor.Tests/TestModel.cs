/*
 * Builds a small test model for opening real databases: TestPlugin registers a UTF-16 text field
 * type under the key "Text", and Collection defines Project and Task entities, an indexed Title on
 * Task, and a reference with Project.Tasks on one side and Task.Project on the other. Open creates
 * a database from Setup and Collection in a folder from Folder. The Text helpers encode and decode
 * UTF-16, which is the byte format TestTextField reads.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Tests;

/// <summary>The tests' own text field type: UTF-16 text, ordered ordinally.</summary>
internal sealed class TestTextField : IFieldType
{
    /// <summary>
    /// Writes nothing to the builder.
    /// </summary>
    public void GenerateProperty(SourceBuilder builder, string propertyName, bool readOnly) { }
    /// <summary>
    /// Reinterprets the bytes as chars in the machine's byte order. An odd trailing byte is dropped
    /// by the cast.
    /// </summary>
    public string ConvertToString(ReadOnlySpan<byte> value) => new(MemoryMarshal.Cast<byte, char>(value));
    public void WriteJson(Utf8JsonWriter writer, ReadOnlySpan<byte> value, ModelCollection model) => writer.WriteStringValue(ConvertToString(value));
    /// <summary>
    /// A JSON null yields an empty byte array.
    /// </summary>
    public byte[] ReadJson(JsonElement value, ModelCollection model) => Encoding.Unicode.GetBytes(value.GetString() ?? "");
    /// <summary>
    /// Ordinal comparison, so "B" sorts before "a" because 0x42 is less than 0x61.
    /// </summary>
    public int Compare(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b) => string.CompareOrdinal(ConvertToString(a), ConvertToString(b));
}

public sealed class TestPlugin : ISharedPlugin
{
    /// <summary>
    /// The key "Text" is the one the Title field's FieldTypeInfo refers to. Create ignores its
    /// argument and returns a new TestTextField each time.
    /// </summary>
    public void Configure(SharedConfigureContext ctx) =>
        ctx.RegisterFieldType(new FieldTypeDefinition { Key = "Text", SupportsSorting = true, Create = _ => new TestTextField() });
}

/// <summary>
/// A small model of the tests' own: projects holding tasks, each with a title, in databases
/// under a temporary folder.
/// </summary>
internal static class TestModel
{
    /// <summary>
    /// Fixed ids, shared by the model definition below and by tests that look up types and fields
    /// by id.
    /// </summary>
    public static readonly Guid ProjectType = new("a0000000-0000-0000-0000-000000000001");
    public static readonly Guid TaskType = new("a0000000-0000-0000-0000-000000000002");
    public static readonly Guid Title = new("a0000000-0000-0000-0000-000000000003");
    public static readonly Guid Tasks = new("a0000000-0000-0000-0000-000000000004");
    public static readonly Guid TaskProject = new("a0000000-0000-0000-0000-000000000005");
    public static readonly Guid ServiceUser = new("a0000000-0000-0000-0000-0000000000ff");

    /// <summary>
    /// Refers to an entity of the model whose key is "Test".
    /// </summary>
    private static ModelItemRef<EntityDefinition> Entity(string key) => ModelItemRef<EntityDefinition>.Create("Test", key);

    public static ModelCollection Collection() => ModelCollection.Create([new ModelData
    {
        Name = "Test", Key = "Test", Version = 1,
        TypeDefinitions =
        [
            new EntityData { Id = ProjectType, Name = "Project", Key = "Project" },
            new EntityData { Id = TaskType, Name = "Task", Key = "Task", DisplayNameFieldRef = new("Test::Task.Test::Title") },
        ],
        FieldDefinitions =
        [
            new FieldData
            {
                Id = Title, Name = "Title", Key = "Title", OwningEntityRef = Entity("Task"), IsIndexed = true,
                FieldTypeInfo = new FieldTypeInfo { Ref = ModelItemRef<FieldType>.Create("Test", "Text"), Data = "null" },
            },
        ],
        References =
        [
            new ReferenceData
            {
                Id = new("a0000000-0000-0000-0000-000000000006"),
                Source = new ReferenceFieldData { Id = Tasks, Name = "Tasks", Key = "Tasks", EntityRef = Entity("Project"), RefType = RefType.Multiple, IsPartOfObject = true },
                Target = new ReferenceFieldData { Id = TaskProject, Name = "Project", Key = "Project", EntityRef = Entity("Task"), RefType = RefType.SingleOptional, IsPartOfObject = false },
            },
        ],
    }], new ModelAssembly("Test", typeof(TestPlugin).Assembly));

    /// <summary>
    /// There are no model files or migrations, and the data version starts at 1.
    /// </summary>
    public static DbEnvironmentSetup Setup() => new()
    {
        ModelFilePaths = [],
        FieldTypeAssembly = new ModelAssembly("Test", typeof(TestPlugin).Assembly),
        CreateSeedData = _ => ServiceUser,
        FirstDataVersion = 1,
        DataMigrations = [],
    };

    /// <summary>
    /// fresh is passed straight on as overrideExisting.
    /// </summary>
    public static DbEnvironment Open(string folder, bool fresh = true) =>
        DbEnvironment.CreateDatabase(Setup(), folder, overrideExisting: fresh, modelCollection: Collection());

    /// <summary>
    /// Each call gives a new path, because the Guid is written as 32 hex digits with no hyphens.
    /// The folder itself is not created here.
    /// </summary>
    public static string Folder() => Path.Combine(Path.GetTempPath(), $"torridor-test-{Guid.NewGuid():N}");

    /// <summary>
    /// Encoding.Unicode is UTF-16 little-endian, the same bytes TestTextField reads.
    /// </summary>
    public static byte[] Text(string text) => Encoding.Unicode.GetBytes(text);

    public static string Text(ReadOnlySpan<byte> value) => Encoding.Unicode.GetString(value);
}
