/*
 * Builds labelled boxes for up to four rows (year, month, week or day marks, day) spanning a
 * project plan's dates, then draws them above the chart. The constructor turns off finer rows when
 * the plan spans many calendar years, then generates items in row order. Draw runs a Prepare pass
 * to learn which boxes fit their text and border, hides text or borders for whole rows from that,
 * and then draws the rows that still show something. RowLayout maps each logical row to a drawn
 * position by skipping empty rows, and Height and the line Y values read whichever layout Draw
 * last built.
 */
using PGui.Graph;
using PGui.SpecialDays;
using PGui.Util;

namespace PGui;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class TimeLine
{
    public const int YEAR_ROW = 0;
    public const int MONTH_ROW = 1;
    public const int WEEK_ROW = 2;
    /// <summary>
    /// Weekend and special-day shading shares the week row, which RowLayout shows when either weeks
    /// or marks are enabled.
    /// </summary>
    public const int MARK_ROW = WEEK_ROW;
    public const int DAY_ROW = 3;
    public const int NO_OF_ROWS = 4;
    /// <summary>
    /// With only years and months drawn, this is 2 × 16 = 32.
    /// </summary>
    public int Height => layout.NoOfRowsToDraw * ROW_DISTANCE;
    public const int ROW_DISTANCE = 16;
    /// <summary>
    /// If years and months are drawn above it, the week row is drawn third, giving 2 × 16 + 1 = 33.
    /// </summary>
    public int WeekLineY => (layout.GetDrawRowNo(WEEK_ROW) * ROW_DISTANCE) + 1;
    public int DayLineY => (layout.GetDrawRowNo(DAY_ROW) * ROW_DISTANCE) + 1;
    public List<TimeLineItem> Items { get; } = [];
    readonly TimeLineConfig timeLineConfig;
    RowLayout layout;

    readonly ProjectPlan projectPlan;
    readonly SortedList<DateTimeOffset, DayOff> specialDays;

