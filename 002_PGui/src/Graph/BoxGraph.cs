/*
 * Draws a rectangle at X, Y, filled with a gradient from Color2 to Color at FillAngle degrees,
 * then an optional outline.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PGui.Graph
{
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
	public class BoxGraph : GraphItem
	{
		/// <summary>
		/// Setting a width replaces the pen, so the outline stays black.
		/// </summary>
		public float BorderWidth { set => _pen = new(_defaultColor, value); }

		public Color Color = Color.White;
		public Color Color2 = Color.Transparent;

		public float FillAngle = 90;

		public bool BorderVisible = true;
		private Pen _pen = new(_defaultColor, 1);

		private static Color _defaultColor = Color.Black;

		public BoxGraph()
		{
		}

		public override void Draw(Graphics g)
		{
			if (!IsVisible)
				return;

			// A zero width or height skips the fill, but the outline is still drawn if enabled.
			if (Width != 0 && Height != 0)
			{
				using LinearGradientBrush lgb = new(_rect, Color2, Color, FillAngle);
				g.FillRectangle(lgb, X, Y, Width, Height);
			}

			if (BorderVisible)
				g.DrawRectangle(_pen, X, Y, Width, Height);
		}

	}
}
