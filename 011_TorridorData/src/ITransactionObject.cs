using Torridor.Data.DatabaseLayer;

namespace Torridor.Data;

/// <summary>
/// A generated struct over an object of one entity type, with a name to show for it.
/// </summary>
public interface ITransactionObject : IWithObjId
{
    /// <summary>
    /// Static abstract, so generic code can get an entity type's identifier from the struct type
    /// alone.
    /// </summary>
    static abstract Guid TypId { get; }

    /// <summary>
    /// The session and identifier are settable, so one struct can be pointed at another object or
    /// session.
    /// </summary>
    DbSession DbSession { get; set; }

    new Guid ObjId { get; set; }

    string DisplayName { get; }
}
