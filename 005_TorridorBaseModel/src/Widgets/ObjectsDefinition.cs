/*
 * An object query paired with an optional kind, view and title, with each JSON name pinned so
 * renaming a property leaves the serialized form unchanged.
 */
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using System.Text.Json.Serialization;

namespace Torridor.BaseModel.Widgets;

internal sealed record ObjectsDefinition(
  [property: JsonPropertyName( "Query" )] ObjectQuery Query,
  [property: JsonPropertyName( "Kind" )] [property: ValueOf( "BaseModel::View.BaseModel::Kind" )]
  Guid? Kind,
  [property: JsonPropertyName( "View" )] Guid? View,
  [property: JsonPropertyName( "Title" )] string? Title = null );
