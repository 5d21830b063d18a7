using Torridor.Data.PluginInterfaces;
using System;
using System.Text.Json.Serialization;

namespace Torridor.Data.Model;

/// <summary>
/// An owned field data as it is loaded from the data store.
/// </summary>
internal sealed record FieldData {
    /// <summary>
    /// Gets the identifier of the field.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Gets the name of the field.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the key of the field.
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    /// Gets the reference to the entity owning this field.
    /// </summary>
    public required ModelItemRef<EntityDefinition> OwningEntityRef { get; init; }

    /// <summary>
    /// Gets a value indicating whether the field is mandatory, meaning that its value must neither be null, nor empty, nor
    /// whitespace-only.
    /// </summary>
    public bool IsMandatory { get; init; }

    /// <summary>
    /// Gets a value indicating whether the field is indexed, meaning filtering on it performs better.
    /// </summary>
    public bool IsIndexed { get; init; }

    /// <summary>
    /// Gets a value indicating whether the field is service-managed, meaning that it may not be changed other than by one
    /// of the services.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IsReadOnly { get; init; }

    /// <summary>
    /// Gets a value indicating whether the field is owned by the server, and, thus, should only be schema-managed by the
    /// server.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IsServerOwned { get; init; }

    /// <summary>
    /// Gets a value indicating whether the field is not controlled by a field of the entity model.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IsSeparatelyControlled { get; init; }

    /// <summary>
    /// Gets the type of the field.
    /// </summary>
    public required FieldTypeInfo FieldTypeInfo { get; init; }

    /// <summary>
    /// Gets the icon of the field.
    /// </summary>
    public string? Icon { get; init; }

    /// <summary>
    /// Gets the default control of the field.
    /// </summary>
    public ControlInfo? DefaultControl { get; init; }

    /// <summary>
    /// Gets a reference to a computation plug-in. If specified, the value of this field may not be modified other than by
    /// this plug-in.
    /// </summary>
    public ClassReference<IComputedField>? Computed { get; init; }
}
