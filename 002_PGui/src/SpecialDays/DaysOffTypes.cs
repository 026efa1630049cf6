/*
 * Declares day-off handling modes, a working-day calculator contract and a source of day-off
 * periods.
 */
using PGui.Util;

namespace PGui.SpecialDays;

public enum DaysOffMode {
    FixDate,
    NextWorkingDay,
    WorkingDaysOnly
}

public interface IDaysOff {
    DateTimeOffset NextWorkingDay(DateTimeOffset date);
    Period ToWorkingPeriod(Period period);
}

public interface IDaysOffSource {
    IEnumerable<Period> GetFor(Period period);
}
