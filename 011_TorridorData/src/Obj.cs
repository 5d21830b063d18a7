namespace Torridor.Data;

/// <summary>
/// The base for generated structs over objects, carrying the identifier they are over.
/// </summary>
public struct Obj
{
    /// <summary>
    /// The only field, so a struct over an object costs just its identifier.
    /// </summary>
    public Guid ObjId;
}
