/*
 * Checks ProjectPlanParser on plan files written to fresh temp folders by the Plans helpers, whose
 * Item and Theme lookups demand exactly one match. The lines covered are theme headings ending in
 * ':', option lines under a theme, and items built from a start (a date, a reference or a period),
 * an optional offset and duration, an optional colour and the text. In the worked dates an end is
 * the first moment after the last day, so one day from the 1st ends on the 2nd.
 */
using System.Drawing;
using PGui.Elements;
using PGui.Parser;
using Xunit;
using static PGui.Tests.Plans;

namespace PGui.Tests;

public class ParserTests
{
    [Fact]
    public void PlanFileParsesIntoThemesAndItems()
    {
        // A line indented with a tab continues the previous item's text, joined by CRLF, and an
        // option line such as red under a theme colours its items.
        var parser = Parse(
            "title My plan",
            "",
            "Milestones:",
            "red",
            "01.03.2024 Start",
            "",
            "Work:",
            "Start 2w Build",
            "\tand test");

        Assert.Equal("My plan", parser.Title.Text);
        Assert.Equal(1, parser.Title.LineNo);
        Assert.Equal(new[] { "Milestones", "Work" }, parser.Themes.Select(theme => theme.Name.Text));

        var start = Assert.IsType<Milestone>(parser.Theme("Milestones").ItemList.Single());
        Assert.Equal(Day(2024, 3, 1), start.Period.From);
        Assert.Equal(Color.Red.ToArgb(), start.Color.ToArgb());

        var build = Assert.IsType<Activity>(parser.Theme("Work").ItemList.Single());
        Assert.Equal("Build\r\nand test", build.Text);
        // Start is a milestone, so it ends on its own day; Build begins on 1 March, and two weeks,
        // 14 days, take it to 15 March.
        Assert.Equal(new[] { Day(2024, 3, 1), Day(2024, 3, 15) }, new[] { build.Period.From, build.Period.To });
        Assert.Equal(8, build.Statement.LineNo);
        Assert.Equal("plan.txtp", build.Statement.File.Name);
        Assert.False(build.Warning);
    }

    /// <summary>
    /// KW12-24 is week 12 of 2024, whose Monday is 18 March, and Mi/ picks a weekday in that week
    /// two days later, the 20th; a bare year starts on 1 January and a quarter on the first day of
    /// its first month.
    /// </summary>
    [Theory]
    [InlineData("2024 1d A", 2024, 1, 1)]
    [InlineData("mar-24 1d A", 2024, 3, 1)]
    [InlineData("Okt-2024 1d A", 2024, 10, 1)]
    [InlineData("15.03.2024 1d A", 2024, 3, 15)]
    [InlineData("KW12-24 1d A", 2024, 3, 18)]
    [InlineData("Q3-24 1d A", 2024, 7, 1)]
    [InlineData("Mi/12-24 1d A", 2024, 3, 20)]
    public void DateForms(string line, int year, int month, int day)
    {
        var item = Parse(line).Item("A");
        Assert.Equal(Day(year, month, day), item.Period.From);
        Assert.False(item.Warning);
    }

    [Fact]
    public void DatesWithoutYearTakeTheYearNearestThePreviousEnd()
    {
        // A ends on 2 November 2024, and feb lies nearer to that as February 2025 than as February
        // 2024. C then ends on 2 March 2024, so week 50 falls in 2023 from Monday 11 December, and
        // after D, Q4 likewise starts on 1 October 2023.
        var parser = Parse("01.11.2024 1d A", "feb 1d B", "01.03.2024 1d C", "KW50 1d D", "Q4 1d E");
        Assert.Equal(Day(2025, 2, 1), parser.Item("B").Period.From);
        Assert.Equal(Day(2023, 12, 11), parser.Item("D").Period.From);
        Assert.Equal(Day(2023, 10, 1), parser.Item("E").Period.From);
    }

