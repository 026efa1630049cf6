/*
 * Draws a period of a theme as a box with a label and a dashed vertical guide line, within a
 * multi-pass drawing scheme. Draw runs once per DrawMode. The Prepare pass works out the positions
 * of boxGraph, textGraph and lineGraph from the scale, and the later passes only paint what
 * Prepare laid out, so Prepare has to run first. The Activity pass paints the box and label, the
 * Background pass paints the guide, and every pass also goes on to the base Draw. Hit testing uses
 * the box as placed by Prepare.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.Versioning;
using PGui.Const;
using PGui.Graph;
using PGui.Util;

namespace PGui.Elements;

[SupportedOSPlatform("windows")]
public class Activity : ThemeItem
{
    private readonly BoxGraph boxGraph = new();
    private readonly LineGraph lineGraph = new();


    public Activity(Period period)
    {
        Period = period;
        // Color must be set before DashStyle, because the LineGraph Color setter replaces the pen
        // and a dash style set earlier would be lost.
        lineGraph.Color = PGuiColor.Transparent(Color.LightGray);
        lineGraph.DashStyle = DashStyle.Dash;
    }

    public override bool Highlight
    {
        set
        {
            // A highlighted activity gets a 2-pixel box border instead of 1.
            boxGraph.BorderWidth = value ? 2 : 1;
            base.Highlight = value;
        }
    }

    /// <summary>
    /// Shown only when the period lasts at least MinLen.
    /// </summary>
    public override bool ShowLocal => Period.Duration >= MinLen;

    public override void Draw(float baseY, Graphics g, IProjectPlanScale scale, DrawMode drawMode)
    {
        switch (drawMode)
        {
            case DrawMode.Prepare:
                DrawPrepare(baseY, g, scale);
                break;
            case DrawMode.Milestone:
                break;
            case DrawMode.Activity:
                DrawActivity(g);
                break;
            case DrawMode.Normal:
                break;
            case DrawMode.Background:
                DrawBackground(g);
                break;
        }
        base.Draw(baseY, g, scale, drawMode);
    }

    private void DrawPrepare(float baseY, Graphics g, IProjectPlanScale scale)
    {
        var start = scale.DateTimeOffsetToXAxis(Period.From);
        var end = scale.DateTimeOffsetToXAxis(Period.To);
        var boxHeight = 16;

        // y and height are set before the Show check, so a hidden activity reports height 0.
        // boxHeight / 2 is integer division: with baseY 100 the box top is 92.
        y = baseY - boxHeight / 2;
        height = 0;
        if (!Show) return;

        boxGraph.X = start;
        // Width is measured in pixels between the mapped dates. SetShortText treats a width of 0
        // or less as leaving no room for text.
        boxGraph.Width = end - start;
        boxGraph.Y = y;
        boxGraph.Height = boxHeight;
        boxGraph.Color = Color;
        height = boxGraph.Height;

        if (ShortText)
        {
            SetShortText(g);
        }
        else
        {
            textGraph.SetText(TextPrintable, g);
        }

        if (ShowDuration)
        {
            // The duration goes on its own line above the label text.
            textGraph.SetText(Period.GetFullDurationString() + "\n" + textGraph.Text, g);
        }

        // The label anchor never goes left of x 10, so an activity that starts before the visible
        // range still has a readable label.
        textGraph.Xref = Math.Max(10, scale.DateTimeOffsetToXAxis(Period.From));

        // Normal spacing hangs the label below the box, top-aligned at baseY + 16. Narrow spacing
        // centres it vertically on the baseline, over the box. Any other value keeps the previous
        // Y.
        switch (ProjectPlan.Parser.ThemeSpacing)
        {
            case ThemeSpacing.Normal:
                textGraph.Y = baseY + 16;
                textGraph.Format.LineAlignment = StringAlignment.Near;
                break;
            case ThemeSpacing.Narrow:
                textGraph.Y = baseY;
                textGraph.Format.LineAlignment = StringAlignment.Center;
                break;
        }

        PlaceTextGraph();

        lineGraph.X = start;
        // The guide starts under the time line and ends at the top of the box: with MinY 0, time
        // line height 20 and baseY 100 it runs from 28 to 92.
        lineGraph.Y = scale.MinY + ProjectPlan.TimeLine.Height + boxHeight / 2;
        lineGraph.Width = 0;
        lineGraph.Height = baseY - boxHeight / 2 - lineGraph.Y;
        lineGraph.IsVisible = ProjectPlan.Parser.LinesVisible;
    }

    private void DrawActivity(Graphics g)
    {
        if (!Show) return;
        
        boxGraph.Draw(g);
        textGraph.Draw(g);
    }

    private void DrawBackground(Graphics g)
    {
        if (!Show) return;
        
        lineGraph.Draw(g);
    }

    public override bool PointInRect(int x, int y)
    {
        return boxGraph.PointInRect(x, y) || base.PointInRect(x, y);
    }

    private void SetShortText(Graphics g)
    {
        var t = FirstLine(TextPrintable);
        textGraph.SetText(t, g);
        // Cuts one character per pass and remeasures with "..." appended, for example "Design"
        // then "Desig...", until the text fits, runs out or the box has no width.
        while (t.Length > 0 && boxGraph.Width > 0 && textGraph.Width > boxGraph.Width)
        {
            t = t[..^1];
            textGraph.SetText(t + "...", g);
        }

        // The label is hidden when the box has no width or when even the shortest form is too
        // wide.
        textGraph.IsVisible = boxGraph.Width > 0 && textGraph.Width <= boxGraph.Width;
    }

    public override void Dump(string prefix, StreamWriter writer)
    {
        writer.Write(prefix + "Activity '{0}'", Text.Replace("\r\n", " "));
        // "jd:" adds the item's original theme when it now sits in a different theme.
        if (Theme != OriginalTheme)
            writer.Write(" (jd: {0}) ", OriginalTheme.Name.Text);

        // To is printed one day earlier, so the range reads as including its last day.
        writer.WriteLine(" ({0:d}..{1:d}) show: {2}", Period.From, Period.To - TimeSpan.FromDays(1), Show);
    }
}
