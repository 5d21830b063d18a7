namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// One caller's access to one object: its <b>tier</b> plus the field-level
/// exceptions beside it.
/// </summary>
public readonly record struct ObjAccess(AccessLevel Level, FieldLevel[]? Fields = null)
{
    /// <summary>
    /// Relies on AccessLevel being ordered from least to most access.
    /// </summary>
    public bool Can(AccessLevel level) => Level >= level;

    /// <summary>
    /// What this caller gets on one field of this object.
    ///
    /// With no access at all the answer is None for every field. Otherwise
    /// an exception naming the field governs, else the tier decides.
    ///
    /// The field id <c>Guid.Empty</c> asks the same question of the object
    /// itself: no named field's exception matches it, so it falls out as the
    /// tier's word.
    /// </summary>
    public FieldAccess Field(Guid fieldId)
    {
        // No access overrides any field exception, so an exception granting more cannot leak
        // through.
        if (Level == AccessLevel.None) return FieldAccess.None;
        // First matching exception wins; a null array means the tier alone decides.
        foreach (var f in Fields ?? [])
            if (f.FieldId == fieldId) return f.Access;
        // Guid.Empty and unnamed fields land here.
        return Follow(Level);
    }

    /// <summary>
    /// The ceiling a tier puts on a field no exception names: edit and above
    /// read through, read stops there, none reads nothing at all.
    /// </summary>
    public static FieldAccess Follow(AccessLevel level) => level switch
    {
        AccessLevel.None => FieldAccess.None,
        AccessLevel.Read => FieldAccess.Read,
        _                => FieldAccess.Edit,
    };
}