    [Fact]
    public void PeriodsIncludeTheirEndAndMayLeaveOutTheStart()
    {
        var parser = Parse(
            "mar-24..apr-24 A",
            "01.03.2024..05.03.2024 B",
            "01.03.2024 1w C",
            "..apr-24 D",
            "nov..feb-25 E",
            "2024..2025 F");
        // apr-24 as an end covers all of April, so A ends on 1 May; in the same way 2024..2025
        // ends on 1 January 2026.
        Assert.Equal((Day(2024, 3, 1), Day(2024, 5, 1)), Range(parser.Item("A")));
        Assert.Equal((Day(2024, 3, 1), Day(2024, 3, 6)), Range(parser.Item("B")));
        // D has no start and begins where C ends: 1 March plus one week is 8 March.
        Assert.Equal((Day(2024, 3, 8), Day(2024, 5, 1)), Range(parser.Item("D")));
        Assert.Equal((Day(2024, 11, 1), Day(2025, 3, 1)), Range(parser.Item("E")));
        Assert.Equal((Day(2024, 1, 1), Day(2026, 1, 1)), Range(parser.Item("F")));
    }

    private static (DateTimeOffset, DateTimeOffset) Range(ThemeItem item) => (item.Period.From, item.Period.To);

    [Fact]
    public void OffsetMovesTheStartAndDurationGivesTheLength()
    {
        var parser = Parse(
            "01.03.2024 -1m 3w A",
            "01.03.2024 2w B",
            "01.03.2024 -2w C",
            "01.03.2024 2w3d green D",
            "01.03.2024 E",
            "01.03.2024  2w F");
        // The -1m offset moves the start 30 days back, from 1 March 2024 to 31 January, and three
        // weeks, 21 days, then end A on 21 February.
        Assert.Equal((Day(2024, 1, 31), Day(2024, 2, 21)), Range(parser.Item("A")));
        Assert.IsType<Activity>(parser.Item("B"));
        Assert.Equal((Day(2024, 3, 1), Day(2024, 3, 15)), Range(parser.Item("B")));
        // A lone negative amount makes the item end on the date: 1 March less 14 days gives a
        // start of 16 February.
        Assert.Equal((Day(2024, 2, 16), Day(2024, 3, 1)), Range(parser.Item("C")));
        Assert.Equal((Day(2024, 3, 1), Day(2024, 3, 18)), Range(parser.Item("D")));
        Assert.Equal(Color.Green.ToArgb(), parser.Item("D").Color.ToArgb());
        Assert.IsType<Milestone>(parser.Item("E"));
        Assert.Equal((Day(2024, 3, 1), Day(2024, 3, 15)), Range(parser.Item("F")));
    }

    [Fact]
    public void ReferencesUseTheEndOrWithADotTheStartOfAnotherItem()
    {
        var parser = Parse(
            "01.03.2024 2w Alpha: first",
            "Alpha 1w Beta",
            ".Alpha 1w Gamma",
            ". 1w Delta",
            "first 1d Epsilon",
            "Nowhere 1w Lost");
        Assert.Equal(Day(2024, 3, 15), parser.Item("Beta").Period.From);
        // Beta starts at Alpha's end, 15 March, and the leading dot in .Alpha takes Alpha's start
        // instead.
        Assert.Equal(Day(2024, 3, 1), parser.Item("Gamma").Period.From);
        Assert.Equal(Day(2024, 3, 1), parser.Item("Delta").Period.From);
        // The word after Alpha's colon also names Alpha, so first yields Alpha's end as well.
        Assert.Equal(Day(2024, 3, 15), parser.Item("Epsilon").Period.From);
        Assert.True(parser.AllItems().Single(item => item.Text.EndsWith("Lost")).Warning);
    }

    [Fact]
    public void ForwardReferencesAreResolvedAtTheEnd()
    {
        var parser = Parse("Later 1w First", "01.05.2024 1w Later thing");
        var first = parser.Item("First");
        Assert.False(first.Warning);
        // Later is defined on the next line; once it is known, First starts at its end, 1 May plus
        // a week, and lasts one week to 15 May.
        Assert.Equal((Day(2024, 5, 8), Day(2024, 5, 15)), Range(first));
    }

