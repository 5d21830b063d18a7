/*
 * Holds tooltip text with an optional shortcut, and converts implicitly from a string or from
 * localized text.
 */
using System;
using RalnoNia;

namespace Torridor.Ui.Controls;

public struct Tooltip
{
    public Shortcut Shortcut;
    public string Text;

    public Tooltip(string text, Shortcut shortcut = default)
    {
        Shortcut = shortcut;
        Text = text;
    }

    public static implicit operator Tooltip(string text) => new(text);
    public static implicit operator Tooltip(Torridor.Data.Localization.Text text) => new(text);

    /// <summary>
    /// Empty only when Text is null and Shortcut also equals its default value.
    /// </summary>
    public bool IsEmpty()
    {
        return Text == null && Shortcut.Equals(default);
    }
}
