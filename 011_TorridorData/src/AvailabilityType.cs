namespace Torridor.Data;

/// <summary>
/// How a command that cannot be performed shows in its parent's list of them.
/// </summary>
/// <seealso cref="CommandAttribute" />
public enum AvailabilityType
{
    /// <summary>
    /// Not listed at all. The default.
    /// </summary>
    Hidden,

    /// <summary>
    /// Shown in its place and group, switched off, with the <see cref="Localization.Text">reason</see> as its hover
    /// text.
    /// </summary>
    GreyedOut,

    /// <summary>
    /// Shown, and switched on.
    /// </summary>
    Visible,

    // Other names callers give the same values.
    Disabled = GreyedOut, Grey = GreyedOut,
}