    [Fact]
    public void ThemeOptions()
    {
        var parser = Parse(
            "Colored:",
            "red",
            "showname",
            "showduration",
            "shorttext",
            "prefix P",
            "01.02.2024 1w Boxed",
            "Gone:",
            "noshow",
            "01.03.2024 1w Hidden",
            "Joined:",
            "join Colored",
            "01.04.2024 1w Joined item",
            "Head:",
            "header",
            "01.01.2024 H",
            "Colored:",
            "recolor blue");

        // Gone (noshow) and Joined (join) are not listed, and Head, marked header, comes before
        // Colored although it is declared after it; the second Colored heading adds to the
        // existing theme.
        Assert.Equal(new[] { "Head", "Colored" }, parser.Themes.Select(theme => theme.Name.Text));
        var colored = parser.Theme("Colored");
        Assert.True(colored.Name.Show);
        Assert.False(parser.Theme("Head").Name.Show);

        var boxed = parser.Item("P: Boxed");
        Assert.True(boxed.ShowDuration);
        Assert.True(boxed.ShortText);
        Assert.Equal(Color.Blue.ToArgb(), boxed.Color.ToArgb());

        var joined = parser.Item("Joined item");
        // A joined item moves into Colored and keeps its own theme as OriginalTheme, so Colored
        // holds two items.
        Assert.Same(colored, joined.Theme);
        Assert.Equal("Joined", joined.OriginalTheme.Name.Text);
        Assert.Equal(2, colored.ItemList.Count);
    }

    [Fact]
    public void CalcCountsWorkingDaysOfMatchingItems()
    {
        var parser = Parse(
            "specialday 04.07.2024 Company day",
            "Work:",
            "calc Dev",
            "01.07.2024 1w Dev one",
            "08.07.2024 1w Test one");
        var file = Path.GetTempFileName();
        parser.DumpCalc(file);
        // calc Dev counts only items whose text matches Dev. Dev one runs seven days from Monday 1
        // July, and its five weekdays less the company day on the 4th leave 4 working days.
        Assert.Equal(new[] { "Theme 'Work'", "Dev: 7 Tage, 4 Arbeitstage" }, File.ReadAllLines(file));

        // Past its whole weeks the first period runs Friday to Tuesday over a weekend; 1 and 15
        // August are holidays, and the second period ends the day before 15 August.
        var summer = Parse(
            "Summer:",
            "calc T",
            "calc Design",
            "01.08.2025..30.09.2025 Test",
            "01.08.2025 2w Design");
        summer.DumpCalc(file);
        // Weekdays from 1 August to 30 September number 21 and 22, 43 in all, and the two holidays
        // leave 41; Design's 14 days hold 10 weekdays, and dropping 1 August gives 9.
        Assert.Equal(new[] { "Theme 'Summer'", "T: 61 Tage, 41 Arbeitstage", "Design: 14 Tage, 9 Arbeitstage" },
            File.ReadAllLines(file));
    }

    [Fact]
    public void SpecialDaysAreKeyedByMidnightAtOffsetZero()
    {
        var parser = Parse("specialday 14.05.2024 Company day", "specialday 15.05.2024 -Town fair", "specialday Nowhere x");
        Assert.Equal(new[] { Day(2024, 5, 14), Day(2024, 5, 15) }, parser.MoreSpecialDays.Keys);
        Assert.Equal("Company day", parser.MoreSpecialDays[Day(2024, 5, 14)].Name);
        Assert.True(parser.MoreSpecialDays[Day(2024, 5, 14)].Holiday);
        // A leading '-' marks a day that is not a holiday and is dropped from the name.
        Assert.Equal("Town fair", parser.MoreSpecialDays[Day(2024, 5, 15)].Name);
        Assert.False(parser.MoreSpecialDays[Day(2024, 5, 15)].Holiday);
        // A special day that cannot be resolved shows its theme, so the warning is seen.
        Assert.Contains(parser.Themes, theme => theme.Name.Text == "MoreSpecialDays");
    }

