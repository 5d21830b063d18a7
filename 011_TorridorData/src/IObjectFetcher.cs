namespace Torridor.Data;

/// <summary>
/// Collects objects to be fetched.
/// </summary>
internal interface IObjectFetcher
{
    /// <summary>
    /// Marks an object to be fetched.
    /// </summary>
    void Request(Guid objId);
}
