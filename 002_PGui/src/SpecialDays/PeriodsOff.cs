/*
 * Stores periods keyed by start date and answers whether a given period overlaps one of them. Add
 * merges a new period into the first stored period it overlaps. Remove cuts a period out of each
 * overlapping stored period and puts back the pieces Subtract leaves. Lookups start at the floor
 * key of the period's start and scan forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PGui.Util;

namespace PGui.SpecialDays
{
   internal class PeriodsOff
   {
      private readonly SortedList<DateTimeOffset, Period> periods = new();

      public IEnumerable<Period> Periods => periods.Values;

      public PeriodsOff()
      {}

      public PeriodsOff(IEnumerable<Period> periods)
      {
         periods.ToList().ForEach(Add);
      }

      public void Add(Period period)
      {
         if (TryGetPeriod_(period, out var key))
         {
            var existing = periods[key];
            if (Period.OverlapOrTouch(period, existing))
            {
               Replace(existing, existing.JoinWith(period));
            }
            else
            {
               Add_(period);
            }
         }
         else
         {
            Add_(period);
         }
      }

      private void Add_(Period periodToAdd) => periods.Add(periodToAdd.From, periodToAdd);

      private void Replace(Period periodToRemove, Period periodToAdd)
      {
         periods.Remove(periodToRemove.From);
         Add_(periodToAdd);
      }

      public void Remove(Period period)
      {
         // Loops because one period can cut through several stored ones; it stops at the first
         // found period that does not overlap.
         while (TryGetPeriod_(period, out var key))
         {
            var existing = periods[key];
            if (Period.Overlap(period, existing))
            {
               var restPeriods = existing.Subtract(period);
               periods.Remove(existing.From);
               if (restPeriods.Any())
               {
                  // The leftover pieces go back through Add, so they are merged like any new
                  // period.
                  restPeriods.ToList().ForEach(Add);
               }
            }
            else
            {
               break;
            }
         }
      }

      public bool TryGetPeriod(Period period, out Period existingPeriod)
      {
         if (TryGetPeriod_(period, out var key))
         {
            existingPeriod = periods[key];
            return Period.Overlap(period, existingPeriod);
         }

         existingPeriod = null;
         return false;
      }

      private bool TryGetPeriod_(Period period, out DateTimeOffset floorKey)
      {
         // Starting at the floor key catches a stored period that began earlier but reaches into
         // the query. When there is no floor key, the scan starts at index 0.
         var searchStart = periods.TryGetFloorKey(period.From, out floorKey) ? periods.IndexOfKey(floorKey) : 0;
         for (int i = searchStart; i < periods.Count; ++i)
         {
            floorKey = periods.Keys[i];
            var existing = periods.Values[i];
            if (Period.Overlap(period, existing))
            {
               return true;
            }
            // Stored periods are sorted by start, so once one begins after period.To, none later
            // can overlap.
            if (existing.From > period.To)
            {
               return false;
            }
         }
         return false;
      }
   }
}
