namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// Whether a person may know an object exists.
/// </summary>
public enum ObjPresence
{
    /// <summary>The object exists, but the person has no access to it.</summary>
    NoAccess,

    /// <summary>
    /// The object does not exist.
    /// </summary>
    NotFound,

    /// <summary>
    /// Not enough of the object is known yet to be sure.
    /// </summary>
    Loading,

    /// <summary>
    /// Only Found allows the object to be read; NoAccess and NotFound are kept apart so the caller
    /// can tell them apart.
    /// </summary>
    Found,

    // Other names callers give the same four answers.
    Present = Found, OBJ_LOADED = Found, Exists = Found, Normal = Found, Alive = Found, Created = Found,
    Missing = NotFound, OBJ_NONE = NotFound, NotPresent = NotFound, None = NotFound, Tombstone = NotFound,
    NotAllowed = NoAccess, OBJ_NOACCESS = NoAccess, NotVisible = NoAccess, Hidden = NoAccess, Forbidden = NoAccess,
    IllegalReference = NoAccess, Temporary = NoAccess,
    Pending = Loading, Recompacting = Loading,
}
