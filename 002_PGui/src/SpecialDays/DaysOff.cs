/*
 * Moves dates and periods past days off. It keeps two reloading sets built from the same sources:
 * periodsOff holds every day off, and periodsOffExtend also drops the days from the do-not-extend
 * sources. A day off that covers the start of a period shifts the period past it. In
 * ToWorkingPeriod, a day off lying later inside the period instead lengthens the period through
 * periodsOffExtend.
 */
using System;
using PGui.Util;
using static PGui.Util.DateTimeExtensions;

namespace PGui.SpecialDays
{
   public class DaysOff : IDaysOff
   {
      private readonly ReloadingPeriodsOff periodsOff;
      private readonly ReloadingPeriodsOff periodsOffExtend;

      public DaysOff() : this([], [])
      {}

      public DaysOff(IDaysOffSource[] daysOffSources, IDaysOffSource[] doNotExtendSources = null)
      {
         periodsOff = new ReloadingPeriodsOff(daysOffSources, null);
         doNotExtendSources ??= [];
         periodsOffExtend = new ReloadingPeriodsOff(daysOffSources, doNotExtendSources);
      }

      public void Add(IDaysOffSource daysOffSource)
      {
         periodsOff.Add(daysOffSource);
         // Added sources go to both sets, which keeps them in step; remove sources are set only at
         // construction.
         periodsOffExtend.Add(daysOffSource);
      }

      public DateTimeOffset NextWorkingDay(DateTimeOffset date) => NextWorkingPeriod(date.OneDayPeriod()).From;

      private Period NextWorkingPeriod(Period period)
      {
         var result = period;
         // Each hit restarts the period where the day off ends and keeps its original duration.
         // For example, with Saturday and Sunday off, a Saturday period ends up on Monday.
         while (periodsOff.TryGetPeriod(result, out var existing))
         {
            result = new Period(existing.To, existing.To + period.Duration);
         }
         return result;
      }

      public Period ToWorkingPeriod(Period period)
      {
         var result = period;
         while (periodsOff.TryGetPeriod(result, out var existing))
         {
            // Only a day off that covers the first day moves the period; any other overlap
            // switches to extension.
            if (existing.Contains(result.From.OneDayPeriod()))
            {
               result = new Period(existing.To, existing.To + period.Duration);
            }
            else
            {
               result = ExtendPeriod(result);
               break;
            }
         }
         return result;
      }

      private Period ExtendPeriod(Period period)
      {
         var result = period;
         var duration = period.Duration;
         // Each overlapping day off adds its duration, and the next search runs from that day
         // off's end to the new end. For example, a 3-day period from day 0 that meets a day off
         // on days 2 to 4 gets duration 5 and then checks [4, 5); with nothing there, the result
         // is [0, 5).
         while (periodsOffExtend.TryGetPeriod(result, out var existing))
         {
            // An earlier-starting day off would cover the start itself, and that case is rejected
            // rather than extended.
            if (existing.From < result.From)
            {
               throw new ArgumentException("Do not extend a period colliding with an existing period that starts earlier");
            }

            duration += existing.Duration;
            result = new Period(existing.To, period.From + duration);
         }

         return new Period(period.From, period.From + duration);
      }
   }
}
