/*
 * Checks how ProjectPlan moves, zooms and sets the shown date range of a parsed plan, how it draws
 * weekends, and how FuncTry retries. January2024 gives a range from 1 to 31 January, a 30-day
 * span, because the end covers the last day.
 */
using PGui.Util;
using Xunit;
using static PGui.Tests.Plans;

namespace PGui.Tests;

public class ProjectPlanTests
{
    private static ProjectPlan January2024() =>
        new(Parse("daterange 01.01.2024..30.01.2024", "Work:", "10.01.2024 1w A"));

    [Fact]
    public void SetTimeAxisKeepsWholeDaysAndRebuildsTheTimeLine()
    {
        var plan = January2024();
        var timeLine = plan.TimeLine;
        // Hours are cut off, so 13:00 and 02:00 both go back to the start of their day.
        plan.SetTimeAxis(Day(2024, 2, 1).AddHours(13), Day(2024, 3, 1).AddHours(2));
        Assert.Equal((Day(2024, 2, 1), Day(2024, 3, 1)), (plan.MinDate, plan.MaxDate));
        // The parser's range follows the change and is marked as no longer the original one.
        Assert.Equal((Day(2024, 2, 1), Day(2024, 3, 1)), (plan.Parser.MinDate, plan.Parser.MaxDate));
        Assert.False(plan.Parser.OriginalMinMaxDate);
        Assert.NotSame(timeLine, plan.TimeLine);
        Assert.Equal(Day(2024, 2, 1), plan.TimeLine.Items.Min(item => item.Period.From));
    }

    [Fact]
    public void MoveTimeAxisShiftsByAShareOfTheSpan()
    {
        var plan = January2024();
        // Half of 30 days is 15, so both ends move 15 days back, and +0.5 moves them forward
        // again.
        plan.MoveTimeAxis(-0.5);
        Assert.Equal((Day(2023, 12, 17), Day(2024, 1, 16)), (plan.MinDate, plan.MaxDate));
        plan.MoveTimeAxis(0.5);
        Assert.Equal((Day(2024, 1, 1), Day(2024, 1, 31)), (plan.MinDate, plan.MaxDate));
    }

    [Fact]
    public void ZoomTimeAxisKeepsTheDateUnderTheMouse()
    {
        var plan = January2024();
        // Doubling halves the span to 15 days and keeps 11 January at the same share of it, one
        // third: 6 to 21 January. Repeated doubling stops at a span of one day.
        plan.ZoomTimeAxis(Day(2024, 1, 11), 2);
        Assert.Equal((Day(2024, 1, 6), Day(2024, 1, 21)), (plan.MinDate, plan.MaxDate));
        plan.ZoomTimeAxis(Day(2024, 1, 11), 0.5);
        Assert.Equal((Day(2024, 1, 1), Day(2024, 1, 31)), (plan.MinDate, plan.MaxDate));
        for (var i = 0; i < 10; i++) plan.ZoomTimeAxis(Day(2024, 1, 11), 2);
        Assert.Equal(TimeSpan.FromDays(1), plan.MaxDate - plan.MinDate);
    }

    [Fact]
    public void WeekendsAreShadedAlsoWhenThePlanIsTooLongForTheWeeks()
    {
        var plan = new ProjectPlan(Parse("Work:", "01.03.2024 1w A", "01.03.2027 1w B"));
        using var panel = new ProjectPlanPanel { Width = 1200, Height = 300, ProjectPlan = plan };
        using var chart = panel.GetBitmap();
        // Counts pixels in the light grey used for weekends; a three-year plan on 1200 pixels must
        // still show at least 1000 of them.
        var shaded = Enumerable.Range(0, chart.Width).SelectMany(x => Enumerable.Range(0, chart.Height).Select(y => chart.GetPixel(x, y)))
                               .Count(pixel => pixel.ToArgb() == System.Drawing.Color.FromArgb(230, 230, 230).ToArgb());
        Assert.InRange(shaded, 1000, int.MaxValue);
    }
}

public class FuncTryTests
{
    [Fact]
    public void RetriesOnlyAcceptedExceptionsUpToTheGivenAttempts()
    {
        var attempts = 0;
        // FileNotFoundException derives from IOException, so it is retried: the first call throws
        // and the second returns 42.
        Assert.Equal(42, FuncTry.Run(() => ++attempts < 2 ? throw new FileNotFoundException() : 42, 3, 1, typeof(IOException)));
        Assert.Equal(2, attempts);

        attempts = 0;
        // When every attempt fails, the exception escapes after three attempts; an exception of
        // another type escapes after the first.
        Assert.Throws<IOException>(() => FuncTry.Run<int>(() => { attempts++; throw new IOException(); }, 3, 1, typeof(IOException)));
        Assert.Equal(3, attempts);

        attempts = 0;
        Assert.Throws<InvalidOperationException>(() => FuncTry.Run<int>(() => { attempts++; throw new InvalidOperationException(); }, 3, 1, typeof(IOException)));
        Assert.Equal(1, attempts);
    }
}
