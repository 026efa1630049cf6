/*
 * Supplies each Saturday and Sunday of a calendar year as its own one-day period. Each year's list
 * is wrapped in a Lazy from SortedList2's DefaultValue, so it is computed when first read.
 * GetFor(period) fetches the years of the period's start and end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PGui.Util;

namespace PGui.SpecialDays
{
   internal class WeekendsSource : IDaysOffSource
   {
      private readonly SortedList2<int, Lazy<Period[]>> weekends = new()
      {
         DefaultValue = year => new Lazy<Period[]>(() =>
         {
            var lowerBound = DateLib.GetDate(year, 1, 1);
            var upperBound = lowerBound.AddYears(1);
            return GetWeekends(lowerBound, upperBound).ToArray();
         })
      };

      private static IEnumerable<Period> GetWeekends(DateTimeOffset from, DateTimeOffset to)
      {
         var day = from;
         // Walks day by day over the half-open range [from, to), so the next year's first day is
         // excluded.
         while (day < to)
         {
            if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
            {
               yield return day.OneDayPeriod();
            }
            day = day.AddDays(1);
         }
      }

      public IEnumerable<Period> GetFor(Period period)
      {
         var from = period.From.Year;
         var to = period.To.Year;
         // Only the start year and end year are fetched; a period within one year fetches that
         // year once.
         return from == to ? GetFor(from) : GetFor(from).Concat(GetFor(to));
      }

      public IEnumerable<Period> GetFor(int year) => weekends[year].Value;
   }
}
