/*
 * Draws a Monday-first month grid of six weeks under a title row whose chevron buttons step the
 * viewed month. The viewed month lives in a Shown object held by the scoped GUI and is set through
 * Show, which also rebuilds the title. Clicking a day only sets the returned value and Changed for
 * that frame. The highlight follows the selected argument, so callers must pass the picked date
 * back.
 */
using System;
using System.Linq;
using RalnoNia;

namespace Torridor.Ui.Controls;

public static class Calendar
{
	/// <summary>Draws a month grid; monday first. <paramref name="selected" /> is highlit, left-clicking a day selects it.</summary>
	/// <remarks>The Scoped Gui keeps the viewed month per calendar across frames.</remarks>
	public static Control<DateOnly> DrawCalendar(this Gui gui, DateOnly? selected)
	{
		var shown = Host.ScopedGui.Current.GetObj<Shown>(out var hadShown);
		var today = DateOnly.FromDateTime(DateTime.Today);
		var value = selected ?? today;
		var changed = false;

		// Only on the first draw does the view jump to the selected month; later changes to
		// selected leave the viewed month alone.
		if (!hadShown)
			Show(shown!, value.Year, value.Month);

		using (gui.Node().Gap(6).Enter())
		{
			var node = gui.CurrentNode;
			var actable = node.GetInteractable();

			using (gui.Node().FlowX().Width(Size.Expand()).Gap(2).ContentAlignY(0.5f).Enter())
			{
				using (gui.Node().Width(Size.Expand()).PaddingLeft(4).Enter())
				{
					gui.SetTextFont(Fonts.FontSemiBold);
					gui.DrawText(shown!.Title);
				}

				if (gui.IconButton(Icons.ChevronLeft, new Tooltip("Previous month"), 22f))
					Show(shown, shown.Year, shown.Month - 1);
				if (gui.IconButton(Icons.ChevronRight, new Tooltip("Next month"), 22f))
					Show(shown, shown.Year, shown.Month + 1);
			}

			using (gui.Node().FlowX().Enter())
				foreach (var weekday in Weekdays)
				{
					using var _ = gui.Node(30f, 22f).ContentAlign(0.5f).Enter();
					gui.SetTextSize(11f);
					gui.SetTextColor(Colors.TextMuted);
					gui.DrawText(weekday);
				}

			var firstOfMonth = new DateOnly(shown.Year, shown.Month, 1);
			// iso weeks start mondays
			var gridStart = firstOfMonth.AddDays(-(((int)firstOfMonth.DayOfWeek + 6) % 7));
			// Six rows of seven cells cover any month, even a 31-day month starting on Sunday,
			// which needs 6+31 = 37 cells.
			for (var row = 0; row < 6; row++)
			{
				using var rowNode = gui.Node().FlowX().Enter();

				for (var column = 0; column < 7; column++)
				{
					var day = gridStart.AddDays(row * 7 + column);
					using var _ = gui.Node(30f, 28f).ContentAlign(0.5f).Enter();

					var dayActable = gui.CurrentNode.GetInteractable();
					var isSelected = selected is { } s && s == day;
					if (isSelected)
						gui.DrawSdBackgroundRect(4f).SolidColor(Colors.Accent);
					else if (dayActable.OnHover())
						gui.DrawSdBackgroundRect(4f).SolidColor(Colors.SurfaceHover);
					if (day == today && !isSelected)
						gui.DrawSdBackgroundRect(4f).Stroke(Colors.Accent, 1f);

					if (isSelected)
						gui.SetTextColor(Colors.OnAccent);
					else if (day.Month != shown.Month)
						gui.SetTextColor(Colors.TextHint);

					gui.DrawText(DayNumbers[day.Day]);

					if (dayActable.OnClick())
					{
						value = day;
						changed = true;
					}
				}
			}

			// With nothing selected and no click, Value is today and Changed stays false.
			return new Control<DateOnly>
			{
				Value = value,
				Changed = changed,
				ValueInteractable = actable,
				LayoutNode = node
			};
		}
	}

	private static void Show(Shown shown, int year, int month)
	{
		// Going through AddMonths wraps out-of-range months: month 0 becomes December of the year
		// before, and month 13 becomes January of the next.
		var first = new DateOnly(year, 1, 1).AddMonths(month - 1);
		shown.Year = first.Year;
		shown.Month = first.Month;
		shown.Title = $"{Months[first.Month - 1]} {first.Year}";
	}

	private sealed class Shown
	{
		public int Year;
		public int Month;
		public string Title = "";
	}

	private static readonly string[] Weekdays = ["Mo", "Tu", "We", "Th", "Fr", "Sa", "Su"];

	private static readonly string[] Months =
	[
		"January", "February", "March", "April", "May", "June",
		"July", "August", "September", "October", "November", "December"
	];

	private static readonly string[] DayNumbers = Enumerable.Range(0, 32).Select(x => x.ToString()).ToArray();
}
