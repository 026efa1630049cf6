/*
 * Hit test with inclusive edges: with X 10 and Width 5, every x from 10 to 15 counts as inside.
 */
using System.Drawing;
using System.Runtime.Versioning;

namespace PGui.Graph;

public class GraphMath
{
    public static bool PointInRect(RectangleF rect, int x, int y)
    {
        return x >= rect.X
               && x <= rect.X + rect.Width
               && y >= rect.Y
               && y <= rect.Y + rect.Height;
    }
}
