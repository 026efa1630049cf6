/*
 * Draws a theme's label near the left edge with a dashed light-gray line running right to the
 * theme's first item in range. Draw dispatches by layer: the Prepare pass measures the text,
 * positions label and line and sets the height, then the Theme and Background passes paint the
 * text and the line. Those paint passes use positions computed in Prepare, so Prepare has to run
 * first. Nothing is painted, and the height stays 0, when the theme has nothing to show or Show is
 * false.
 */
using PGui.Graph;
using PGui.Util;

using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Runtime.Versioning;

namespace PGui.Elements;


/// <summary>
/// ThemeName is referenced via Theme and is used to draw the theme name on the left side of the screen.
/// </summary>
[SupportedOSPlatform("windows")]
public class ThemeName : ThemeItem {

    public override Theme Theme { get; set; }

    public override bool Highlight {
        set {
            textGraph.Color = value ? Color.Blue : Color.Black;
        }
    }

    public override Period Period {
        // Built fresh from the parser's full date range on each read; assigning a period throws.
        get => new Period(ProjectPlan.Parser.MinDate, ProjectPlan.Parser.MaxDate, adjustOrder: true);
        protected set => throw new NotImplementedException("Do not assign a period to ThemeName.");
    }

    protected override string TextPrefixPrintable => "";

    public override bool StartInDateRange => false;

    #region concrete instances

    private readonly LineGraph lineGraph = new LineGraph();

    public ThemeName() {
        textGraph.BackgroundColor = PGuiColor.White;
        lineGraph.Color = PGuiColor.Transparent(Color.LightGray);
        lineGraph.DashStyle = DashStyle.Dash;
        lineGraph.IsVisible = true;
        ShowLocal = false;
    }

    #endregion

    #region interface implementations

    public override void Draw(float baseY, Graphics g, IProjectPlanScale scale, DrawMode drawMode) {
        switch (drawMode) {
            case DrawMode.Prepare:
                DrawPrepare(baseY, g, scale);
                break;
            case DrawMode.Theme:
                DrawTheme(g);
                break;
            case DrawMode.Milestone:
                // ThemeName does not draw milestones
                break;
            case DrawMode.Activity:
                // ThemeName does not draw activities
                break;
            case DrawMode.Normal:
                // no additional normal-layer drawing for ThemeName
                break;
            case DrawMode.Background:
                DrawBackground(g);
                break;
        }
    }

    DateTimeOffset from;
    DateTimeOffset to;

    public void DrawPrepare(float baseY, Graphics g, IProjectPlanScale scale) {
        // Reset first so a hidden theme takes no vertical space; the text height is only used once
        // both visibility checks pass.
        height = 0;
        textGraph.SetText(TextPrintable, g);

        var endX = scale.DateTimeOffsetToXAxis(Theme.ProjectPlan.MaxDate);
        // With no item in the date range, the line's target falls back to the plan's end date, so
        // it runs to the right end.
        var fromX = Theme.FirstItemInDateRange == null ? endX : scale.DateTimeOffsetToXAxis(Theme.FirstItemInDateRange.Period.From);

        textGraph.Xref = 20;
        textGraph.Y = baseY - (textGraph.Height / 2);

        from = Theme.ProjectPlan.MinDate;
        to = scale.XAxisToDateTimeOffset(textGraph.X + textGraph.Width);

        if (!Theme.SomethingToShow) return;
        if (!Show) return;

        height = textGraph.Height;

        lineGraph.X = textGraph.X + textGraph.Width + 10;
        lineGraph.Y = baseY;
        lineGraph.Height = 0;
        // Leaves 10px gaps at both ends: a label ending at x=120 and a first item at x=400 give
        // X=130 and Width=260.
        lineGraph.Width = fromX - lineGraph.X - 10;
    }

    private void DrawTheme(Graphics g) {
        if (!Theme.SomethingToShow) return;
        if (!Show) return;

        textGraph.Draw(g);
    }

    private void DrawBackground(Graphics g) {
        if (!Theme.SomethingToShow) return;
        if (!Show) return;

        lineGraph.Draw(g);
    }

    public override void Dump(string prefix, StreamWriter writer) { }

    /// <summary>
    /// Hit-testing uses only the label, not the dashed line.
    /// </summary>
    public override bool PointInRect(int x, int y) => textGraph.PointInRect(x, y);

    public override string ToString() => TextPrintable;

    #endregion

}
