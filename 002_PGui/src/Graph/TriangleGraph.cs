/*
 * Draws a downward-pointing triangle filled with a top-to-bottom gradient from white to Color,
 * with a one-pixel black outline. Nothing is drawn when the item is not visible.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Versioning;

namespace PGui.Graph;

[SupportedOSPlatform("windows")]
public class TriangleGraph : GraphItem
{
    public Color Color = Color.White;

    private static Color _defaultColor = Color.Black;
    private Pen _pen = new Pen(_defaultColor, 1.0f);

    public override void Draw(Graphics g)
    {
        if (!IsVisible) return;

        // X is the horizontal centre. With X 50, Y 10, Width 10 and Height 8, the points are
        // (45,10), (50,18) and (55,10), and casting to int truncates any fractions.
        Point[] points = new Point[3];
        points[0] = new Point((int)(X - Width / 2), (int)Y);
        points[1] = new Point((int)X, (int)(Y + Height));
        points[2] = new Point((int)(X + Width / 2), (int)Y);
        using LinearGradientBrush brush = new LinearGradientBrush(_rect, Color.White, Color, 90.0f);
        g.FillPolygon(brush, points);
        g.DrawPolygon(_pen, points);
    }
}
