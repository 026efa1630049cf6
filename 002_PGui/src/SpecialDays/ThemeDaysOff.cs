/*
 * Hands ConditionalDaysOff a delegate that picks an empty DaysOff when the item's theme has
 * AreDaysOff set, and the given DaysOff otherwise.
 */
using PGui.Elements;

namespace PGui.SpecialDays
{
   internal class ThemeDaysOff : ConditionalDaysOff
   {
      public ThemeDaysOff(ThemeItem themeItem, DaysOff daysOff)
            : base(() => themeItem.Theme?.AreDaysOff ?? false ? new DaysOff() : daysOff)
      {}
   }
}
