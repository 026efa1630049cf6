/*
 * Builds a Period spanning one day from the given DateTime or DateTimeOffset.
 */
namespace PGui.Util;

public static class DateTimeExtensions
{
    public static Period OneDayPeriod(this DateTime date) =>
        new(date, date + TimeSpan.FromDays(1), true);
    public static Period OneDayPeriod(this DateTimeOffset date) =>
        new(date, date + TimeSpan.FromDays(1), true);
}
