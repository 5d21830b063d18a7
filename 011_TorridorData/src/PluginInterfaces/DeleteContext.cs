using Torridor.Data.DatabaseLayer;

namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Gives a delete hook read-only access to the values committed before the delete.
/// </summary>
public readonly struct DeleteContext
{
  private readonly DbSession _session;
  private readonly Guid _objId;

  internal DeleteContext(DbSession session, Guid objId)
  {
    _session = session;
    _objId = objId;
  }

  /// <summary>Retrieve the last committed 'before' value of a field</summary>
  public ReadOnlySpan<byte> GetCommittedValue(Guid fldId) =>
    _session.GetCommittedFldValue(_objId, fldId);
  /// <summary>Retrieve the last committed 'before' value of a structural field</summary>
  public ReadOnlySpan<Guid> GetCommittedTargets(Guid fldId) =>
    _session.GetCommittedAsoValues(_objId, fldId);
}
