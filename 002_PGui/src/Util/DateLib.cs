/*
 * Date helpers that build calendar dates as midnight with a zero UTC offset, so dates built from
 * year, month and day compare by day alone. They also do week arithmetic on Monday-first weeks and
 * build the text for period labels and tooltips. Parsing and weekday names follow the current
 * culture. The duration text pairs a calendar breakdown with a working-day count from
 * PeriodExtensions.WorkingDays.
 */
using System.Globalization;
using PGui.Parser;
using PGui.SpecialDays;

namespace PGui.Util;

public class DateLib
{
    private const string DATE_FORMAT = "dd.MM.yyyy";
    public static DateTimeOffset GetDate(int year, int month, int day)
    => new(year, month, day, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// A string without an offset is read as UTC; a string with an explicit offset keeps that
    /// offset.
    /// </summary>
    public static DateTimeOffset GetDate(string dateString)
    => DateTimeOffset.Parse(dateString, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal);
    public static bool TryParseDate(string dateString, out DateTimeOffset date) =>
        DateTimeOffset.TryParse(dateString, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal, out date);

    /// <summary>
    /// Takes the local calendar day but returns it as UTC midnight, like GetDate, so it compares
    /// equal to dates built from year, month and day.
    /// </summary>
    public static DateTimeOffset Today
    {
        get
        {
            DateTime now = DateTime.Now;
            return GetDate(now.Year, now.Month, now.Day);
        }
    }

    /// <summary>
    /// Example: a 1st on Wednesday gives PosDayDiff(Wednesday, Monday) = 2, so 1 + 7 - 2 is Monday
    /// the 6th; a Sunday 1st gives 1 + 7 - 6, the 2nd.
    /// </summary>
    public static DateTimeOffset GetFirstMondayOfMonth(int month, int year)
    {
        DateTimeOffset firstOfMonth = GetDate(year, month, 1);
        if (firstOfMonth.DayOfWeek == DayOfWeek.Monday) return firstOfMonth;
        DateTimeOffset firstMondayOfMonth = firstOfMonth + TimeSpan.FromDays(7) -
                                            PosDayDiff(firstOfMonth.DayOfWeek, DayOfWeek.Monday);
        return firstMondayOfMonth;
    }

    public static DateTimeOffset GetMondayFromWeek(int week, int year)
    {
        DateTimeOffset date = GetDate(year, 1, 1);
        // Jan 1 lies either in week 1 or in the previous year's last week, and in the second case
        // Jan 8 is in week 1, so this loop runs at most once.
        while (GetWeek(date) != 1)
        {
            date += TimeSpan.FromDays(7);
        }

        date += TimeSpan.FromDays((week - 1) * 7);
        // Example: Jan 1 is a Friday and week 3 is asked for. The loop reaches Jan 8, adding 14
        // days gives Friday Jan 22, and stepping back 4 days gives Monday Jan 18.
        return date - PosDayDiff(date.DayOfWeek, DayOfWeek.Monday);
    }

    /// <summary>
    /// Number of days to step back from younger to reach older, always 0 to 6; Sunday against
    /// Monday gives -1 + 7 = 6.
    /// </summary>
    public static TimeSpan PosDayDiff(DayOfWeek younger, DayOfWeek older)
    {
        int diff = (int)younger - (int)older;
        if (diff < 0) diff += 7;
        return TimeSpan.FromDays(diff);
    }

    public static int GetWeek(DateTimeOffset dt) =>
        new GregorianCalendar().GetWeekOfYear(
            dt.Date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

    /// <summary>
    /// Years count as 365 days, ignoring leap days. For example, 400 days is 1 year with 35 days
    /// left, giving "1Y5W" followed by the working days in brackets. A period under one day leaves
    /// ywd empty, so only the "WD" part is returned, and "0.#" keeps at most one decimal.
    /// </summary>
    public static string GetDurationString(
        Period period, SortedList<DateTimeOffset, DayOff> moreSpecialDays)
    {
        if (period.Duration == TimeSpan.Zero) return "";
        int totalDays = (int)period.Duration.TotalDays;
        int years = totalDays / 365;
        totalDays = totalDays % 365;
        int weeks = totalDays / 7;
        int days = totalDays % 7;

        string ywd = ((years > 0 ? years.ToString()+"Y" : "") +
                      (weeks > 0 ? weeks.ToString()+"W" : "") +
                      (days > 0 ? days.ToString()+"D" : ""))
                     .Trim();
        string workingDays = period.WorkingDays(moreSpecialDays)
                                              .ToString("0.#") +
                            "WD";

        return ywd == "" ? workingDays : ywd + " (" + workingDays + ")";
    }

    public static string GetDateString(Period period)
    {
        return period.From.ToString(DATE_FORMAT);
    }

    /// <summary>
    /// A zero-length period shows its date and weekday/week on two lines. A longer period shows the
    /// inclusive range, the same range as weekday/week, and the full duration, one per line.
    /// </summary>
    public static string GetDateTooltip(
        Period period, SortedList<DateTimeOffset, DayOff> moreSpecialDays)
    {
        if (period.Duration == TimeSpan.Zero)
        {
            return GetDateString(period) + "\r\n" + GetDayAndWeek(period.From);
        }

        return new[]
               {
                   period.GetFromToInclString(),
                   period.GetFromToInclDayWeekString(),
                   period.GetFullDurationString(),										
               }.NewLineDelimitedString();

    }

    /// <summary>
    /// Gives text such as "Mon/14": the culture's abbreviated weekday, then the week number from
    /// GetWeek.
    /// </summary>
    public static string GetDayAndWeek(DateTimeOffset date) =>
        date.ToString("ddd") +
        "/" + GetWeek(date);
}