	public TimeLine(ProjectPlan projectPlan)
    {
        this.projectPlan = projectPlan;
        var min = projectPlan.MinDate;
        var max = projectPlan.MaxDate;
        int minYear = min.Year;
        int maxYear = max.Year;
        // This is a difference of calendar years, not of elapsed time: 2023-12-15 to 2024-01-10
        // gives 1.
        int noOfYears = maxYear - minYear;

        // Adjust the configuration depending on the length of the chart.
        timeLineConfig = new TimeLineConfig(
            projectPlan.Parser.TimeLineConfig.ShowYears,
            noOfYears <= 20 && projectPlan.Parser.TimeLineConfig.ShowMonths,
            noOfYears <= 2 && projectPlan.Parser.TimeLineConfig.ShowWeeks,
            noOfYears <= 1 && projectPlan.Parser.TimeLineConfig.ShowDays,
            noOfYears <= 5 && projectPlan.Parser.TimeLineConfig.MarkOtherDays);

        // Built from the trimmed configuration, so Height is valid straight after construction.
        // Draw replaces it later.
        layout = new RowLayout(timeLineConfig);

        if (timeLineConfig.ShowYears)
        {
            // We draw a year line
            for (int y = minYear; y <= maxYear; y++)
            {
                // Each year is clipped to the plan: min 2023-03-15 and max 2024-06-01 give boxes
                // 2023-03-15..2024-01-01 and 2024-01-01..2024-06-01. If max falls exactly on 1
                // January, the last box has zero length and is dropped.
                AddTimeLineYear(Max(DateLib.GetDate(y, 1, 1), min), Min(DateLib.GetDate(y + 1, 1, 1), max));
            }
        }
        if (timeLineConfig.ShowMonths)
        {
            // We draw a month line
            for (int y = minYear; y <= maxYear; y++)
            {
                // Months are generated per year with the same clipping, so a month never crosses a
                // year box.
                AddTimeLineMonths(Max(DateLib.GetDate(y, 1, 1), min), Min(DateLib.GetDate(y + 1, 1, 1), max));
            }
        }
        if (timeLineConfig.MarkOtherDays)
        {
            DateTimeOffset currentDate = min;
            TimeSpan span = max - min;
            Color color = Color.FromArgb(230, 230, 230);
            // A day is only marked when its DateTimeOffset equals a key in the list, so the time
            // of day of min carries into every lookup.
            specialDays = PublicHolidays.GetDays(min, span.Days, this.projectPlan.Parser.MoreSpecialDays);
            for (; currentDate < max; currentDate = currentDate+TimeSpan.FromDays(1))
            {
                if (specialDays.ContainsKey(currentDate))
                {
                    DayOff dayOff = specialDays[currentDate];
                    string text = dayOff.Name;
                    if (!dayOff.Holiday)
                        text += "\r\n(no holiday)";
                    // A special day gets a box in both the mark row and the day row. The day-row
                    // box is added before the day labels, so it sits earlier in Items and is drawn
                    // before them.
                    AddTimeLineTextBox(currentDate, currentDate+TimeSpan.FromDays(1), text, MARK_ROW, TimeLineItemType.SpecialDay, color, color, false);
                    AddTimeLineTextBox(currentDate, currentDate+TimeSpan.FromDays(1), text, DAY_ROW, TimeLineItemType.SpecialDay, color, color, false);
                }
                else if (currentDate.DayOfWeek == DayOfWeek.Saturday || currentDate.DayOfWeek == DayOfWeek.Sunday)
                {
                    // Weekends are shaded only in the mark row, with no text.
                    AddTimeLineTextBox(currentDate, currentDate + TimeSpan.FromDays(1), "", MARK_ROW, TimeLineItemType.Weekend, color, color, false);
                }
            }

        }
        if (timeLineConfig.ShowWeeks)
        {
            // We draw a week line
            DateTimeOffset startDate = DateLib.GetFirstMondayOfMonth(min.Month, min.Year);
            while (startDate < min) startDate += TimeSpan.FromDays(7);
            // Stepping back one week makes sure the week that contains min is covered. For min on
            // Wednesday the 10th with the first Monday on the 1st, the loop reaches the 15th and
            // this moves back to the 8th. The first box is then clipped to 10th..15th.
            startDate -= TimeSpan.FromDays(7);
            for (; startDate < max;)
            {
                DateTimeOffset endDate = startDate + TimeSpan.FromDays(7);
                DateTimeOffset start = Max(startDate, min);
                DateTimeOffset end = Min(endDate, max);
                // When min is itself a Monday, the first week clips to zero length and is skipped
                // here.
                if (end - start > TimeSpan.Zero)
                {
                    // The week number comes from the unclipped Monday, not from the clipped start.
                    AddTimeLineTextBox(start, end, DateLib.GetWeek(startDate).ToString(), WEEK_ROW, TimeLineItemType.Normal);
                }

                startDate = endDate;
            }
        }
        
        if (timeLineConfig.ShowDays)
        {
            // We draw a days line
            AddTimeLineDays(min, max);
        }
    }

    private void AddTimeLineYear(DateTimeOffset startDate, DateTimeOffset endDate)
    {
        AddTimeLineTextBox(
            startDate,
            endDate,
            startDate.Year.ToString(),
            YEAR_ROW,
            TimeLineItemType.Normal,
            Color.White,
            Color.LightSalmon,
            true);
    }

    private void AddTimeLineMonths(DateTimeOffset startDate, DateTimeOffset endDate)
    {
        var cycleDate = startDate;
        while (cycleDate < endDate)
        {
            int yearNextMonth = cycleDate.Year;
            // December rolls over to January of the next year.
            int nextMonth = cycleDate.Month + 1;
            if (nextMonth > 12)
            {
                nextMonth -= 12;
                yearNextMonth++;
            }

            var nextDate = DateLib.GetDate(yearNextMonth, nextMonth, 1);
            // The last month of each call is cut at endDate, which is either a year boundary or
            // max.
            AddTimeLineTextBox(cycleDate, Min(nextDate, endDate), cycleDate.ToString("MMM"), MONTH_ROW, TimeLineItemType.Normal);
            cycleDate = nextDate;
        }
    }

