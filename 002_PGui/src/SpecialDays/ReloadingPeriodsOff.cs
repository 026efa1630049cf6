/*
 * Combines days-off sources into one PeriodsOff and loads them on demand. Every TryGetPeriod first
 * adds each source's periods for the queried period, then removes the remove sources' periods, and
 * only then looks for an overlap. Because removal runs second on every query, remove sources win
 * over add sources.
 */
using System.Collections.Generic;
using System.Linq;
using PGui.Util;

namespace PGui.SpecialDays
{
   internal class ReloadingPeriodsOff
   {
      private readonly List<IDaysOffSource> daysOffSources = [];
      private readonly List<IDaysOffSource> daysOffRemoveSources = [];
      private readonly PeriodsOff periodsOff = new();

      public ReloadingPeriodsOff(IDaysOffSource[] daysOffSources, IDaysOffSource[] daysOffRemoveSources = null)
      {
         // The parameters share the fields' names, and Add and Remove append to the fields.
         daysOffSources.ToList().ForEach(Add);

         daysOffRemoveSources ??= [];
         daysOffRemoveSources.ToList().ForEach(Remove);
      }

      public void Add(IDaysOffSource daysOffSource) => daysOffSources.Add(daysOffSource);
      
      public void Remove(IDaysOffSource daysOffRemoveSource) => daysOffRemoveSources.Add(daysOffRemoveSource);
      
      public bool TryGetPeriod(Period period, out Period existingPeriod)
      {
         ReloadDaysOffFor(period);
         return periodsOff.TryGetPeriod(period, out existingPeriod);
      }

      private void ReloadDaysOffFor(Period period)
      {
         // Runs on every query, so periods already stored are added again and merged with
         // themselves.
         daysOffSources.ForEach(daysOff => daysOff.GetFor(period).ToList().ForEach(periodsOff.Add));
         daysOffRemoveSources.ForEach(daysOff => daysOff.GetFor(period).ToList().ForEach(periodsOff.Remove));
      }
   }
}
