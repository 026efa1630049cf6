/*
 * Supplies public holidays as one-day periods per calendar year. Each year's list is wrapped in a
 * Lazy from SortedList2's DefaultValue, so it is computed when first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PGui.Util;

namespace PGui.SpecialDays
{
   internal class PublicHolidaysSource : IDaysOffSource
   {
      private readonly SortedList2<int, Lazy<Period[]>> publicHolidays = new()
      {
         DefaultValue = year => new Lazy<Period[]>(() =>
         {
            var lowerBound = DateLib.GetDate(year, 1, 1);
            var upperBound = lowerBound.AddYears(1);
            // The window is the whole year: 365 or 366 days, from the year's first day to the next
            // year's.
            return PublicHolidays.GetDays(lowerBound, (int)(upperBound - lowerBound).TotalDays)
                                 .Values.Select(dayOff => dayOff.Date.OneDayPeriod())
                                 .ToArray();
         })
      };

      public IEnumerable<Period> GetFor(Period period)
      {
         var from = period.From.Year;
         var to = period.To.Year;
         // Only the start year and end year are fetched; a period within one year fetches that
         // year once.
         return from == to ? GetFor(from) : GetFor(from).Concat(GetFor(to));
      }

      public IEnumerable<Period> GetFor(int year) => publicHolidays[year].Value;
   }
}
