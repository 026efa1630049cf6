/*
 * Resolves a date from the theme item a resolver depends on. Each resolver built from an item
 * registers itself in the shared static list. GetDate returns the end of that item's period, or
 * today when there is no item. An InvalidOperationException raised while reading the period is
 * reported as a circular reference that names both items.
 */
using System;
using System.Collections.Generic;
using PGui.Elements;
using PGui.Util;

namespace PGui.Parser
{
   internal class DateResolver
   {
      public static List<DateResolver> dateResolvers = [];

      public ThemeItem Owner { get; set; }

      public virtual string OwnerName => Owner.ToString();

      public ThemeItem DependentOn { get; }

      public virtual string DependentOnName => DependentOn.ToString();

      public DateResolver(ThemeItem themeItem)
      {
         DependentOn = themeItem;
         dateResolvers.Add(this);
      }

      /// <summary>
      /// Leaves DependentOn null and skips registration in dateResolvers, so the base GetDate falls
      /// back to today.
      /// </summary>
      protected DateResolver()
      {}

      public virtual DateTimeOffset GetDate()
      {
         try
         {
            return DependentOn?.Period.To ?? DateLib.Today;
         }
         catch (InvalidOperationException)
         {
            throw new DateResolverException($"Circular reference in date resolution. ({OwnerName} -> {DependentOnName})");
         }
      }

      public override string ToString() => $"{Owner} -> {DependentOn}";
   }

   internal class DateResolverException(string message) : Exception(message);
}
