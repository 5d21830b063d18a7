using System.Collections.Immutable;

namespace Torridor.Data.Model;

/// <summary>
/// A named field of one entity type, referencing other entities or holding one scalar value.
/// </summary>
public interface IField : IModelItem, IHasId, ILabeled
{
    /// <summary>
    /// The field's key qualified by its model and entity.
    /// </summary>
    string FullKey { get; }

    /// <summary>
    /// The entity type the field is declared on.
    /// </summary>
    EntityDefinition OwningEntity { get; }

    /// <summary>
    /// Model containing the owning entity.
    /// </summary>
    Model Model { get; }

    /// <summary>
    /// The icon shown for the field's type, or null.
    /// </summary>
    string? TypeIconName { get; }

    /// <summary>
    /// Whether the field is laid out apart from the rest of the entity's form.
    /// </summary>
    bool IsSeparatelyControlled { get; }

    /// <summary>
    /// Null when the field uses the control its type gives.
    /// </summary>
    ControlInfo? ControlOverride { get; }
}
