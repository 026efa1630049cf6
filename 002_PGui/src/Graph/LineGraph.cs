/*
 * Draws a straight segment from (X, Y) to (X + Width, Y + Height), for example a vertical guide
 * when Width is 0. Nothing is drawn when the item is not visible.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Versioning;

namespace PGui.Graph;

[SupportedOSPlatform("windows")]
public class LineGraph : GraphItem
{
    public Color Color
    {
        // A new solid pen is created here, so DashStyle has to be set after Color.
        set => _pen = new Pen(value);
    }

    public DashStyle DashStyle
    {
        set => _pen.DashStyle = value;
    }

    private Pen _pen = Pens.Black;    

    public override void Draw(Graphics g)
    {
        if (!IsVisible) return;
        
        g.DrawLine(_pen, X, Y, X + Width, Y + Height);
    }
}
