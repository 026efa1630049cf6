/*
 * Weekend and working-day arithmetic over periods treated as half-open [From, To), plus display
 * strings. Weeks run Monday to Sunday: DayInSameWeek finds days in a date's week and CommonTime
 * measures how long two intervals overlap. WorkingDays and DaysWithoutWeekends_alt combine these
 * to remove weekend time, and WorkingDays also subtracts weekday public holidays. Inclusive
 * strings show To minus one day because To is the exclusive end.
 */
using System;
using System.Linq;
using PGui.Parser;
using PGui.SpecialDays;

namespace PGui.Util;

internal static class PeriodExtensions
{
    /// <summary>
    /// Each whole week has 2 weekend days, so only the leftover span at the start, [From, To - 7 *
    /// weeks), is checked against From's weekend [Saturday, next Monday). Example: Friday to the
    /// next Tuesday has 0 weeks, and 4 days minus 2 overlapping weekend days leaves 2 working days
    /// (Friday, Monday).
    /// </summary>
    public static double WorkingDays(this Period period, SortedList<DateTimeOffset, DayOff> moreDays)
    {
        int weeks = period.Duration.Days / 7;
        DateTimeOffset saturdayInSameWeek = period.From.DayInSameWeek(DayOfWeek.Saturday);
        DateTimeOffset sundayInSameWeek = period.From.DayInSameWeek(DayOfWeek.Sunday).AddDays(1);
        double overhead = (period.To - period.From -
                      period.From.CommonTime(period.To.AddDays(-7 * weeks), saturdayInSameWeek, sundayInSameWeek))
            .TotalDays - weeks * 2;

        // Only holidays on a weekday with Holiday set remove a day, since weekend days are already
        // excluded.
        var holidays = PublicHolidays.GetDays(period.From, period.Duration.Days, moreDays).Values;
        foreach (var holiday in holidays)
        {
            if (holiday.Date.DayOfWeek != DayOfWeek.Saturday
                && holiday.Date.DayOfWeek != DayOfWeek.Sunday
                && holiday.Holiday)
            {
                overhead--;
            }
        }

        return overhead;
    }
    public static double DaysWithoutWeekends(this Period period)
    {
        int weeks = period.Duration.Days / 7;

        // Indexed by DayOfWeek (Sunday = 0) and doubled to 14 entries, so an end weekday earlier
        // than the start weekday can use index + 7; the largest index is 6 + 7 = 13.
        int[] overheadDays = { 4, 3, 3, 3, 3, 3, 3, 2, 1, 1, 1, 1, 1, 1 };
        int dayIndexBegin = (int)period.From.DayOfWeek;
        int dayIndexEnd = (int)period.To.DayOfWeek;
        int weekendDaysBegin = overheadDays[dayIndexBegin];
        int weekendDaysEnd = overheadDays[dayIndexBegin <= dayIndexEnd ? dayIndexEnd : dayIndexEnd + 7];

        // Example: Friday to the next Tuesday gives overheadDays[5] = 3 minus overheadDays[2 + 7]
        // = 1, so 2 weekend days, and 4 - 0 - 2 = 2.
        int weekendDaysOverhead = weekendDaysBegin - weekendDaysEnd;

        return period.Duration.TotalDays - weeks * 2 - weekendDaysOverhead;
    }

    /// <summary>
    /// Same overlap method as WorkingDays but with no holidays, and the weekend window ends at the
    /// Monday after To's week instead of From's.
    /// </summary>
    public static double DaysWithoutWeekends_alt(this Period period)
    { // Too complicated
        int weeks = period.Duration.Days / 7;
        DateTimeOffset saturdayInSameWeek = period.From.DayInSameWeek(DayOfWeek.Saturday);
        DateTimeOffset sundayInSameWeek = period.To.DayInSameWeek(DayOfWeek.Sunday).AddDays(1);
        double overhead = (period.To - period.From - 
                                 period.From.CommonTime(period.To.AddDays(-7 * weeks), saturdayInSameWeek, sundayInSameWeek))
            .TotalDays - weeks * 2;
        return overhead;
    }

    /// <summary>
    /// Counts Sunday as 7 so weeks run Monday to Sunday; from a Wednesday, Sunday is 4 days later.
    /// The result is that day at UTC midnight, dropping the time of day.
    /// </summary>
    static DateTimeOffset DayInSameWeek(this DateTimeOffset date, DayOfWeek dayOfWeek)
    {
        int actualDayOfWeekOfDate = (int)(date.DayOfWeek == DayOfWeek.Sunday ? (DayOfWeek)7 : date.DayOfWeek);
        int wantedDayOfWeek = (int)(dayOfWeek == DayOfWeek.Sunday ? (DayOfWeek)7 : dayOfWeek);
        int diff = wantedDayOfWeek - actualDayOfWeekOfDate;
        return DateLib.GetDate(date.Year, date.Month, date.Day).AddDays(diff);
    }

    /// <summary>
    /// Length of the overlap of [fromA, toA) and [fromB, toB), or zero when they don't meet.
    /// </summary>
    static TimeSpan CommonTime(this DateTimeOffset fromA, DateTimeOffset toA, DateTimeOffset fromB,
        DateTimeOffset toB)
    {
        var from = fromA > fromB ? fromA : fromB;
        var to = toA < toB ? toA : toB;
        return from < to ? to - from : TimeSpan.Zero;
    }

    /// <summary>
    /// A LateResolvedPeriod supplies its own text; any other period shows whole days only, so 36
    /// hours gives "1D".
    /// </summary>
    public static string GetFullDurationString(this Period period)
    {
        string res;
        switch (period)
        {
            case LateResolvedPeriod lateResolvedPeriod:
                res = lateResolvedPeriod.FullDurationString;
                break;
            default:
                res = $"{period.Duration.Days}D";
                break;
        }

        return res;
    }

    public static string GetFromToExclString(this Period period)
    {
        return period.Duration == TimeSpan.Zero
            ? $"{period.From:ddd, dd.MM.yyyy}"
            : $"{period.From:ddd, dd.MM.yyyy} - {period.To:ddd, dd.MM.yyyy}";
    }

    /// <summary>
    /// To is exclusive, so the last day shown is To minus one day, with "-." between the two dates;
    /// a zero-length period shows a single date.
    /// </summary>
    public static string GetFromToInclString(this Period period)
    {
        return period.Duration == TimeSpan.Zero
            ? $"{period.From:ddd, dd.MM.yyyy}"
            : $"{period.From:ddd, dd.MM.yyyy} -. {period.To - TimeSpan.FromDays(1):ddd, dd.MM.yyyy}";
    }

    public static string GetFromToInclDayWeekString(this Period period)
    {
        return period.Duration == TimeSpan.Zero
            ? $"{period.From:ddd, dd.MM.yyyy}"
            : $"{DateLib.GetDayAndWeek(period.From)} -. {DateLib.GetDayAndWeek(period.To - TimeSpan.FromDays(1))}";
    }
    
}