    private void AddTimeLineDays(DateTimeOffset startDate, DateTimeOffset endDate)
    {
        var cycleDate = startDate;
        while (cycleDate < endDate)
        {
            var nextDate = cycleDate + TimeSpan.FromDays(1);
            // Each box covers one day from cycleDate, so a time of day on min shifts every day box
            // by that time.
            AddTimeLineTextBox(cycleDate, nextDate, cycleDate.ToString("dd"), DAY_ROW, TimeLineItemType.Normal);
            cycleDate += TimeSpan.FromDays(1);
        }
    }

    private void AddTimeLineTextBox(
        DateTimeOffset startDate, 
        DateTimeOffset endDate, 
        string text, 
        int line, 
        TimeLineItemType itemType)
    {
        // Normal boxes default to a transparent fill with a visible border.
        AddTimeLineTextBox(startDate, endDate, text, line, itemType, Color.Transparent, Color.Transparent, true);
    }

    private void AddTimeLineTextBox(
        DateTimeOffset startDate, 
        DateTimeOffset endDate, 
        string text, 
        int line, 
        TimeLineItemType itemType,
        Color color,
        Color color2,
        bool borderVisible)
    {
        Period period = new Period(startDate, endDate);
        // Zero-length boxes are dropped. Period swaps reversed dates, so a start after the end
        // still gives a box.
        if (period.Duration == TimeSpan.Zero) return;
        TimeLineItem item = new TimeLineItem(period, line, itemType)
        {
            Color = color,
            Color2 = color2,
            FillAngle = 180f,
            BorderVisible = borderVisible,
            Text = text,
        };
        this.Items.Add(item);
    }

    public static DateTimeOffset Min(DateTimeOffset d1, DateTimeOffset d2) => d1 < d2 ? d1 : d2;
    public static DateTimeOffset Max(DateTimeOffset d1, DateTimeOffset d2) => d1 > d2 ? d1 : d2;

    void DrawTodayMarkers(float baseY, Graphics g, IProjectPlanScale scale)
    {
        var today = DateLib.Today;
        // Markers appear only when today lies within the plan, including both ends.
        if (today >= projectPlan.MinDate && today <= projectPlan.MaxDate)
        {
            TriangleGraph td = new()
            {
                X = scale.DateTimeOffsetToXAxis(today),
                Y = baseY,
                Width = 7,
                Height = 10,
                Color = Color.Red
            };
            td.Draw(g);
            // The second marker sits at scale.MaxY with a negative Height, unlike the first, which
            // sits at baseY.
            TriangleGraph td2 = new()
            {
                X = scale.DateTimeOffsetToXAxis(today),
                Y = scale.MaxY,
                Width = 7,
                Height = -10,
                Color = Color.Red
            };
            td2.Draw(g);
        }
    }

