/*
 * String helpers for writing an XDocument with its XML declaration, prefixing each string, and
 * joining strings with a delimiter. Null sequences come back as null from Prefix and the joins,
 * while a null document throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PGui.Util
{
   internal static class StringExtensions
   {
      /// <summary>
      /// XDocument.ToString omits the declaration, so it is prepended with a line break. A document
      /// without a declaration starts with just the line break.
      /// </summary>
      public static string ToStringWithDeclaration(this XDocument doc)
         => doc == null ? throw new ArgumentNullException(nameof(doc))
                        : doc.Declaration?.ToString() + Environment.NewLine + doc;

      /// <summary>
      /// The prefix is applied lazily as the result is enumerated.
      /// </summary>
      public static IEnumerable<string> Prefix(this IEnumerable<string> values, string prefix)
         => values?.Select(s => prefix + s);

      public static string NewLineDelimitedString(this IEnumerable<string> values) => DelimitedString(values, "\n");

      public static string CommaDelimitedString(this IEnumerable<string> values) => DelimitedString(values, ", ");

      public static string SpaceDelimitedString(this IEnumerable<string> values) => DelimitedString(values, " ");

      public static string DelimitedString(this IEnumerable<string> values, string delimiter)
         => values switch
         {
            null => null,
            _ => string.Join(delimiter, values)
         };

   }   
}
