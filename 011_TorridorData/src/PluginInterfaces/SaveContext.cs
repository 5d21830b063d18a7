using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Gives a save hook the object's state within the current transaction.
/// </summary>
public readonly struct SaveContext
{
  private readonly DbSession _session;
  private readonly Guid _objId;

  internal SaveContext(DbSession session, Guid objId, bool isNew)
  {
    _session = session;
    _objId = objId;
    // True only when this save creates the object, in which case it has no earlier committed
    // values.
    IsNew = isNew;
  }

  /// <summary>Whether this is a save that will create the object</summary>
  public bool IsNew { get; }
  /// <summary>Test if a field is currently changed by this transaction</summary>
  public bool IsChanged(Guid fldId) => _session.IsChanged(_objId, fldId);
  /// <summary>Retrieve the last committed value of a field</summary>
  public ReadOnlySpan<byte> GetCommittedValue(Guid fldId) =>
    _session.GetCommittedFldValue(_objId, fldId);
}
