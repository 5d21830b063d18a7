using MessagePack;

namespace Torridor.Data.Model;

/// <summary>
/// One edit made to a model.
/// </summary>
[MessagePackObject]
internal struct ModelEdit
{
    /// <summary>
    /// The model the edit belongs to.
    /// </summary>
    [Key(0)]
    public string ModelKey;

    /// <summary>
    /// Keys are positional in MessagePack, so new fields must take new numbers and old ones must
    /// not be renumbered.
    /// </summary>
    [Key(1)]
    public ModelEditKind Kind;

    /// <summary>
    /// The entity, field, or reference this edit concerns, per <see cref="Kind" />.
    /// </summary>
    [Key(2)]
    public Guid TargetId;

    /// <summary>
    /// The edit's data as text, read according to Kind.
    /// </summary>
    [Key(3)]
    public string Payload;
}
