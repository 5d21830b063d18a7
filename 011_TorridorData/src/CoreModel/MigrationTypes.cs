using System.Text.Json;

namespace Torridor.Data.CoreModel;

/// <summary>A model whose seeding raised its version: its migrations after the old version up to the new one are due.</summary>
internal readonly record struct PendingMigration(string ModelKey, int FromVersion, int ToVersion);

/// <summary>One migration file: the defaults it sets, published as one model version.</summary>
internal sealed record MigrationStep(int Version, IReadOnlyList<FieldDefault> SetDefaults);

/// <summary>The value a migration gives a field that has none, as it stands in the file's JSON.</summary>
internal readonly record struct FieldDefault(Guid FieldId, JsonElement Value);
