using System.Globalization;
using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// Date, time and date/time editing via <see cref="GuiControls.ParsedField{T}"/> boxes, plus the shared
/// value accessors, text conversions and the calendar popup for dates and date/times.
/// All stored date and date/time values are UTC; all displayed and user-edited ones are local time.
/// </summary>
internal static class DateTexts
{
    /// <summary>Accepted date parse formats, in order of preference.</summary>
    private static readonly string[] DateFormats =
    [
        DateFormat,
        "d MMMM yyyy",
        "d MMM yy",
        "yyyy-MM-dd",
        "d.M.yyyy",
        "d.M.yy",
        "d/M/yyyy",
        "d/M/yy",
    ];

    /// <summary>Accepted time parse formats, in order of preference. Hour-only parses as whole hours.</summary>
    private static readonly string[] TimeFormats =
    [
        "H:mm",
        "H.mm",
        "HHmm",
        "%H",
    ];

    /// <summary>Accepted date/time parse formats: a date alone, or a date followed by a time.</summary>
    private static readonly string[] DateTimeFormats =
    [
        .. DateFormats,
        .. DateFormats.SelectMany(date => TimeFormats.Select(time => date + " " + time)),
    ];

    /// <summary>
    /// Display formats use month abbreviations and are applied with the invariant culture, so the
    /// text is the same on every machine and parses back through the first entry of DateFormats.
    /// </summary>
    public const string DateTimeFormat = "d MMM yyyy HH:mm";
    public const string DateFormat = "d MMM yyyy";
    public const string TimeFormat = "HH:mm";

    /// <summary>
    /// MinValue never equals a real offset, so the first ZoneText call always builds the label.
    /// </summary>
    private static TimeSpan _zoneOffset = TimeSpan.MinValue;
    private static string _zoneText = "";

    /// <summary>Reads the stored UTC date/time value, in local time, or null if it is unset.</summary>
    public static DateTime? Read(DbSession session, Guid objId, Guid fldId)
    {
        // An unset field reads back as default(DateTime), so that value doubles as "no value" and
        // a stored UTC midnight of 1 Jan year 1 cannot be told apart from empty.
        var utc = BuiltInValueAccessors.GetDateTimeFldValue(session, objId, fldId);
        // Converts to local for display; the editors hand local values back and the store is
        // expected to hold UTC.
        return utc == default ? null : utc.ToLocalTime();
    }

    /// <summary>Reads the stored local date value, or null if it is unset.</summary>
    public static DateOnly? ReadDate(DbSession session, Guid objId, Guid fldId)
    {
        var value = BuiltInValueAccessors.GetDateFldValue(session, objId, fldId);
        // As with date/times, default(DateOnly) stands for unset.
        return value == default ? null : value;
    }

    /// <summary>Reads the stored local time of day.</summary>
    public static TimeOnly? ReadTime(DbSession session, Guid objId, Guid fldId)
    {
        return BuiltInValueAccessors.GetTimeFldValue(session, objId, fldId);
    }

    public static string Format(DateTime? value)
    {
        return value?.ToString(DateTimeFormat, CultureInfo.InvariantCulture) ?? "";
    }

    public static string Format(DateOnly? value)
    {
        return value?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? "";
    }

    public static string Format(TimeOnly? value)
    {
        return value?.ToString(TimeFormat, CultureInfo.InvariantCulture) ?? "";
    }

    public static bool TryParse(ReadOnlySpan<char> text, out DateTime? value)
    {
        value = null;
        // Whitespace-only text is treated like empty text and clears the value rather than
        // failing.
        text = text.Trim();
        if (text.Length == 0)
        {
            // Empty input is a valid parse that yields null, so clearing the box clears the field.
            return true;
        }
        // The date-only formats come first in DateTimeFormats, so a bare date parses as midnight
        // local time.
        if (!DateTime.TryParseExact(
            text,
            DateTimeFormats,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal,
            out var parsed
        ))
        {
            return false;
        }
        value = parsed;
        return true;
    }

    public static bool TryParse(ReadOnlySpan<char> text, out DateOnly? value)
    {
        value = null;
        text = text.Trim();
        if (text.Length == 0)
        {
            return true;
        }
        if (!DateOnly.TryParseExact(
            text,
            DateFormats,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AllowInnerWhite,
            out var parsed
        ))
        {
            return false;
        }
        value = parsed;
        return true;
    }

