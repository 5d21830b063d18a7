using System;
using System.Text.Json.Serialization;

namespace Torridor.Data.Model;

/// <summary>
/// An owned reference between two entities as it is loaded from the data store. A reference consists of two fields of
/// type <see cref="FieldType.MandatoryReference"/> or <see cref="FieldType.OptionalReference"/>. Usually, these fields are
/// also declared inverse to each other, but they do not have to be.
/// </summary>
internal sealed record ReferenceData {
    /// <summary>
    /// Gets the identifier of the reference.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Gets a value indicating whether the reference is owned by the server, and, thus, should only be schema-managed by the
    /// server.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool IsServerOwned { get; init; }

    /// <summary>
    /// Gets the reference fields from the source entity to the target entity.
    /// </summary>
    public required ReferenceFieldData Source { get; init; }

    /// <summary>
    /// Gets the reference fields from the target entity to the source entity.
    /// </summary>
    public required ReferenceFieldData Target { get; init; }
}
