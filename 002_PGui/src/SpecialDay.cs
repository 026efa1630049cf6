/*
 * Plain holder for one dated entry with its name and whether it counts as a holiday, all set by
 * the constructor.
 */
using System;

namespace PGui
{
    public class SpecialDay
    {
        public DateTime date;
        public string name;
        public bool holiday;

        public SpecialDay(DateTime date, string name,bool holiday)
        {
            this.date = date;
            this.name = name;
            this.holiday = holiday;
        }
    }
}
