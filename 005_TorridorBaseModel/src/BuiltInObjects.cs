namespace Torridor.BaseModel;

/// <summary>
/// The built-in objects with stable ids.
/// </summary>
internal static class BuiltInObjects
{
    /// <summary>The root object.</summary>
    public static readonly Guid ProjectRoot =
        new("85db422f-ccf7-4116-aec9-7ff032095dc2");
}
