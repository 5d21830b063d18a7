namespace Torridor.Data;

/// <summary>
/// Names several parts of the application share.
/// </summary>
internal static class Metadata
{
    /// <summary>
    /// The name under which the service user is known to the parts that share it.
    /// </summary>
    public const string ServiceUser = "ServiceUser";

    /// <summary>
    /// The name of the value holding the data version.
    /// </summary>
    public const string DataVersion = "DataVersion";

    /// <summary>
    /// The name of the value holding the identifier of the last commit.
    /// </summary>
    public const string LastCommitId = "LastCommitId";
}
