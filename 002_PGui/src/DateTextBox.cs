/*
 * Draws a date period as a 16-pixel-high box with a centered label, in two passes. The Prepare
 * mode maps the period's start and end through the scale, sets the box layout and measures the
 * text. The Normal mode then paints from that stored layout, so Prepare must run first. The other
 * modes draw nothing, and the size checks and PointInRect also use the last prepared layout.
 */
using System.Drawing;
using System.Runtime.Versioning;

using PGui.Graph;
using PGui.Util;

namespace PGui;

[SupportedOSPlatform("windows")]
public class DateTextBox
{
    private readonly TextGraph textObj = new();
    private readonly BoxGraph boxObj = new();
    public Period Period { get; }
    public Color Color { set => boxObj.Color = value; }
    public Color Color2 { set => boxObj.Color2 = value; }
    public float FillAngle { set => boxObj.FillAngle = value; }
    public bool BorderVisible { get => boxObj.BorderVisible; set => boxObj.BorderVisible = value; }
    public float BorderWidth { set => boxObj.BorderWidth = value; }
    public string Text { get => textObj.Text; set => textObj.Text = value; }

    private bool highlight = false;
    public bool Highlight
    {
        get => highlight;
        set
        {
            // Highlight and BorderWidth both write the box border width, so whichever is set last
            // wins.
            highlight = value;
            boxObj.BorderWidth = value ? 2 : 1;
        }
    }
    public bool ShowText = true;

    public DateTextBox(Period period)
    {
        Period = period;
        if (period.Duration == TimeSpan.Zero) throw new Exception("zero");
        // Replaces the text object from the field initializer with one whose text is centered
        // horizontally on Xref.
        textObj = new()
        {
            Format = { Alignment = StringAlignment.Center }
        };
    }

    public void Draw(
        float baseY,
        Graphics g,
        IProjectPlanScale scale,
        Elements.DrawMode drawMode)
    {
        switch (drawMode)
        {
            case Elements.DrawMode.Prepare:
                DrawPrepare(baseY, g, scale);
                break;
            case Elements.DrawMode.Milestone:
                break;
            case Elements.DrawMode.Activity:
                break;
            case Elements.DrawMode.Normal:
                DrawNormal(g);
                break;
            case Elements.DrawMode.Background:
                break;
        }
    }

    private void DrawPrepare(float baseY, Graphics g, IProjectPlanScale scale)
    {
        float fromX = scale.DateTimeOffsetToXAxis(Period.From);
        float toX = scale.DateTimeOffsetToXAxis(Period.To);
        float widthX = toX - fromX;
        const float heightY = 16;
        boxObj.X = fromX;
        boxObj.Y = baseY;
        boxObj.Width = widthX;
        boxObj.Height = heightY;
        // The text is anchored at the box midpoint: fromX 100 and toX 160 give width 60 and Xref
        // 130.
        textObj.Xref = fromX + (widthX / 2);
        textObj.Y = baseY;
        textObj.MeasureText(g);
    }

    public bool TextFitsInBox => textObj.Width < boxObj.Width;

    public bool BorderTooSmall => boxObj.Width <= 5;

    public bool WidthZero => boxObj.Width == 0;

    private void DrawNormal(Graphics g)
    {
        // The border is hidden for this draw only, when the box is 5 pixels wide or less, and the
        // saved setting is restored afterwards.
        bool borderVisible = boxObj.BorderVisible;
        if (BorderTooSmall) boxObj.BorderVisible = false;
        boxObj.Draw(g);
        boxObj.BorderVisible = borderVisible;
        // Text is drawn only when its measured width is strictly less than the box width.
        if (textObj.Width < boxObj.Width && ShowText) textObj.Draw(g);
    }

    public bool PointInRect(int x, int y)
    {
        return boxObj.PointInRect(x, y);
    }
}
