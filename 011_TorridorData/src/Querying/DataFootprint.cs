using System;
using System.Collections.Generic;
using Torridor.Data.Model;

namespace Torridor.Data.Querying;

/// <summary>
///     The fields and the types that a query read.
/// </summary>
public sealed record DataFootprint(HashSet<Guid> Fields, HashSet<Guid> Types)
{
    /// <summary>
    ///     Whether the two footprints share a field, or a type of this one is assignable to a
    ///     type of the other.
    /// </summary>
    public bool Overlaps(DataFootprint other, ModelView model)
    {
        // Any shared field is enough; the type check below runs only when no field is shared.
        if (Fields.Overlaps(other.Fields))
            return true;
        // Assignability is tested in one direction only, from this footprint's types to the
        // other's, so the result can differ when the two are swapped.
        foreach (var fieldTyp in Types)
        foreach (var rngTyp in other.Types)
            if (model.IsAssignable(fieldTyp, rngTyp))
                return true;
        return false;
    }
}
