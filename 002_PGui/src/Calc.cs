/*
 * Collects theme items whose text starts with any of several '+'-separated prefixes and writes one
 * summary line with their total calendar days and working days. AddIfApplies must be called for
 * each candidate item before Dump, and the extra days given to the constructor are passed to each
 * period's working-day count.
 */
using Microsoft.Win32;
using PGui.Elements;
using PGui.SpecialDays;
using PGui.Util;

namespace PGui;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
#pragma warning disable CA1416
public class Calc
{
    private string _filter;
    public List<ThemeItem> Items => _items;
    private SortedList<DateTimeOffset, DayOff> _moreDays;
    private List<string> _filterList = new();
    private List<ThemeItem> _items = new();

    public Calc(string filter, SortedList<DateTimeOffset, DayOff> moreDays)
    {
        _filter = filter;
        // For example, "Foo + bar" yields the prefixes "foo" and "bar". An empty filter yields a
        // single empty prefix, which every title starts with, so every item is then added.
        foreach (string s in _filter.Split('+'))
        {
            _filterList.Add(s.ToLower().Trim());
        }

        _moreDays = moreDays;
    }

    internal void AddIfApplies(ThemeItem item)
    {
        foreach (string f in _filterList)
        {
            // An item whose title matches several prefixes is added once, at its first match.
            if (item.Text.ToLower().StartsWith(f))
            {
                _items.Add(item);
                break;
            }
        }
    }

    internal void Dump(StreamWriter writer)
    {
        TimeSpan totalDuration = TimeSpan.Zero;
        double workingDays = 0;
        foreach (ThemeItem item in _items)
        {
            totalDuration = totalDuration.Add(item.Period.Duration);
            workingDays += item.Period.WorkingDays(_moreDays);
        }

        string filter = _filter.Trim() == "" ? "all" : _filter;
        // totalDuration.Days counts only the whole days of the summed durations, so a remaining
        // part of a day is dropped from the output.
        writer.WriteLine("{0}: {1} Tage, {2} Arbeitstage", filter, totalDuration.Days, workingDays);
    }
}
