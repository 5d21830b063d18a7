namespace Torridor.Data.Model;

/// <summary>
/// A model item that has a <see cref="Key" />.
/// </summary>
/// <seealso cref="IHasId" />
public interface IModelItem
{
    /// <summary>
    /// A string that is unique within its context.
    /// </summary>
    string Key { get; }
}
