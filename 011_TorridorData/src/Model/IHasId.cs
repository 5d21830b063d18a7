namespace Torridor.Data.Model;

/// <summary>
/// A model item with an identifier.
/// </summary>
public interface IHasId
{
    /// <summary>
    /// An identifier unique within the model.
    /// </summary>
    Guid Id { get; }
}
