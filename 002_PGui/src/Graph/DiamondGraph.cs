/*
 * Draws a diamond inside the item's box, filled with a vertical gradient from white to Color and
 * outlined with a black pen.
 */
using System.Drawing.Drawing2D;
using System.Drawing;

namespace PGui.Graph
{
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
	public class DiamondGraph : GraphItem
	{
		public float BorderWidth { set => _pen = new(_defaultColor, value); }

		public Color Color = Color.White;
		private Pen _pen = new(_defaultColor, 1);

		private static Color _defaultColor = Color.Black;

		public DiamondGraph()
		{
		}

		public override void Draw(Graphics g)
		{
			if (!IsVisible)
				return;

			// The corners run top, left, bottom, right: with X=0, Y=0, Width=10 and Height=20 they
			// are (5,0), (0,10), (5,20) and (10,10).
			Point[] points = new Point[4];
			points[0] = new((int)(X + Width / 2), (int)Y);
			points[1] = new((int)X, (int)(Y + Height / 2));
			points[2] = new((int)(X + Width / 2), (int)(Y + Height));
			points[3] = new((int)(X + Width), (int)(Y + Height / 2));

			using LinearGradientBrush lgb = new(_rect, Color.White, Color, 90);

			g.FillPolygon(lgb, points);
			g.DrawPolygon(_pen, points);
		}

	}
}
