namespace Torridor.Data.Model;

/// <summary>
/// What kind of change a <see cref="ModelEdit" /> is.
/// </summary>
internal enum ModelEditKind : byte
{
    /// <summary>
    /// Stored as a byte, so existing members keep their order and new kinds are added at the end.
    /// </summary>
    UpdateEntity, AddEntity, RemoveEntity,
    UpdateField, AddField, RemoveField,
    UpdateReference, AddReference, RemoveReference,
    UpdateModel,

    /// <summary>
    /// A user picked their own name for the entity, field or reference <see cref="ModelEdit.TargetId" /> names.
    /// </summary>
    SetLabel
}
