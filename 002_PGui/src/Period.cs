/*
 * Holds a plan period as a start and end Date and counts its working days. Setting the start keeps
 * the duration by moving the end, while setting the end or the duration leaves the start alone.
 * WorkingDays subtracts weekend time and weekday holidays obtained from SpecialDays.
 */
using System;
using System.Collections.Generic;

namespace PGui
{
    /// <summary>
    /// Planperiode
    /// </summary>
    public class Period
    {
        private Date _startDate = new Date(DateTime.MinValue);
        private Date _endDate = new Date(DateTime.MinValue);

        #region Properties

        public Date StartDate
        {
            get 
            {
                return _startDate.Clone();
            }
            set
            {
                // Duration is read before the start changes, e.g. a 10-day period whose start
                // moves 4 days later also ends 4 days later.
                TimeSpan d = this.Duration;
                _startDate = value;
                _endDate.DateTime = _startDate.DateTime+d;
            }
        }

        public Date EndDate
        {
            get 
            {
                return _endDate.Clone();
            }
            set
            {
                // There is no check against the start, so the end may precede it and Duration
                // turns negative; SwapStartEndDate reorders the two.
                _endDate = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return _endDate.DateTime - _startDate.DateTime;
            }
            set
            {
                _endDate.DateTime = _startDate.DateTime + value;
            }
        }

        #endregion

        public double WorkingDays(SortedList<DateTime, SpecialDay> moreDays)
        {
            // Each whole week contributes exactly two weekend days. The leftover part, under seven
            // days from the start, can only meet the weekend of the start's own week, taken as
            // Saturday midnight to Monday midnight. E.g. Thursday to the next Tuesday has no whole
            // weeks, and 5 days minus the 2 overlapping weekend days gives 3.
            int noOfWeeks = this.Duration.Days / 7;
            DateTime saturday   = DayInSameWeek(_startDate.DateTime, DayOfWeek.Saturday);
            DateTime sunday     = DayInSameWeek(_startDate.DateTime, DayOfWeek.Sunday).AddDays(1);
            double workingDays =  (_endDate.DateTime-_startDate.DateTime-this.CommonTime(
                                    _startDate.DateTime,
                                    _endDate.DateTime.AddDays(-(7*noOfWeeks)),
                                    saturday, sunday)).TotalDays-noOfWeeks*2;
            // Holidays on Saturday or Sunday are skipped because their time was already removed as
            // weekend. The result is a double, so time-of-day parts of start or end show up as
            // fractions.
            foreach (SpecialDay sDay in SpecialDays.GetDays(StartDate.DateTime, Duration.Days, moreDays).Values)
            {
                if (sDay.date.DayOfWeek != DayOfWeek.Saturday &&
                    sDay.date.DayOfWeek != DayOfWeek.Sunday &&
                    sDay.holiday)
                {
                    --workingDays;
                }
            }
            return workingDays;
        }

        private static DateTime DayInSameWeek(DateTime dateTime, DayOfWeek dayOfWeek)
        {
            // Sunday is mapped to 7 so weeks run Monday to Sunday, e.g. from a Wednesday (3) the
            // Sunday (7) is 4 days later, at midnight.
            int dateTimeDay = (int)(dateTime.DayOfWeek == DayOfWeek.Sunday ? DayOfWeek.Saturday + 1 : dateTime.DayOfWeek);
            int dayOfWeekDay = (int)(dayOfWeek == DayOfWeek.Sunday ? DayOfWeek.Saturday + 1 : dayOfWeek);

            int difference = dayOfWeekDay - dateTimeDay;
            DateTime result = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
            return result.AddDays(difference);
        }

        /// <summary>
        /// Returns the length of the overlap of two intervals, or zero when they do not overlap.
        /// </summary>
        private TimeSpan CommonTime(DateTime fromA, DateTime toA, DateTime fromB, DateTime toB)
        {
            DateTime from = fromA>fromB?fromA:fromB;
            DateTime to = toA<toB?toA:toB;
            return from<to?to-from:TimeSpan.Zero;
        }
        public void SwapStartEndDate()
        {
            Date temp = _startDate;
            _startDate = _endDate;
            _endDate = temp;
        }
    }
}
