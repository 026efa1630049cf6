using System;

namespace PGui.SpecialDays
{
   /// <summary>
   /// One named special day; Holiday distinguishes a day off from a day that is only named.
   /// </summary>
   public class DayOff
   {
      /// <summary>
      /// Date is stored as given, so callers must pass the start of the day for lookups keyed by
      /// date to match.
      /// </summary>
      public DayOff(DateTimeOffset date, string name, bool holiday)
      {
         Date = date;
         Name = name;
         Holiday = holiday;
      }

      /// <summary>
      /// Gets date.
      /// </summary>
      /// <value>
      /// The date.
      /// </value>
      public DateTimeOffset Date { get; }

      /// <summary>
      /// Gets name.
      /// </summary>
      /// <value>
      /// The name.
      /// </value>
      public string           Name { get; }

      /// <summary>
      /// Gets a value indicating whether this instance is holiday.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is holiday; otherwise, <c>false</c>.
      /// </value>
      public bool   Holiday { get; }

   }
}
