using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using PGui.Util;

namespace PGui.Elements;

/// <summary>
/// A theme
/// </summary>
[SupportedOSPlatform("windows")]
public class Theme : IComparable<Theme>
{
    /// <summary>
    /// Show/hide this theme
    /// </summary>
    public virtual bool Show { get; set; } = true;

    /// <summary>
    /// The name of the theme
    /// </summary>
    public virtual ThemeName Name { get; } = new();


    /// <summary>
    /// The height of the theme
    /// </summary>
    public virtual float Height { get; set; } = 0;

    /// <summary>
    /// A list of ThemeItems
    /// </summary>
    public virtual ThemeItems ItemList { get; } = new();

    /// <summary>
    /// A prefix for the text of the ThemeItem
    /// </summary>
    public virtual string TextPrefix { get; set; } = "";

    /// <summary>
    /// The list of calc links within this theme
    /// </summary>
    public List<Calc> CalcList { get; } = new();

    public Color? Color
    {
        set { _color = value; }
        get => _color;
    }

    public virtual bool SomethingToShow
    {
        get
        {
            // A shown name is enough; otherwise at least one shown item is needed.
            if (Name.Show) return true;
            if (ItemList.Count == 0) return false;
            foreach (var item in Items)
                if (item.Show) return true;
            return false;
        }
    }

    public override string ToString() => Name.ToString();

    /// <summary>
    /// Show the duration 'From' - 'To' in the text of the activity 
    /// </summary>
    public virtual bool ShowDuration { get; set; }

    /// <summary>
    /// Gray out the weekends
    /// </summary>
    public virtual bool AreDaysOff { get; set; }

    /// <summary>
    /// Shorten the text so that it fits within the width of the activity, or show only its first line
    /// </summary>
    public virtual bool ShortText { get; set; }

    /// <summary>
    /// Use a Header color instead of another Theme
    /// </summary>
    public bool Header { get; set; }

    /// <summary>
    /// Join text of this activity with another theme
    /// </summary>
    public Theme JoinWithTheme { get; set; }

    /// <summary>
    /// Traverse the join path (defined by JoinWithTheme) and find the last theme in it, or null if there is none
    /// </summary>
    public Theme TopJoinWithTheme
    {
        get
        {
            // Records every theme passed, to detect a cycle in the join chain instead of looping
            // forever.
            var path = new SortedList<Theme, object>();
            var currentTheme = this;
            while (currentTheme.JoinWithTheme != null)
            {
                if (path.ContainsKey(currentTheme.JoinWithTheme))
                {
                    throw new ArgumentException($"Circular reference detected: {currentTheme} "
                                                + $"points to itself when resolving the TopJoinedWithTheme");
                }

                path.Add(currentTheme.JoinWithTheme, null);
                currentTheme = currentTheme.JoinWithTheme;
            }

            // Null when this theme joins nothing, so a theme is never its own top.
            return currentTheme != this ? currentTheme : null;
        }
    }


    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Color? _color = null;

    /// <summary>
    /// A list of ThemeName and all ThemeItems
    /// </summary>
    public virtual IEnumerable<ThemeItem> Items =>
        ArrayExtensions.OneItemArray(Name as ThemeItem).Concat(ItemList);

    /// <summary>
    /// Fetch the first item within the boundaries of the current DateRange of the ProjectPlan
    /// </summary>
    public ThemeItem FirstItemInDateRange
    {
        get
        {
            ThemeItem firstItem = null;
            foreach (var item in Items)
            {
                if (item.Show && item.StartInDateRange)
                {
                    // Items without a Period can only be chosen when none has been found yet, and give way
                    // to a later item with one.
                    if (firstItem == null || item.Period != null && (firstItem.Period == null || item.Period.From < firstItem.Period.From))
                    {
                        firstItem = item;
                    }
                }
            }

            return firstItem;
        }
    }

    /// <summary>
    /// The ProjectPlan this theme resides in
    /// </summary>
    public virtual ProjectPlan ProjectPlan { get; set; }

    public double Y { get; set; }

    public Theme()
    {
        Name.Theme = this;
    }

    /// <summary>
    /// Draw all ThemeItems in the ItemList
    /// </summary>
    public void Draw(float baseY, Graphics g, IProjectPlanScale scale, DrawMode drawMode)
    {
        // Height is rebuilt on every pass as the largest height of any item.
        Height = 0;
        Y = baseY;
        foreach (var themeItem in Items)
        {
            themeItem.Draw(baseY, g, scale, drawMode);
            Height = Math.Max(Height, themeItem.Height);
        }
    }

    /// <summary>
    /// Recolor the theme with the given color
    /// </summary>
    public void Recolor(string colorStr)
    {
        var colorFromStr = PGuiColor.FromName(colorStr, out var knownColor);
        // An unknown color name leaves all colors unchanged.
        if (!knownColor) return;

        foreach (var item in Items) item.Color = colorFromStr;
    }

    /// <summary>
    /// Write a diagnostically useful text to the writer
    /// </summary>
    public void Dump(string prefix, StreamWriter writer)
    {
        writer.WriteLine(prefix + "Theme '{0}'", Name.Text);
        foreach (var themeItem in Items) themeItem.Dump(prefix + "\t", writer);
        // Dumps every theme further along the join chain, each with a "jd: " prefix.
        for (var joinWith = JoinWithTheme;
             joinWith != null;
             joinWith = joinWith.JoinWithTheme)
        {
            joinWith.Dump(prefix + "jd: ", writer);
        }
    }

    /// <summary>
    /// Orders by hash code, so the order is arbitrary but stable for a theme's lifetime; used as
    /// the key order of sorted lists.
    /// </summary>
    public int CompareTo(Theme other) => this.GetHashCode().CompareTo(other.GetHashCode());

    /// <summary>
    /// Compares names ignoring case under the current culture; two null names count as equal.
    /// </summary>
    public bool EqualByName(Theme otherTheme) => string.Equals(Name?.Text, otherTheme?.Name?.Text,
                        StringComparison.CurrentCultureIgnoreCase);

    public bool EqualByName(string otherThemeName) => string.Equals(Name?.Text, otherThemeName,
                                                                    StringComparison.CurrentCultureIgnoreCase);
}
