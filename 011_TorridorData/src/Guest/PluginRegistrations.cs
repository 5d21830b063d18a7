/*
 * Defines the MessagePack shapes passed between the host and a plugin guest. These are the tenant
 * input of plugins and model documents, what each plugin registered, an rpc result with the object
 * ids it names, and a field type declaration that carries a FieldTypeDefinition without its
 * factory. GuestCallRoots supplies formatters for the array and list types these calls use. A
 * module initializer registers it with SourceGeneratedFormatterFactory when the module loads.
 */
using MessagePack;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Data.Guest {
    /// <summary>The input handed to the loader.</summary>
    [MessagePackObject]
    internal sealed class TenantInput {
        /// <summary>
        /// The integer Key values fix how each member is laid out when serialized, so host and
        /// guest must use the same numbers. The empty-array defaults keep members that are not set
        /// from being null.
        /// </summary>
        [Key(0)] public TenantPlugin[] Plugins { get; init; } = [];
        [Key(1)] public string[] ModelDocuments { get; init; } = [];
    }

    /// <summary>One plugin by key, with its images.</summary>
    [MessagePackObject]
    internal sealed class TenantPlugin {
        [Key(0)] public required string Key { get; init; }
        [Key(1)] public byte[][] Images { get; init; } = [];
    }

    /// <summary>What one plugin registered.</summary>
    [MessagePackObject]
    internal sealed class PluginRegistrations {
        [Key(0)] public required string Key { get; init; }
        [Key(1)] public string[] SaveActions { get; init; } = [];
        [Key(2)] public Guid[] DeleteActionTypes { get; init; } = [];
        [Key(3)] public string[] Validators { get; init; } = [];
        [Key(4)] public string[] TestDataGenerators { get; init; } = [];
        [Key(5)] public string[] RpcReads { get; init; } = [];
        [Key(6)] public FieldTypeDeclaration[] FieldTypes { get; init; } = [];
        [Key(7)] public WidgetDeclaration[] Widgets { get; init; } = [];
        [Key(8)] public RouteDeclaration[] Routes { get; init; } = [];
        [Key(9)] public SettingDeclaration[] Settings { get; init; } = [];
        [Key(10)] public CommandDeclaration[] Commands { get; init; } = [];
        /// <summary>
        /// Problems alone has a setter instead of init, so it can be filled in after the object is
        /// built.
        /// </summary>
        [Key(11)] public string[] Problems { get; set; } = [];
    }

    /// <summary>One rpc plugin method's result and the objects it names.</summary>
    [MessagePackObject]
    internal sealed class GuestRpcResult {
        [Key(0)] public byte[] Result { get; init; } = [];
        [Key(1)] public Guid[] Objects { get; init; } = [];
    }

    /// <summary>The declaration form of <see cref="FieldTypeDefinition"/>, minus what can not leave a plugin.</summary>
    [MessagePackObject]
    internal sealed class FieldTypeDeclaration {
        [Key(0)] public required string Key { get; init; }
        [Key(1)] public string Name { get; init; }
        [Key(2)] public string Icon { get; init; }
        [Key(3)] public int SizeInBytes { get; init; }
        [Key(4)] public bool SupportsSorting { get; init; }
        [Key(5)] public string Description { get; init; }

        /// <summary>
        /// Copies every member of the definition except Create, the IFieldType factory, which
        /// ToDefinition takes again as an argument on the guest side.
        /// </summary>
        public static FieldTypeDeclaration From(FieldTypeDefinition definition) =>
            new() { Key = definition.Key, Name = definition.Name, Icon = definition.Icon, SizeInBytes = definition.SizeInBytes, SupportsSorting = definition.SupportsSorting, Description = definition.Description };

        /// <summary>Rebuilds the definition, whose <see cref="IFieldType"/> only the plugin in this guest can supply.</summary>
        public FieldTypeDefinition ToDefinition(Func<string, IFieldType> create) =>
            new() { Key = Key, Name = Name, Icon = Icon, SizeInBytes = SizeInBytes, SupportsSorting = SupportsSorting, Description = Description, Create = create };
    }

    /// <summary>The formatters of the shapes guest calls exchange, registered with the source generated formatter factory at
    /// module load.</summary>
    [MessagePackSerializable<PluginRegistrations[]>]
    internal sealed class GuestCallRoots : MessagePackFormatterFactory {
        public static readonly GuestCallRoots Instance = new();

        /// <summary>
        /// Answers only the five collection types registered in RegisterMessagePackRoots and
        /// returns null for any other type. Adding a type needs both a branch here and a matching
        /// RegisterHarvested call.
        /// </summary>
        public override object CreateFormatter<TWriteBuffer, TReadBuffer>(Type type) =>
            type == typeof(byte[][]) ? new MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, byte[]>() :
            type == typeof(List<byte[]>) ? new MessagePack.Formatters.ListFormatter<TWriteBuffer, TReadBuffer, byte[]>() :
            type == typeof(List<ValidationMessage>) ? new MessagePack.Formatters.ListFormatter<TWriteBuffer, TReadBuffer, ValidationMessage>() :
            type == typeof(PluginRegistrations[]) ? new MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, PluginRegistrations>() :
            type == typeof(string[]) ? new MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, string>() :
            null;
        /// <summary>
        /// The non-generic overload returns null for every type.
        /// </summary>
        public override object CreateFormatter(Type writeBufferType, Type readBufferType, Type valueType) => null;

        /// <summary>Hands the formatters above to the factory the source generated lookups consult, at module load.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterMessagePackRoots() {
            // ModuleInitializer runs this once when the module loads, so these registrations are
            // in place before code in this assembly serializes a guest call.
            SourceGeneratedFormatterFactory.Instance.RegisterHarvested<byte[][]>(Instance);
            SourceGeneratedFormatterFactory.Instance.RegisterHarvested<List<byte[]>>(Instance);
            SourceGeneratedFormatterFactory.Instance.RegisterHarvested<List<ValidationMessage>>(Instance);
            SourceGeneratedFormatterFactory.Instance.RegisterHarvested<PluginRegistrations[]>(Instance);
            SourceGeneratedFormatterFactory.Instance.RegisterHarvested<string[]>(Instance);
        }
    }
}
