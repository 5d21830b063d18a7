using System;
using System.Text.Json.Serialization;

namespace Torridor.Data.Model;

/// <summary>
/// An owned entity data as it is loaded from the data store.
/// </summary>
internal sealed record EntityData {
    /// <summary>
    /// Gets the identifier of the entity.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Gets the name of the entity.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the key of the entity.
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    /// Gets the icon of the entity.
    /// </summary>
    public string? Icon { get; init; }

    /// <summary>
    /// Gets the reference to the parent entity, if any.
    /// </summary>
    public ModelItemRef<EntityDefinition>? ParentRef { get; init; }

    /// <summary>
    /// Gets the reference to the field holding the display name, if any.
    /// </summary>
    public ModelItemRef<FieldDefinition>? DisplayNameFieldRef { get; init; }

    /// <summary>
    /// Gets the reference to the field holding the primary name, if any.
    /// </summary>
    public ModelItemRef<FieldDefinition>? PrimaryNameFieldRef { get; init; }

    /// <summary>
    /// Gets the reference to the identity field, if any.
    /// </summary>
    public ModelItemRef<FieldDefinition>? IdentityFieldRef { get; init; }

    /// <summary>
    /// Gets the reference to the status field, if any.
    /// </summary>
    public ModelItemRef<FieldDefinition>? StatusFieldRef { get; init; }

    /// <summary>
    /// Gets a value indicating whether the entity is abstract, meaning that it cannot be instantiated but only sub classed.
    /// </summary>
    public bool IsAbstract { get; init; }

    /// <summary>
    /// Gets a value indicating whether the entity is owned by the server, and, thus, should only be schema-managed by the
    /// server.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IsServerOwned { get; init; }

    /// <summary>
    /// Gets a value indicating whether the entity is an input entity, meaning that command logic can assume that its field
    /// values are present and valid.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IsInput { get; init; }
}
