using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.Widgets;

/// <summary>
/// A dashboard counter: the number of objects of an entity type that satisfy its criteria.
/// </summary>
internal class CounterDefinition
{
  public string Name = "Counter";
  [EntityType] public Guid EntityId;

  /// <summary>
  /// The criteria are read against the entity type EntityId names, so changing that type can leave
  /// them pointing at fields that no longer apply.
  /// </summary>
  [CriteriaOf( nameof( EntityId ) )] public List<ISearchCriterion> Criteria = new();
}
