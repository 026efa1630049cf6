/*
 * Immutable switches for a timeline view, fixed at construction: which bands to show (years,
 * months, weeks, days) and whether other days are marked.
 */
namespace PGui;

public class TimeLineConfig
{
    public bool ShowYears { get; }
    public bool ShowMonths { get; }
    public bool ShowWeeks { get; }
    public bool ShowDays { get; }
    public bool MarkOtherDays { get; }
    public TimeLineConfig(bool showYears, bool showMonths, bool showWeeks, bool showDays, bool markOtherDays)
    {
        ShowYears = showYears;
        ShowMonths = showMonths;
        ShowWeeks = showWeeks;
        ShowDays = showDays;
        MarkOtherDays = markOtherDays;
    }
    /// <summary>
    /// Defaults show years, months and weeks, hide days, and mark other days.
    /// </summary>
    public TimeLineConfig() : this(true, true, true, false, true)
    {
    }
}
