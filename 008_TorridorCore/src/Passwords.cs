/*
 * Defines the minimum password length and the message for a shorter one.
 */
namespace Torridor.Core;

internal static class Passwords
{
    public const int MinimumLength = 8;

    public static readonly string TooShort =
        $"A password needs at least {MinimumLength} characters.";
}
