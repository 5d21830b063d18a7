using System.Text.Json;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// A shape over one wire type; reading coerces every malformation back to the type's own
/// default, so a reader never treats anything it sees as broken.  The schema, serialized
/// once, lets the client safeguard without knowing the type.
/// </summary>
internal sealed class TypedJsonShape : IJsonShape
{
    private readonly System.Text.Json.Nodes.JsonObject _schema;

    public TypedJsonShape(Type type, JsonSerializerOptions options)
    {
        Type = type;
        Options = options;
        // The schema is built once per shape and reused for every Read.
        _schema = JsonSchemas.For(Type, Options);
    }

    public Type Type { get; }

    public JsonSerializerOptions Options { get; }

    /// <summary>
    /// JSON the type cannot be read from is refused with the deserializer's message; JSON it can
    /// is checked against the schema for what it lacks.
    /// </summary>
    public string? Read(string json)
        => SafeJson.Deserialize(json, Type, Options).Error
           ?? JsonSchemas.Missing(_schema, SafeJson.Parse(json).Value);
}
