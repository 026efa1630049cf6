/*
 * Lists the fixed-date and Easter-based special days that fall within noOfDays days from a start
 * date, keyed by date. Each day has a getter from year to date. AddSpecialDay calls that getter
 * for successive years and keeps the dates inside the window. Easter-based days are fixed offsets
 * from GetEaster's arithmetic result. Only Heilige Drei Könige is marked as not a holiday.
 */
using System;
using System.Collections.Generic;
using PGui.Util;
using static PGui.Util.DateLib;

namespace PGui.SpecialDays
{
   public class PublicHolidays
   {
      private delegate DateTimeOffset GetDay(int year);

      public static SortedList<DateTimeOffset, DayOff> GetDays(DateTimeOffset startDate, int noOfDays)
      {
         var specialDays = new SortedList<DateTimeOffset, DayOff>();
         AddSpecialDay(specialDays, startDate, noOfDays, GetNewYear, "Neujahr", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetSaintBerchtold, "Berchtoldstag", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetEpiphany, "Heilige Drei Könige", false);
         AddSpecialDay(specialDays, startDate, noOfDays, GetAshWednesday, "Aschermittwoch", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetHolyThursday, "Hoher Donnerstag", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetGoodFriday, "Karfreitag", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetEaster, "Ostern", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetEasterMonday, "Ostermontag", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetAscension, "Auffahrt", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetPentecost, "Pfingsten", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetWhitMonday, "Pfingstmontag", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetCorpusChristi, "Fronleichnam", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetFirstOfAugust, "1. August", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetAssumptionDay, "Mariä Himmelfahrt", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetAllhallows, "Allerheiligen", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetImmaculateConception, "Mariä Empfängnis", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetChristmasEve, "Heiligabend", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetChristmas, "Weihnachten", true);
         AddSpecialDay(specialDays, startDate, noOfDays, GetStStephensDay, "Stephanstag", true);
         return specialDays;
      }

      /// <summary>
      /// Extra days inside [startDate, startDate + noOfDays) are merged in, and those outside are
      /// ignored. A null moreDays returns the computed list unchanged.
      /// </summary>
      public static SortedList<DateTimeOffset, DayOff> GetDays(DateTimeOffset startDate, int noOfDays, SortedList<DateTimeOffset, DayOff> moreDays)
      {
         var specialDays = GetDays(startDate, noOfDays);
         if (moreDays != null)
         {
            foreach (var dayOff in moreDays.Values)
            {
               if (dayOff.Date >= startDate && dayOff.Date < startDate.AddDays(noOfDays))
               {
                  // On a date clash, the extra day replaces the computed one, together with its
                  // name and holiday flag.
                  if (specialDays.ContainsKey(dayOff.Date)) specialDays.Remove(dayOff.Date);
                  specialDays.Add(dayOff.Date, dayOff);
               }
            }
         }
         return specialDays;
      }

      /// <summary>
      /// Walks year by year from the start year until the day lies noOfDays or more after the
      /// start, keeping only days on or after the start and before start + noOfDays.
      /// </summary>
      private static void AddSpecialDay(SortedList<DateTimeOffset, DayOff> specialDays,
                                             DateTimeOffset startDate, int noOfDays, GetDay getDay, string text, bool holiday)
      {
         int year = startDate.Year;
         DateTimeOffset dt;
         // The year advances after each call. With a start in mid-November and 60 days, New Year
         // is tried for the start year (before the start, so skipped), for the next year (47 days
         // in, so kept) and for the year after (over 60 days out, which ends the loop).
         while ((dt = getDay(year++)) - startDate < new TimeSpan(noOfDays, 0, 0, 0))
         {
            // Dates before the start still keep the loop going, so a getter whose date in the
            // start year precedes the start simply moves on to the next year.
            if (dt >= startDate) specialDays.Add(dt, new DayOff(dt, text, holiday));
         }
      }

      public static DateTimeOffset GetNewYear(int year)
      {
         return GetDate(year, 1, 1);
      }

      public static DateTimeOffset GetSaintBerchtold(int year)
      {
         return GetDate(year, 1, 2);
      }

      public static DateTimeOffset GetEpiphany(int year)
      {
         return GetDate(year, 1, 6);
      }

      public static DateTimeOffset GetAshWednesday(int year)
      {
         return GetEaster(year) - TimeSpan.FromDays(46);
      }

      public static DateTimeOffset GetHolyThursday(int year)
      {
         return GetEaster(year) - TimeSpan.FromDays(3);
      }

      public static DateTimeOffset GetGoodFriday(int year)
      {
         return GetEaster(year) - TimeSpan.FromDays(2);
      }

      public static DateTimeOffset GetEaster(int year)
      {
         // around is the year modulo 19 and all the century. For year 2000 the trace is: around 5,
         // all 20, epakt 29, epakt_pos 28, wd 2, d 26, n 4, t 23.
         var around = year % 19;
         var all = year / 100;
         // The terms in all adjust epakt per century, and the modulo keeps it in 0..29.
         var epakt = (all - all / 4 - (8 * all + 13) / 25 + 19 * around + 15) % 30;
         // Lowers epakt by one only when it is 29, or when it is 28 and around exceeds 10;
         // otherwise epakt_pos equals epakt.
         var epakt_pos = epakt - (epakt / 28) * (1 - (29 / (epakt + 1)) * ((21 - around) / 11));
         // wd is the weekday correction that moves d onto a Sunday.
         var wd = (year + year / 4 + epakt_pos + 2 - all + all / 4) % 7;
         var d = epakt_pos - wd;
         // n is 3 while d is below 4 and 4 otherwise. t turns d into a day of that month, so the
         // result is always d days after 28 March.
         var n = 3 + (d + 40) / 44;
         var t = d + 28 - 31 * (n / 4);
         return GetDate(year, n, t);
      }

      public static DateTimeOffset GetEasterMonday(int year)
      {
         return GetEaster(year) + TimeSpan.FromDays(1);
      }

      public static DateTimeOffset GetAscension(int year)
      {
         return GetEaster(year) + TimeSpan.FromDays(39);
      }

      public static DateTimeOffset GetPentecost(int year)
      {
         return GetEaster(year) + TimeSpan.FromDays(49);
      }

      public static DateTimeOffset GetWhitMonday(int year)
      {
         return GetEaster(year) + TimeSpan.FromDays(50);
      }

      public static DateTimeOffset GetCorpusChristi(int year)
      {
         return GetEaster(year) + TimeSpan.FromDays(60);
      }

      public static DateTimeOffset GetFirstOfAugust(int year)
      {
         return GetDate(year, 8, 1);
      }

      public static DateTimeOffset GetAssumptionDay(int year)
      {
         return GetDate(year, 8, 15);
      }

      public static DateTimeOffset GetAllhallows(int year)
      {
         return GetDate(year, 11, 1);
      }

      public static DateTimeOffset GetImmaculateConception(int year)
      {
         return GetDate(year, 12, 8);
      }

      public static DateTimeOffset GetChristmasEve(int year)
      {
         return GetDate(year, 12, 24);
      }

      public static DateTimeOffset GetChristmas(int year)
      {
         return GetDate(year, 12, 25);
      }

      public static DateTimeOffset GetStStephensDay(int year)
      {
         return GetDate(year, 12, 26);
      }
   }
}
