namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// The three kinds of value stored for an object.
/// </summary>
internal enum ValueTyp : byte
{
    /// <summary>An object itself.</summary>
    Obj,

    /// <summary>A reference.</summary>
    Aso,

    /// <summary>A scalar field value.</summary>
    Val,
    Fld = Val
}
