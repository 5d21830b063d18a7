/*
 * Immutable records describing a serialized model: its name, key and version, the entity, field
 * and tree definitions it declares, keys of models it imports, references, and localized labels.
 * Collections start as empty arrays, so a record built without them holds usable empty arrays
 * instead of default ImmutableArray values.
 */
#nullable enable

using Torridor.Diagnostics;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Torridor.Data.Model;

internal sealed record ModelData
{
    public required string Name { get; init; }
    public required string Key { get; init; }
    /// <summary>
    /// Not required, so it stays zero when omitted.
    /// </summary>
    public int Version { get; init; }
    public ImmutableArray<EntityData> TypeDefinitions { get; init; } = [];
    public ImmutableArray<FieldData> FieldDefinitions { get; init; } = [];
    public ImmutableArray<TreeData> Trees { get; init; } = [];
    /// <summary>
    /// Other models are referred to only by their key strings.
    /// </summary>
    public ImmutableArray<string> ImportedModelKeys { get; init; } = [];
    public ImmutableArray<ReferenceData> References { get; init; } = [];
    public ImmutableArray<LabelData> Labels { get; init; } = [];
}

internal sealed record LabelData
{
    public required string Language { get; init; }
    public required string Key { get; init; }
    public string? Text { get; init; }
}

internal sealed record TreeData 
{
    public required Guid Id { get; init; }
    public required string Key { get; init; }
    public required string Name { get; init; }
    public required ModelItemRef<EntityDefinition> RootEntityRef { get; init; }
    /// <summary>
    /// Typed refs to ReferenceField items; empty when none are given.
    /// </summary>
    public ImmutableArray<ModelItemRef<ReferenceField>> References { get; init; } = [];
}