    public static bool TryParse(ReadOnlySpan<char> text, out TimeOnly? value)
    {
        value = null;
        text = text.Trim();
        if (text.Length == 0)
        {
            return true;
        }
        if (!TimeOnly.TryParseExact(
            text,
            TimeFormats,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out var parsed
        ))
        {
            return false;
        }
        value = parsed;
        return true;
    }

    /// <summary>A filter text box for a non-nullable date/time or date field; an empty box reads as the default value.</summary>
    public static Control<T> DrawFilterInput<T>(
        Gui gui,
        T value,
        System.Func<T?, string> format,
        GuiControls.TextParser<T?> tryParse,
        float minWidth
    ) where T : struct
    {
        // The trailing false passed here differs from the read-only true used elsewhere; the empty
        // array means no validation errors are shown.
        var parsed = GuiControls.ParsedField(gui, value, format, tryParse, [], minWidth, false);
        return new Control<T>
        {
            Value = parsed.Value.GetValueOrDefault(),
            Changed = parsed.Changed,
            ValueInteractable = parsed.ValueInteractable,
            LayoutNode = parsed.LayoutNode,
        };
    }

    public static Control<DateTime> DrawFilterInput(Gui gui, DateTime utc)
    {
        // The stored UTC value is shown in local time, and default stays empty rather than
        // converting year 1.
        var parsed = GuiControls.ParsedField(gui, utc == default ? (DateTime?)null : utc.ToLocalTime(), Format, TryParse, [], 140);
        return new Control<DateTime>
        {
            Value = parsed.Value is { } local ? local.ToUniversalTime() : default,
            Changed = parsed.Changed,
            ValueInteractable = parsed.ValueInteractable,
            LayoutNode = parsed.LayoutNode,
        };
    }

    /// <summary>UTC offset label for <paramref name="local"/>, refreshed when the offset changes such as at daylight-saving time.</summary>
    private static string ZoneText(DateTime local)
    {
        // The offset is taken for the shown value's own date, so a summer date shows the summer
        // offset even in winter.
        var offset = TimeZoneInfo.Local.GetUtcOffset(local);
        if (offset != _zoneOffset)
        {
            _zoneOffset = offset;
            var sign = offset < TimeSpan.Zero ? "-" : "+";
            // Example: +05:30 gives "UTC+5:30" and -03:00 gives "UTC-3". Abs on each part keeps
            // the sign only in front.
            _zoneText = offset.Minutes == 0
                ? $"UTC{sign}{Math.Abs(offset.Hours)}"
                : $"UTC{sign}{Math.Abs(offset.Hours)}:{Math.Abs(offset.Minutes):00}";
        }
        return _zoneText;
    }

    private static PopupScope EnterPopup<T>(DateInput<T> input) where T : struct
    {
        return input.Popup.Enter(PopupPlacement.Anchored(input.Button, 1, 1, 1, 0).Offset(0, 4));
    }

    private static void DrawPopupFrame(Gui gui)
    {
        gui.CurrentNode.Padding(12).Gap(10);
        GuiControls.DrawPopupBackgroundBorderAndShadow(gui, gui.CurrentNode);
    }

    private static void DrawDivider(Gui gui)
    {
        using (gui.Enter(LayoutNodeExtensions.Node(gui).Width(Size.Expand()).Height(1)))
        {
            gui.DrawBackgroundRect(Colors.Divider);
        }
    }

    private static void DrawSmallText(Gui gui, string text, PgColor color)
    {
        using (gui.Enter(gui.Node()))
        {
            gui.SetTextSize(12);
            gui.SetTextColor(color);
            gui.DrawText(text);
        }
    }

