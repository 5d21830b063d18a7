/*
 * Describes whether something is hidden, greyed out with a reason, or visible, as a MessagePack
 * value built through three factories.
 */
using MessagePack;

namespace Torridor.Data;

[MessagePackObject]
public struct Availability
{
    /// <summary>
    /// Integer keys fix each field's serialized position; Hidden and Visible leave the reason
    /// empty.
    /// </summary>
    [Key(0)] public string GreyedOutReason;

    [Key(1)] public AvailabilityType AvailabilityType;

    public static Availability Hidden => new()
    {
        AvailabilityType = AvailabilityType.Hidden,
        GreyedOutReason = ""
    };

    public static Availability GreyedOut(string reason) => new()
    {
        AvailabilityType = AvailabilityType.GreyedOut,
        GreyedOutReason = reason
    };

    public static Availability Visible => new()
    {
        AvailabilityType = AvailabilityType.Visible,
        GreyedOutReason = ""
    };
}
