namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// What a change log entry records.
/// </summary>
internal enum ChangeKind : byte
{
    /// <summary>
    /// Stored as a byte, so new kinds are only ever appended and existing values keep their
    /// meaning.
    /// </summary>
    ObjCreated,
    ObjDeleted,
    FldChanged,
    AsoAdded,
    AsoRemoved,

    // Other names callers give the same kinds.
    Created = ObjCreated,
    Born = ObjCreated,
    Creation = ObjCreated,
    Deletion = ObjDeleted,
    MultiValueFieldElementAdd = AsoAdded,
    MultiValueFieldElementRemove = AsoRemoved,
}
