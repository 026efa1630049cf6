/*
 * Date helpers for the plan. Calendar weeks start on Monday, and week 1 is the first week with
 * four days in the new year. Periods are formatted as duration strings and tooltips.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace PGui {
	public class DateLib {

		public static DateTime GetFirstMondayOfMonth(int month, int year) {
			DateTime date = new DateTime(year, month, 1);
			if (date.DayOfWeek == DayOfWeek.Monday) return date;
			// Moves forward to the next Monday. For example, a Wednesday 1st has a diff of two
			// days, so adding five gives Monday the 6th.
			date += TimeSpan.FromDays(7) - PosDayDiff(date.DayOfWeek, DayOfWeek.Monday);
			return date;
		}

		// GetMondayFromWeek: Liefert das Datum des Montags in der spezifizierten Woche.
		// Zu Jahresbeginn, SAM, SON und MON zu unterscheiden !
		// 1.1.2004: KW 1
		// 4.1.2004: KW 1
		// 7.1.2004: KW 2
		public static DateTime GetMondayFromWeek(int week, int year) {
			// Steps from 1 January in whole weeks until it reaches week 1, which skips a 1 January
			// that still belongs to the previous year's last week.
			DateTime thursday = new DateTime(year, 1, 1);
			while (GetWeek(thursday) != 1) thursday += TimeSpan.FromDays(7);
			DateTime monday = thursday + TimeSpan.FromDays((week - 1) * 7);
			// Goes back to that week's Monday. For week 2 of 2004 the stepped date is Thursday 8
			// January, three days after Monday, which gives 5 January.
			return monday - PosDayDiff(monday.DayOfWeek, DayOfWeek.Monday);
		}

		// PosDayDiff: Zeitspanne zwischen 2 Wochentagen
		public static TimeSpan PosDayDiff(System.DayOfWeek younger, System.DayOfWeek older) {
			int days = ((int) younger) - ((int) older);
			// Wraps the result into 0..6, so Sunday to Monday is 6 days rather than -1.
			if (days < 0) days += 7;
			return TimeSpan.FromDays(days);
		}

		public static int GetWeek(DateTime dt) {
			// Note: With CalendarWeekRule.FirstDay, it all goes wrong!
			return new GregorianCalendar().GetWeekOfYear(dt, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
		}

		public static string GetDurationString(Period period, SortedList<DateTime, SpecialDay> moreSpecialDays) {
			if (period.Duration == TimeSpan.Zero) {
				return "";
			} else {
				int days = (int)period.Duration.TotalDays;
				// Years count as 365 days. For example, 400 days gives 1Y, and the remaining 35
				// days give 5W and 0D, so the text is 1Y5W.
				int years = days / 365;
				days = days % 365;
				int weeks = days / 7;
				days = days % 7;
				string t = (((years > 0) ? (years.ToString() + "Y") : "") +
					((weeks > 0) ? (weeks.ToString() + "W") : "") +
					((days > 0) ? (days.ToString() + "D") : "")).Trim();
				string wd = (period.WorkingDays(moreSpecialDays).ToString("0.#") + "WD");
				// A period under one day has no Y, W or D part, so only the working days are
				// shown.
				if (t == "") return wd;
				return t + " (" + wd + ")";
			}
		}

		private const string DATE_FORMAT = "dd.MM.yyyy";

		public static string GetDateString(Period period) {
			return period.StartDate.DateTime.ToString(DATE_FORMAT);
		}

		public static string GetDateTooltip(Period period, SortedList<DateTime, SpecialDay> moreSpecialDays) {
			if (period.Duration == TimeSpan.Zero) {
				return GetDateString(period) + "\r\n" + GetDayAndWeek(period.StartDate.DateTime);
			} else {
				// The end is exclusive, so one second earlier falls on the last day actually
				// covered.
				DateTime endDateTime = period.EndDate.DateTime - TimeSpan.FromSeconds(1);
				return
					GetDateString(period) + " .. " + endDateTime.ToString(DATE_FORMAT) + "\r\n" +
					GetDayAndWeek(period.StartDate.DateTime) + " .. " +
					GetDayAndWeek(endDateTime) + "\r\n" +
					GetDurationString(period, moreSpecialDays);
			}
		}

		public static string GetDayAndWeek(DateTime date) {
			return date.ToString("ddd") + "/" + GetWeek(date);
		}
	}
}
