namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// A lookup that names what it found — or nothing at all, and says why through its presence:
/// missing when there is no such object, deleted when there is one but its delete has committed.
/// </summary>
public readonly record struct ObjLookup<T>(ObjPresence Presence, T Value);

public static class ObjLookupExtensions
{
    /// <summary>The value when the object was found, otherwise null.</summary>
    public static T? IfPresent<T>(this ObjLookup<T> lookup) where T : struct =>
        lookup.Presence == ObjPresence.Found ? lookup.Value : null;
}
