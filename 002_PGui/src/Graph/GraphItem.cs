using System.Drawing;

namespace PGui.Graph;

/// <summary>
/// Base of every drawn shape: its bounds are kept in one rectangle, which the gradient brushes of
/// the shapes are built from.
/// </summary>
public abstract class GraphItem
{
    protected RectangleF _rect;

    public float X { get => _rect.X; set => _rect.X = value; }
    public float Y { get => _rect.Y; set => _rect.Y = value; }
    public float Width { get => _rect.Width; set => _rect.Width = value; }
    public float Height { get => _rect.Height; set => _rect.Height = value; }

    public bool IsVisible { get; set; } = true;

    public bool PointInRect(int x, int y) => GraphMath.PointInRect(_rect, x, y);

    public bool IntersectsWith(GraphItem other) => _rect.IntersectsWith(other._rect);

    public abstract void Draw(Graphics g);
}
