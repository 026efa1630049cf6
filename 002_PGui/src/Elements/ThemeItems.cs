/*
 * Keeps theme items in insertion order and tracks the most recently added item that is not a
 * ThemeName.
 */
using System.Collections;
using System.Collections.Generic;

namespace PGui.Elements;

public class ThemeItems : IEnumerable<ThemeItem>
{
    public int Count => themeItems.Count;

    private readonly List<ThemeItem> themeItems = [];
    public ThemeItem LastAdded { get; private set; } = null;

    public void Add(ThemeItem themeItem)
    {
        themeItems.Add(themeItem);
        // ThemeName entries never become LastAdded, so adding a name does not replace the last
        // real item.
        if (themeItem is not ThemeName)
        {
            LastAdded = themeItem;
        }
    }

    public IEnumerator<ThemeItem> GetEnumerator() => themeItems.GetEnumerator();

    /// <summary>
    /// Removing an item does not reset LastAdded, which may still refer to the removed item.
    /// </summary>
    public void Remove(ThemeItem themeItem) => themeItems.Remove(themeItem);

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