    /// <summary>
    /// Draw the time line.
    /// </summary>
    /// <param name="baseY">The base y value (top value of the time line that fixes this position)</param>
    public void Draw(float baseY, Graphics g, IProjectPlanScale scale)
    {
        var minX = scale.DateTimeOffsetToXAxis(projectPlan.MinDate);
        var maxX = scale.DateTimeOffsetToXAxis(projectPlan.MaxDate);

        // A fresh layout discards the previous Draw's hidden text and border flags, so the Prepare
        // pass positions rows from the configuration alone.
        layout = new RowLayout(timeLineConfig);

        foreach (var item in this.Items)
        {
            item.Draw(baseY + layout.GetDrawRowNo(item.Row) * ROW_DISTANCE, g, scale, Elements.DrawMode.Prepare);
            if (HasWidth(item))
            {
                if (item.ItemType == TimeLineItemType.Normal)
                {
                    // Each row builds a string with one character per Normal item that has width:
                    // "." if its text fits, " " if not.
                    layout[item.Row].TextFitsInBox += item.TextFitsInBox ? "." : " ";
                    layout[item.Row].BorderVisible += !item.BorderTooSmall ? "." : " ";
                }
            }
        }

        for (int i = 0; i < NO_OF_ROWS; i++)
        {
            // The text is hidden for the whole row when a misfit sits between fitting boxes or two
            // misfits are adjacent. "..  ." and ".. .." hide the text, while a single misfit at
            // either end, as in " ..." or "... ", keeps it.
            if (layout[i].TextFitsInBox.Contains(". .") || layout[i].TextFitsInBox.Contains("  "))
            {
                layout[i].ShowText = false;
            }
            if (layout[i].BorderVisible.Contains(". .") || layout[i].BorderVisible.Contains("  "))
            {
                layout[i].ShowBorder = false;
            }
        }

        // This uses the updated layout, so a row that lost both text and border is skipped and the
        // rows below it move up.
        foreach (var item in Items.Where(item => layout[item.Row].SomethingToDraw))
        {
            // Special-day and weekend items keep their own text and border settings.
            if (item.ItemType == TimeLineItemType.Normal)
            {
                item.ShowText = layout[item.Row].ShowText;
                item.BorderVisible = layout[item.Row].ShowBorder;
            }
            item.Draw(baseY + layout.GetDrawRowNo(item.Row) * ROW_DISTANCE, g, scale, Elements.DrawMode.Normal);
            g.DrawRectangle(Pens.Black, minX, baseY + layout.GetDrawRowNo(item.Row) * ROW_DISTANCE, maxX - minX, ROW_DISTANCE);
        }

        // The today markers sit on the lower edge of the time line, using Height from the updated
        // layout.
        DrawTodayMarkers(baseY + Height, g, scale);
        
        // The outer frame runs from the top of the time line down to one pixel above scale.MaxY.
        g.DrawRectangle(Pens.Black, minX, baseY, maxX - minX, scale.MaxY - baseY - 1f);
    }

    class RowLayoutItem
    {
        public string TextFitsInBox { get; set; } = "";
        public bool ShowText { get; set; } = true;
        public string BorderVisible { get; set; } = "";
        public bool ShowBorder { get; set; } = true;
        public bool ShowAsConfigured { get; set; } = true;
        /// <summary>
        /// A row is drawn only if it is enabled and has either text or a border left to show.
        /// </summary>
        public bool SomethingToDraw => ShowAsConfigured && (ShowText || ShowBorder);
    }

    class RowLayout
    {
        readonly RowLayoutItem[] items;

        public RowLayoutItem this[int index] => items[index];

        /// <summary>
        /// Counting the visible rows above a position one past the last row gives the total number
        /// of drawn rows.
        /// </summary>
        public int NoOfRowsToDraw => GetDrawRowNo(NO_OF_ROWS);

        public RowLayout(TimeLineConfig timeLineConfig)
        {
            items = new RowLayoutItem[NO_OF_ROWS];
            for (int i = 0; i < NO_OF_ROWS; i++)
            {
                items[i] = new RowLayoutItem();
            }
            items[YEAR_ROW].ShowAsConfigured = timeLineConfig.ShowYears;
            items[MONTH_ROW].ShowAsConfigured = timeLineConfig.ShowMonths;
            items[WEEK_ROW].ShowAsConfigured = timeLineConfig.ShowWeeks || timeLineConfig.MarkOtherDays;
            items[DAY_ROW].ShowAsConfigured = timeLineConfig.ShowDays;
        }

        /// <summary>
        /// This counts the visible rows above row. With years hidden and months shown, the month
        /// row draws at 0 and the week row at 1.
        /// </summary>
        public int GetDrawRowNo(int row) => Enumerable.Range(0, row).Count(i => this[i].SomethingToDraw);
    }

    /// <summary>
    /// Items without width are left out of the fit strings, so they cannot hide a row's text or
    /// border.
    /// </summary>
    internal static bool HasWidth(TimeLineItem item) => !item.WidthZero;
}
