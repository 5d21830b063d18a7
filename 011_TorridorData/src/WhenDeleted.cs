namespace Torridor.Data;

/// <summary>
/// What happens to an entity's references when the entity is deleted.
/// </summary>
public enum WhenDeleted
{
    /// <summary>
    /// The enum's default is Unlink, so a field given no choice leaves its targets alone.
    /// </summary>
    Unlink,
    DeleteTargets,

    /// <summary>
    /// The deletion fails while the field references any other entity.
    /// </summary>
    Restrict
}
