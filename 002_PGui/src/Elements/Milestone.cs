/*
 * Draws a single date as a diamond centred on the x position of Period.From, with a centred label
 * below it. It uses the same pass scheme as activities: Prepare lays out the diamond and text, the
 * Milestone pass paints them, the other passes paint nothing here, and every pass also calls the
 * base Draw.
 */
using System.Drawing;
using System.IO;
using System.Runtime.Versioning;
using PGui.Const;
using PGui.Graph;
using PGui.Util;

namespace PGui.Elements;

[SupportedOSPlatform("windows")]
public class Milestone : ThemeItem
{
    private readonly DiamondGraph diamondGraph = new();

    public Milestone(Period period)
    {
        Period = period;
        // Center alignment makes Xref the middle of the label, so the text sits centred under the
        // diamond.
        textGraph.Format.Alignment = StringAlignment.Center;
    }

    public override bool Highlight
    {
        set
        {
            diamondGraph.BorderWidth = value ? 2 : 1;
            base.Highlight = value;
        }
    }

    public override void Draw(float baseY, Graphics g, IProjectPlanScale scale, DrawMode drawMode)
    {
        switch (drawMode)
        {
            case DrawMode.Prepare:
                DrawPrepare(baseY, g, scale);
                break;
            case DrawMode.Milestone:
                DrawMilestone(g);
                break;
            case DrawMode.Activity:
                break;
            case DrawMode.Normal:
                break;
            case DrawMode.Background:
                break;
        }
        base.Draw(baseY, g, scale, drawMode);
    }

    private void DrawPrepare(float baseY, Graphics g, IProjectPlanScale scale)
    {
        var width = 14;
        var height = 14;
        var x = scale.DateTimeOffsetToXAxis(Period.From);
        // The local height shadows the field. With baseY 100 the top is 93, and the diamond spans
        // from x - 7 to x + 7.
        y = baseY - height / 2;
        // Zeroed before the Show check so that a hidden milestone takes no height in the theme.
        this.height = 0;
        if (!Show) return;
        
        this.height = height;

        diamondGraph.X = x - width/2;
        // The diamond is drawn one pixel lower than the stored y.
        diamondGraph.Y = y+1;
        diamondGraph.Width = width;
        diamondGraph.Height = height;
        diamondGraph.Color = Color;
        textGraph.SetText(ShortText ? FirstLine(TextPrintable) : TextPrintable, g);
        // The label anchor is kept at x 0 or more.
        textGraph.Xref = Math.Max(0, x);
        textGraph.Y = baseY + 16;
        // Narrow spacing leaves no room below the diamond, so the label is hidden.
        textGraph.IsVisible = ProjectPlan.Parser.ThemeSpacing != ThemeSpacing.Narrow;
        PlaceTextGraph();
    }

    private void DrawMilestone(Graphics g)
    {
        if (!Show) return;
        
        diamondGraph.Draw(g);
        textGraph.Draw(g);
    }

    public override bool PointInRect(int x, int y)
    {
        return diamondGraph.PointInRect(x, y) || base.PointInRect(x, y);
    }

    public override void Dump(string prefix, StreamWriter writer)
    {
        writer.Write(prefix + "Milestone '{0}'", Text.Replace("\r\n", " "));
        // Only From is printed, since a milestone marks a single date.
        writer.WriteLine(" ({0:d}) show: {1}", Period.From, Show);
    }
}
