/*
 * Maps each DaysOffMode to its DaysOff calculator. Setting AlwaysUseMode makes the indexer ignore
 * the requested mode. CreateDefault gives FixDate no days off, gives NextWorkingDay holidays and
 * weekends but never extends over weekends, and gives WorkingDaysOnly both sets in full.
 */
using System.Collections.Generic;
using System.Linq;

namespace PGui.SpecialDays
{
   public class DaysOffList
   {
      public DaysOffList()
      {}

      public DaysOffMode? AlwaysUseMode { get; set; } = null;

      /// <summary>
      /// A mode that was never added throws KeyNotFoundException.
      /// </summary>
      public DaysOff this[DaysOffMode daysOffMode] => list[AlwaysUseMode ?? daysOffMode];

      public DaysOffList Add(DaysOffMode daysOffMode, DaysOff daysOff)
      {
         // SortedList.Add throws when the same mode is added twice.
         list.Add(daysOffMode, daysOff);
         return this;
      }

      public void Add(ThemeSource themeSource)
      {
         // The theme source reaches every mode's calculator, including FixDate's empty one.
         list.Values.ToList().ForEach(daysOff => daysOff.Add(themeSource));
      }

      public static DaysOffList CreateDefault()
      {
         return new DaysOffList()
               .Add(DaysOffMode.FixDate, new DaysOff())
               .Add(DaysOffMode.NextWorkingDay, new DaysOff([new PublicHolidaysSource(), new WeekendsSource()], [new WeekendsSource()]))
               .Add(DaysOffMode.WorkingDaysOnly, new DaysOff([new PublicHolidaysSource(), new WeekendsSource()], null));
      }

      public static DaysOffList CreateEmpty()
      {
         return new DaysOffList()
               .Add(DaysOffMode.FixDate, new DaysOff())
               .Add(DaysOffMode.NextWorkingDay, new DaysOff())
               .Add(DaysOffMode.WorkingDaysOnly, new DaysOff());
      }

      private readonly SortedList<DaysOffMode, DaysOff> list = new();
   }
}
