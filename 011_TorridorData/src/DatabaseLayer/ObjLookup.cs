namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// A lookup that names what it found — or nothing at all, and says why through its presence:
/// missing when there is no such object, deleted when there is one but its delete has committed.
/// </summary>
public readonly record struct ObjLookup<T>(ObjPresence Presence, T Value);
