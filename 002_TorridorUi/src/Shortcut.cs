/*
 * Represents a keyboard shortcut as a key plus modifier flags that round-trips through text such
 * as "Ctrl+Shift+O". ToString writes the modifiers and then the key's enum name. TryParse reads
 * that form back, and equality and hashing both use the same two fields.
 */
using RalnoNia;

namespace Torridor.Ui;

/// <summary>
/// A keyboard shortcut for a <see cref="Command"/>: modifier keys plus a <see cref="Key"/> (eg ctrl+O).
/// </summary>
public struct Shortcut : IEquatable<Shortcut>
{
    public Key Key;
    public Modifiers Modifiers;

    public static Shortcut Create(Modifiers modifiers, Key key) {
        return new Shortcut { Key = key, Modifiers = modifiers };
    }

    /// <summary>No key and no modifier.</summary>
    public static readonly Shortcut None = default;

    /// <summary>Whether neither a <see cref="Key"/> nor any modifier is set.</summary>
    public bool IsNone() {
        return Key == Key.None && Modifiers == Modifiers.None;
    }

    public override string ToString() {
        // Modifiers are always written in the fixed order Ctrl, Alt, Shift, whatever order the
        // flags were set in. For example, Control|Shift with a key named O gives "Ctrl+Shift+O".
        string text = Modifiers.HasFlag(Modifiers.Control) ? "Ctrl+" : "";
        text += Modifiers.HasFlag(Modifiers.Alt) ? "Alt+" : "";
        text += Modifiers.HasFlag(Modifiers.Shift) ? "Shift+" : "";
        return text + Key;
    }

    public static bool TryParse(string text, out Shortcut shortcut) {
        shortcut = default;
        // Empty pieces are dropped and pieces are trimmed, so " Ctrl + O " and "Ctrl++O" both
        // split into Ctrl and O. The last piece must name a Key other than None, so a parsed
        // shortcut is never IsNone.
        string[] parts = text.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length == 0 || !Enum.TryParse(parts[^1], out Key key) || key == Key.None) return false;

        Modifiers modifiers = Modifiers.None;
        // Every piece before the key must be exactly "Ctrl", "Alt" or "Shift", in any order; a
        // repeat just sets the same flag again. Any other piece fails, leaving shortcut as
        // default.
        foreach (string part in parts[..^1]) {
            switch (part) {
                case "Ctrl":
                    modifiers |= Modifiers.Control;
                    break;
                case "Alt":
                    modifiers |= Modifiers.Alt;
                    break;
                case "Shift":
                    modifiers |= Modifiers.Shift;
                    break;
                default:
                    return false;
            }
        }

        shortcut = Create(modifiers, key);
        return true;
    }

    public readonly bool Equals(Shortcut other) {
        return Key == other.Key && Modifiers == other.Modifiers;
    }

    public override readonly bool Equals(object? obj) {
        return obj is Shortcut other && Equals(other);
    }

    /// <summary>
    /// Hashes the same two fields that Equals compares, so equal shortcuts hash alike.
    /// </summary>
    public override readonly int GetHashCode() {
        return HashCode.Combine((int)Key, (int)Modifiers);
    }
}