    /// <summary>
    /// Month calendar plus a time-of-day box, for editing a date/time value; returns whether
    /// <paramref name="value"/> changed and, if so, its new value. All values are local time.
    /// </summary>
    public static (bool, DateTime?) DrawDateTimePopup(
        Gui gui,
        DateInput<DateTime> input,
        DateTime? value
    )
    {
        if (!input.Popup.IsOpen())
        {
            return (false, value);
        }
        var changed = false;
        // Date and time are split so that picking a day keeps the time of day, and typing a time
        // keeps the day.
        var date = value is { } current ? DateOnly.FromDateTime(current) : (DateOnly?)null;
        var time = value is { } current2 ? TimeOnly.FromDateTime(current2) : (TimeOnly?)null;
        using (EnterPopup(input))
        {
            using (gui.Enter(gui.Node()))
            {
                DrawPopupFrame(gui);
                var calendar = Torridor.Ui.Controls.Calendar.DrawCalendar(gui, date);
                if (calendar.Changed)
                {
                    // With no time yet set, a picked day becomes local midnight.
                    value = calendar.Value.ToDateTime(time ?? default, DateTimeKind.Local);
                    changed = true;
                }

                DrawDivider(gui);
                using (gui.Enter(LayoutNodeExtensions.Node(gui).Width(Size.Expand()).FlowX().Gap(8).ContentAlignY(0.5f)))
                {
                    DrawSmallText(gui, BaseModelText.Time, Colors.TextMuted);
                    // The popup keeps open after a date pick or a time edit, so both can be set in
                    // one visit.
                    var timeField = GuiControls.ParsedField(gui, time, Format, TryParse, []);
                    timeField.LayoutNode.Width(64);
                    if (timeField.Changed && timeField.Value is { } newTime)
                    {
                        // Typing a time before any date is set uses today's date.
                        value = (date ?? DateOnly.FromDateTime(DateTime.Today)).ToDateTime(newTime, DateTimeKind.Local);
                        changed = true;
                    }
                    gui.Node().Width(Size.Expand());
                    // With no value set, the label shows the current offset.
                    DrawSmallText(gui, ZoneText(value ?? DateTime.Now), Colors.TextHint);
                }
                using (gui.Enter(LayoutNodeExtensions.Node(gui).Width(Size.Expand()).FlowX().ContentAlignY(0.5f)))
                {
                    if (GuiControls.Link(gui, BaseModelText.Now).Value)
                    {
                        var now = DateTime.Now;
                        // Seconds and smaller parts are dropped so the value round-trips through
                        // the minute-precision display format.
                        value = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Local);
                        changed = true;
                        input.Popup.Close();
                    }
                    gui.Node().Width(Size.Expand());
                    if (GuiControls.Link(gui, UiText.Clear, color: Colors.TextMuted, hoverColor: Colors.Text).Value)
                    {
                        value = null;
                        changed = true;
                        input.Popup.Close();
                    }
                }
            }
        }
        return (changed, value);
    }

    /// <summary>A local-time calendar with a Today link, for editing a date value.</summary>
    public static (bool, DateOnly?) DrawDatePopup(Gui gui, DateInput<DateOnly> input, DateOnly? value)
    {
        if (!input.Popup.IsOpen())
        {
            return (false, value);
        }
        var changed = false;
        using (EnterPopup(input))
        {
            using (gui.Enter(gui.Node()))
            {
                DrawPopupFrame(gui);
                var calendar = Torridor.Ui.Controls.Calendar.DrawCalendar(gui, value);
                if (calendar.Changed)
                {
                    value = calendar.Value;
                    changed = true;
                    // Unlike the date/time popup, picking a day here completes the edit and closes
                    // the popup.
                    input.Popup.Close();
                }

                DrawDivider(gui);
                using (gui.Enter(LayoutNodeExtensions.Node(gui).Width(Size.Expand()).FlowX().ContentAlignY(0.5f)))
                {
                    if (GuiControls.Link(gui, BaseModelText.Today).Value)
                    {
                        value = DateOnly.FromDateTime(DateTime.Today);
                        changed = true;
                        input.Popup.Close();
                    }
                    gui.Node().Width(Size.Expand());
                    if (GuiControls.Link(gui, UiText.Clear, color: Colors.TextMuted, hoverColor: Colors.Text).Value)
                    {
                        value = null;
                        changed = true;
                        input.Popup.Close();
                    }
                }
            }
        }
        return (changed, value);
    }

    /// <summary>
    /// The parsed text box, and an icon button that toggles a popup holding what
    /// <see cref="DrawDatePopup"/> and <see cref="DrawDateTimePopup"/> produce.
    /// </summary>
    public readonly record struct DateInput<T>(
        Control<T?> Text,
        Popup Popup,
        LayoutNode Button
    ) where T : struct;

    /// <summary>
    /// A form-field date or date/time box with a calendar button at its right, popping up a calendar.
    /// </summary>
    public static DateInput<T> DrawDateInput<T>(
        Gui gui,
        T? value,
        System.Func<T?, string> format,
        GuiControls.TextParser<T?> tryParse,
        ValidationError[] errors
    ) where T : struct
    {
        Interactable actable;
        using (GuiControls.EnterTextInputBox(gui, errors, new GuiControls.TextInputOptions { Width = Size.Expand(), MinWidth = 0 }, out actable))
        {
            var row = gui.CurrentNode.FlowX().PaddingRight(6).ContentAlignY(0.5f);
            T? newValue;
            bool changed;
            Popup popup;
            LayoutNode button;
            using (gui.Enter(LayoutNodeExtensions.Node(gui).Width(Size.Expand()).MinWidth(0)))
            {
                // Clips the text to its own node so long text cannot draw over the calendar
                // button.
                gui.SetClipRect(gui.CurrentNode.Rect);
                newValue = DrawParsedText(gui, actable, value, format, tryParse, Interactions.Pressed, false, out changed);
            }
            // The popup is obtained before the button is drawn, so the button's press toggles this
            // same popup.
            popup = gui.GetPopup();
            using (gui.Enter(gui.Node()))
            {
                button = gui.CurrentNode;
                if (GuiControls.IconButton(gui, Icons.DateTime, new Tooltip(BaseModelText.PickADate)))
                {
                    popup.Toggle();
                }
            }
            return new DateInput<T>(new Control<T?> { Value = newValue, Changed = changed, ValueInteractable = actable, LayoutNode = row }, popup, button);
        }
    }

    /// <summary>
    /// The editing text, persisted across frames so an edit in progress survives losing focus; re-seeded
    /// from the value whenever the box gains focus or the value changes elsewhere.
    /// </summary>
    private sealed class Editing<T> where T : struct
    {
        public T? Shown;

        public string Text = "";
    }

    /// <summary>
    /// The value text box: formatted when not focused, editable when focused with change tracking,
    /// shared by the normal editor and the table cell editor.
    /// </summary>
    private static T? DrawParsedText<T>(
        Gui gui,
        Interactable actable,
        T? current,
        System.Func<T?, string> format,
        GuiControls.TextParser<T?> tryParse,
        Interactions takeFocusInteractions,
        bool moveCursorToEndOnFocus,
        out bool changed
    ) where T : struct
    {
        // The state object persists across frames and holds the unparsed text, so text that does
        // not yet parse is kept instead of being overwritten.
        var editing = ScopedGui.Current.GetObj<Editing<T>>(out var isNew);
        // Re-formats only on first use, on gaining focus, or when the value changed elsewhere
        // while unfocused; while the box has focus the typed text is never replaced.
        if (isNew || actable.OnGainedFocus() || (!actable.HasFocus() && !editing.Shown.Equals(current)))
        {
            editing.Text = format(current);
            editing.Shown = current;
        }
        editing.Text = GuiControls.DrawEditableText2(gui, editing.Text, gui.CurrentNode, actable, out var textChanged, takeFocusInteractions, moveCursorToEndOnFocus);
        var newValue = current;
        // A change is reported only when the text both parses and gives a different value;
        // unparsable text leaves the value as it was.
        changed = textChanged && tryParse(editing.Text.AsSpan(), out newValue) && !newValue.Equals(current);
        return changed ? newValue : current;
    }

    /// <summary>Edits a date or date/time value as text for a table cell; returns whether it changed.</summary>
    public static bool EditCell<T>(
        Gui gui,
        EditContext editContext,
        T? current,
        System.Func<T?, string> format,
        GuiControls.TextParser<T?> tryParse,
        out T? value
    ) where T : struct
    {
        using (gui.Enter(LayoutNodeExtensions.Node(gui, Size.Expand()).ContentAlignY(0.5f)))
        {
            var actable = gui.CurrentNode.GetInteractable().MakeFocusable(Interactions.Pressed, FocusReason.Pressed);
            // In input mode the cell lets events pass on to the table beneath.
            if (gui.State.GuiMode == GuiMode.Input)
            {
                actable.PassThroughPropagation();
            }
            if (actable.OnHover() && actable.HasFocus())
            {
                gui.SetCursor(PgCursor.Text);
            }
            // Losing focus tells the edit context a change may have happened, so the cell edit
            // ends there.
            if (actable.OnLostFocus())
            {
                editContext.HasChanged();
            }
            value = DrawParsedText(gui, actable, current, format, tryParse, Interactions.None, true, out var changed);
            return changed;
        }
    }

    /// <summary>A plain text cell showing the value, empty when it is unset.</summary>
    public static void DrawCellText<T>(
        Gui gui,
        DbSession session,
        string format,
        T? value
    ) where T : struct, System.ISpanFormattable
    {
        if (value is not { } present)
        {
            return;
        }
        // 32 chars covers the formats used here; if a longer result did not fit, TryFormat would
        // fail and written would be 0, giving an empty cell.
        Span<char> chars = stackalloc char[32];
        present.TryFormat(chars, out var written, format, CultureInfo.InvariantCulture);
        GuiControls.DrawFrameText(gui, session, chars[..written]);
    }
}
