/*
 * Lists named special days that fall inside a window of noOfDays days from startDate, sorted by
 * date. Each entry comes from a generator that maps a year to a date. A generator either returns a
 * fixed day or an offset from Easter Sunday as computed by GetEaster. AddSpecialDay steps each
 * generator through the years of the window. The three-argument GetDays adds the caller's extra
 * days on top, and these replace a built-in entry on the same date.
 */
using System;
using System.Collections.Generic;

namespace PGui
{
    public class SpecialDays
    {
        /// <summary>
        /// Every entry is flagged as a holiday except the GetEpiphany one, which is listed but not
        /// subtracted by Period.WorkingDays.
        /// </summary>
        public static SortedList<DateTime, SpecialDay> GetDays(DateTime startDate, int noOfDays)
        {
            SortedList<DateTime, SpecialDay> specialDays = new SortedList<DateTime, SpecialDay>();

            // Feiertage (CH)
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetNewYear), "Neujahr", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetSaintBerchtold), "Berchtoldstag", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetEpiphany), "Heilige Drei Könige", false);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetAshWednesday), "Aschermittwoch", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetHolyThursday), "Hoher Donnerstag", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetGoodFriday), "Karfreitag", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetEaster), "Ostern", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetEasterMonday), "Ostermontag", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetAscension), "Auffahrt", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetPentCost), "Pfingsten", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetWhitMonday), "Pfingstmontag", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetCorpusChristi), "Fronleichnam", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetFirstOfAugust), "1. August", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetAssumptionDay), "Mariä Himmelfahrt", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetAllhallows), "Allerheiligen", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetAnnunciationDay), "Mariä Empfängnis", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetChristmasEve), "Heiligabend", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetChristmas), "Weihnachten", true);
            AddSpecialDay(specialDays, startDate, noOfDays, new GetDay(SpecialDays.GetStStephensDay), "Stephanstag", true);
            return specialDays;
        }

        public static SortedList<DateTime, SpecialDay> GetDays(DateTime startDate, int noOfDays, SortedList<DateTime, SpecialDay> moreDays)
        {
            SortedList<DateTime, SpecialDay> specialDays = GetDays(startDate, noOfDays);
            if (moreDays != null)
            {
                foreach (SpecialDay spD in moreDays.Values)
                {
                    // Extra days outside the same window are dropped. A null list just returns the
                    // built-in days.
                    if (spD.date >= startDate && spD.date < startDate.AddDays(noOfDays))
                    {
                        // SortedList.Add throws on an existing key, so the built-in entry is
                        // removed first.
                        if (specialDays.Keys.Contains(spD.date))
                            specialDays.Remove(spD.date);
                        specialDays.Add(spD.date, spD);
                    }
                }
            }
            return specialDays;
        }

        /// <summary>
        /// Starts in startDate's year and moves one year per pass until the generated date lies
        /// noOfDays or more after startDate; earlier dates of the first year are skipped. E.g. for
        /// New Year with a start on 1 March and 400 days, the first year's date is skipped. The
        /// next one (306 days on) is added, and the one after (671 or 672 days on) ends the loop.
        /// Two generators yielding the same date would make Add throw.
        /// </summary>
        private static void AddSpecialDay(SortedList<DateTime, SpecialDay> specialDays, DateTime startDate, int noOfDays, GetDay getDay, string text, bool holiday)
        {
            int startYear = startDate.Year;
            DateTime day;
            // The comparison uses the full startDate including time of day, so with a start after
            // midnight a special day on the start's own date is left out.
            while ((day = getDay(startYear++)) - startDate < new TimeSpan(noOfDays, 0, 0, 0))
            {
                if (day >= startDate)
                    specialDays.Add(day, new SpecialDay(day, text, holiday));
            }
        } 

        delegate DateTime GetDay(int year);

        public static DateTime GetNewYear(int year) { return new DateTime(year, 1, 1); }
        public static DateTime GetSaintBerchtold(int year) { return new DateTime(year, 1, 2); }
        public static DateTime GetEpiphany(int year) { return new DateTime(year, 1, 6); }

        public static DateTime GetAshWednesday(int year) { return GetEaster(year) - TimeSpan.FromDays(46); }
        public static DateTime GetHolyThursday(int year) { return GetEaster(year) - TimeSpan.FromDays(3); }
        public static DateTime GetGoodFriday(int year) { return GetEaster(year) - TimeSpan.FromDays(2); }
        /// <summary>
        /// Integer computation of Gregorian Easter Sunday: G is the year's place in a 19-year cycle
        /// and C the century. Divisions such as C / 4 are integer divisions before the cast, so
        /// Math.Floor changes nothing there. Month is 3 while L is below 4 and 4 from then on,
        /// where 31 is taken off the day, e.g. L = 3 gives month 3, day 31, and L = 5 gives month
        /// 4, day 2.
        /// </summary>
        public static DateTime GetEaster(int year)
        {
            int G = year % 19;
            int C = year / 100;
            int H = (C - (int)Math.Floor((double)(C / 4)) - (int)Math.Floor(((double)(8 * C + 13) / 25)) + 19 * G + 15) % 30;
            int I = H - (int)Math.Floor((double)(H / 28)) * (1 - (int)Math.Floor((double)(29 / (H + 1))) * (int)Math.Floor(((double)(21 - G) / 11)));
            int J = (year + (int)Math.Floor((double)(year / 4)) + I + 2 - C + (int)Math.Floor((double)(C / 4))) % 7;
            int L = I - J;
            int month = 3 + (int)Math.Floor((double)(L + 40) / 44);
            int day = L + 28 - 31 * (int)Math.Floor((double)(month / 4));
            return new DateTime(year, month, day);
        }
        public static DateTime GetEasterMonday(int year) { return GetEaster(year) + TimeSpan.FromDays(1); }
        /// <summary>
        /// Offsets from Easter Sunday: 39 days lands on a Thursday, 49 on a Sunday, and 50 and 60
        /// on a Monday and a Thursday. Entries on Sunday never reduce WorkingDays.
        /// </summary>
        public static DateTime GetAscension(int year) { return GetEaster(year) + TimeSpan.FromDays(39); }
        public static DateTime GetPentCost(int year) { return GetEaster(year) + TimeSpan.FromDays(49); }
        public static DateTime GetWhitMonday(int year) { return GetEaster(year) + TimeSpan.FromDays(50); }
        public static DateTime GetCorpusChristi(int year) { return GetEaster(year) + TimeSpan.FromDays(60); }
        public static DateTime GetFirstOfAugust(int year) { return new DateTime(year, 8, 1); }
        public static DateTime GetAssumptionDay(int year) { return new DateTime(year, 8, 15); } // Mariä Himmelfahrt
        public static DateTime GetAllhallows(int year) { return new DateTime(year, 11, 1); } // Allerheiligen
        public static DateTime GetAnnunciationDay(int year) { return new DateTime(year, 12, 8); } // Mariä Empfängnis
        public static DateTime GetChristmasEve(int year) { return new DateTime(year, 12, 24); }
        public static DateTime GetChristmas(int year) { return new DateTime(year, 12, 25); }
        public static DateTime GetStStephensDay(int year) { return new DateTime(year, 12, 26); }
    }
}
