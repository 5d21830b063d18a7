namespace Torridor.Data.PluginInterfaces;

/// <summary>
/// Whose access a <see cref="DatabaseLayer.DbSession" /> uses.
/// </summary>
public enum SessionAccess
{
    /// <summary>
    /// Caller uses the calling person's access rights; System uses full access.
    /// </summary>
    Caller,
    System
}
