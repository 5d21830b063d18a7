/*
 * A button record holding optional command text and entity type id, plus a fresh per-instance id
 * kept out of JSON.
 */
using Torridor.Data;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;

namespace Torridor.BaseModel.Widgets;

internal sealed record ActionButton( String? Command, Guid? CreateType )
{
  [System.Text.Json.Serialization.JsonIgnore]
  public Guid Id { get; } = Guid.NewGuid();
  /// <summary>
  /// Redeclared so the positional value carries the attribute.
  /// </summary>
  [EntityType]
  public Guid? CreateType { get; init; } = CreateType;
}
