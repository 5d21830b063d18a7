namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// Something that carries an object identifier.
/// </summary>
public interface IWithObjId
{
    /// <summary>
    /// Read-only here; ITransactionObject has its own settable identifier.
    /// </summary>
    Guid ObjId { get; }
}