    [Fact]
    public void DateRangeAndTheDefaultRange()
    {
        var plain = Parse("daterange 2024..2024", "01.03.2024 1w A");
        Assert.Equal((Day(2024, 1, 1), Day(2025, 1, 1)), (plain.MinDate, plain.MaxDate));

        // A bound given by reference gets the margin of at least 7 days, a plain one does not.
        var byReference = Parse("daterange Kick..01.06.2024", "01.03.2024 1w Kick");
        // Kick ends on 8 March, and the 7-day margin takes the lower bound back to 1 March; the
        // plain 1 June ends after that day, on 2 June.
        Assert.Equal((Day(2024, 3, 1), Day(2024, 6, 2)), (byReference.MinDate, byReference.MaxDate));

        var byItems = Parse("01.03.2024 1w A", "01.04.2024 1w B");
        // Without daterange the range runs from the first start less 7 days, 23 February, to the
        // last end plus 7 days, 8 April to 15 April.
        Assert.Equal((Day(2024, 2, 23), Day(2024, 4, 15)), (byItems.MinDate, byItems.MaxDate));
        Assert.True(byItems.OriginalMinMaxDate);
    }

    [Fact]
    public void IncludeWithMinLenOrAndThemeSelection()
    {
        var folder = NewFolder();
        Write(folder, "sub.txtp",
            "Ext:", "01.01.2024 1w Short", "01.02.2024 3w Long",
            "Other:", "01.03.2024 3w Not taken");
        // minlen 2w hides included items shorter than two weeks, and Ext:Partner takes only Ext
        // under the name Partner, leaving Other out of the first include. The second include falls
        // back through or to sub.txtp, because missing.txtp does not exist, and takes Other.
        var plan = Write(folder, "plan.txtp",
            "include sub.txtp",
            "\tminlen 2w",
            "\tExt:Partner",
            "Mine:",
            "01.04.2024 1w Own short",
            "include missing.txtp",
            "\tor sub.txtp",
            "\tOther",
            "01.05.2024 1w After the include");

        var parser = new ProjectPlanParser(plan);

        Assert.Equal(new[] { "Partner", "Mine", "Other" }, parser.Themes.Select(theme => theme.Name.Text));
        Assert.False(parser.Item("Short").Show);
        Assert.True(parser.Item("Long").Show);
        Assert.True(parser.Item("Own short").Show);
        Assert.Equal("Partner", parser.Item("Long").Theme.Name.Text);
        // Lines after an include stay in the theme that was current before it.
        Assert.Equal("Mine", parser.Item("After the include").Theme.Name.Text);
        Assert.Equal(new[] { "plan.txtp", "sub.txtp", "sub.txtp" }, parser.Files.Select(file => file.Name));
    }

    [Fact]
    public void IncludeErrorsNameTheIncludeLine()
    {
        var folder = NewFolder();
        var a = Write(folder, "a.txtp", "01.01.2024 1w A", "include b.txtp");
        Write(folder, "b.txtp", "", "include a.txtp");
        var recursion = Assert.Throws<IncludeException>(() => new ProjectPlanParser(a));
        Assert.Equal("b.txtp", recursion.FileInfo.Name);
        Assert.Equal(2, recursion.LineNo);
        Assert.Contains("recursion", recursion.Message);

        // The lines after an include are read before it is performed; the error keeps its line.
        var missing = Assert.Throws<IncludeException>(() => new ProjectPlanParser(
            Write(folder, "c.txtp", "01.01.2024 1w A", "include none.txtp", "\tminlen 1w", "01.02.2024 1w B")));
        Assert.Equal(2, missing.LineNo);
        Assert.Contains("at line 2:", missing.Message);
    }
}
