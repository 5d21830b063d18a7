namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// What a read returned, where a missing object is a normal answer rather than a failure.
/// </summary>
internal enum ResultCode
{
    /// <summary>
    /// Success is zero and so the default.
    /// </summary>
    Success,
    NotFound
}
