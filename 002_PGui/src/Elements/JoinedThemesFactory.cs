/*
 * Groups themes under the last theme of their JoinWithTheme chain, building one JoinedTheme for
 * each listed theme that has no join target and giving it the themes that resolve to it. Circular
 * chains throw while TopJoinWithTheme is being resolved.
 */
using System.Linq;
using PGui.Util;

namespace PGui.Elements;

internal class JoinedThemesFactory
{
    public static JoinedTheme[] GetFrom(IEnumerable<Theme> themes)
    {
        themes.ToList().ForEach(AssertNotJoinedTheme);

        // Reading a missing key yields a new empty list.
        var joinList = new SortedList2<Theme, List<Theme>> { DefaultValue = theme => [] };

        foreach (var theme in themes)
        {
            var joinedThemeTop = theme.TopJoinWithTheme;
            if (joinedThemeTop == null)
            {
                // The discarded read registers a top theme even when nothing joins to it.
                _ = joinList[theme];
            }
            else
            {
                joinList[joinedThemeTop].Add(theme);
            }
        }

        // Results follow the input order. A top theme that is not itself in the input gets no
        // JoinedTheme.
        var joinedThemes = themes
            .Where(theme => joinList.ContainsKey(theme))
            .Select(topJoinWithTheme => new JoinedTheme(topJoinWithTheme, joinList[topJoinWithTheme].ToArray()))
            .ToArray();
        return joinedThemes;
    }

    private static void AssertNotJoinedTheme(Theme theme)
    {
        if (theme is JoinedTheme)
        {
            throw new ArgumentException("Do not use a JoinedTheme within another JoinedTheme");
        }
    }
}
