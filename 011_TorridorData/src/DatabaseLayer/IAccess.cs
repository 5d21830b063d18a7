namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// Access checks.
/// </summary>
public interface IAccess
{
    /// <summary>
    /// The caller's tier on one object.
    /// </summary>
    AccessLevel Level(Guid objId);
    FieldAccess Field(Guid objId, Guid fieldId);
    /// <summary>
    /// Whether the caller may create objects of this type.
    /// </summary>
    bool CanCreate(Guid typId);

    /// <summary>
    /// What scope search starts from: every object, or the one set worth scanning. See
    /// <see cref="ReadableIds"/>.
    /// </summary>
    ReadableIds Readable(Guid typId);

    /// <summary>
    /// Whether this caller sees the history panel for this object: read access or above.
    /// </summary>
    bool ShowsHistory(Guid objId) => Level(objId) >= AccessLevel.Read;
}

/// <summary>
/// Search scope. Null <see cref="Ids"/> is the open case — every object may be searched.
/// Non-null is the narrowed case: only these objects.
/// </summary>
public sealed class ReadableIds(IReadOnlySet<Guid>? ids)
{
    /// <summary>
    /// Null means unrestricted; an empty set means nothing may be searched.
    /// </summary>
    public IReadOnlySet<Guid>? Ids { get; } = ids;
    /// <summary>
    /// Shared instance for the open case, so callers need not allocate one.
    /// </summary>
    public static readonly ReadableIds EveryObject = new(null);
}
