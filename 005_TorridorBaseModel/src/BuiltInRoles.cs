namespace Torridor.BaseModel;

/// <summary>
/// The built-in roles, with stable ids.
/// </summary>
internal static class BuiltInRoles
{
    /// <summary>
    /// Every project and user.
    /// </summary>
    public static readonly Guid Everyone =
        new("4db418dd-a753-4880-b753-b837c1811f2e");

    /// <summary>The administrators.</summary>
    public static readonly Guid Owner =
        new("ca18c584-a535-4959-baa5-0685d48de2c8");
}
