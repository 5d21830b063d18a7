using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Data;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Ui;

/// <summary>
/// Bundles all client-side UI meta data for a specific type of game object: name, icon, read-only data fields,
/// interactable editors, etc.
/// </summary>
/// <remarks>
/// Only ever used client-side. Entity-exclusive information used server-side is accessible via <see
/// cref="EntityApi{T}"/> to keep the distance in the UI meta-data library alive. A wrapping Api class containing both
/// this and then there should never be a constructor which targets both.
/// </remarks>
/// <example>Examples: Worker, Room, JobType, Item</example>
/// <remarks>Any <see cref="EntityUi{T}"/> type is instantiated once.</remarks>
public abstract class EntityUi
{
  /// <summary>
  /// Identifies the entity type this UI describes.
  /// </summary>
  internal abstract Guid TypId { get; }
  internal abstract IRoute? OpenRouteOf(RootEntity obj);
  internal abstract bool DrawIconOf(Gui gui, RootEntity obj, float size);

  /// <summary>
  /// Default is no flows, meaning the type offers no creation UI.
  /// </summary>
  public virtual CreationFlow[] CreationFlows() => [];
}

public abstract class EntityUi<T> : EntityUi
  where T : struct, ITransactionObject
{
  /// <summary>
  /// Resolves the typed object from the entity's own session; OrThrow throws if the object cannot
  /// be found.
  /// </summary>
  internal sealed override Guid TypId => T.TypId;

  internal sealed override IRoute? OpenRouteOf(RootEntity obj) =>
    OpenRoute(obj.DbSession.GetObjFromGuid<T>(obj.ObjId).OrThrow());

  /// <summary>
  /// Same lookup as OpenRouteOf, so a missing object throws instead of drawing nothing.
  /// </summary>
  internal sealed override bool DrawIconOf(Gui gui, RootEntity obj, float size) =>
    DrawIcon(gui, obj.DbSession.GetObjFromGuid<T>(obj.ObjId).OrThrow(), size);

  /// <summary>Provides the route that can open the most appropriate view of this object.</summary>
  public virtual IRoute? OpenRoute(T obj) => null;

  /// <summary>Render the concept icon of this object, returns whether an icon was drawn at all.</summary>
  public virtual bool DrawIcon(Gui gui, T obj, float size) => false;
}
