/*
 * Draws an activity as a colored bar spanning its period, with a label and a dashed guide line,
 * across several draw passes. The Prepare pass computes all geometry and text. The Activity and
 * Background passes only paint what Prepare computed, so Prepare must run first. Every pass then
 * goes on to the base item, which places and paints the warning marker.
 */
using System;
using System.Drawing;
using System.IO;
using PGui.Graph;

namespace PGui {
	public class Activity : ThemeItem {
		public Activity(Period period) {
			_period = period;
			_lineGraph.Color = PGuiColor.Transparent(Color.LightGray);
			_lineGraph.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
		}

		public override bool Highlight {
			set {
				_boxGraph.BorderWidth = value ? 2 : 1;
				base.Highlight = value;
			}
		}

		public override void Draw(float baseY, Graphics g, ProjectPlanScale scale, DrawMode drawMode) {
			switch (drawMode) {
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
		
		private void DrawPrepare(float baseY, Graphics g, ProjectPlanScale scale) {
			float x1 = scale.DateTimeToXAxis(Period.StartDate.DateTime);
			float x2 = scale.DateTimeToXAxis(Period.EndDate.DateTime);
			// The bar is 16 units tall and centered on baseY, so _y sits 8 units above the
			// baseline.
			float boxY = 16;
			_y = baseY - boxY / 2;
			// Height starts at zero so that a hidden activity takes no vertical room in its row.
			_height = 0;
			
			if (!Show) return;
            _boxGraph.X = x1;
            _boxGraph.Width = x2 - x1;
            _boxGraph.Y = _y;
			_boxGraph.Height = boxY;
			_boxGraph.Color = Color;
			_height = _boxGraph.Height;

			if (ShortText)  SetShortText(g, scale); else _textGraph.SetText(TextPrintable, g);
			// The duration string becomes the first line, above the label text.
			if (ShowDuration) _textGraph.SetText(DateLib.GetDurationString(Period, ProjectPlan.Parser.MoreSpecialDays) + "\n" + _textGraph.Text, g);
			// The label starts at the bar's left edge but never left of x 10, so a bar starting
			// before the visible area still gets a readable label.
			_textGraph.Xref = Math.Max(10, scale.DateTimeToXAxis(Period.StartDate.DateTime));
			// Normal spacing puts the label 16 units below the baseline, while Narrow centers it
			// on the baseline over the bar.
			switch (this.ProjectPlan.Parser.ThemeSpacing) {
			case ThemeSpacing.Normal:	_textGraph.Y = baseY + 16; _textGraph.Format.LineAlignment = StringAlignment.Near; break;
			case ThemeSpacing.Narrow:	_textGraph.Y = baseY; _textGraph.Format.LineAlignment = StringAlignment.Center; break;
			}
			PlaceTextGraph();

			_lineGraph.X = x1;
			_lineGraph.Y = scale.MinY + ProjectPlan.TimeLine.Height + boxY / 2;
			_lineGraph.Width = 0;
			_lineGraph.Height = baseY - boxY / 2 - _lineGraph.Y;
			_lineGraph.IsVisible = ProjectPlan.Parser.LinesVisible;
		}


		private void DrawActivity(Graphics g) {
			if (!Show) return;
			_boxGraph.Draw(g);
			_textGraph.Draw(g);
		}

		private void DrawBackground(Graphics g) {
			if (!Show) return;
			_lineGraph.Draw(g);
		}

		private BoxGraph _boxGraph = new BoxGraph();

		private LineGraph _lineGraph = new LineGraph();

		public override bool PointInRect(int x, int y) {
			return ( _boxGraph.PointInRect(x, y) || base.PointInRect(x, y));
		}

		private void SetShortText(Graphics g, ProjectPlanScale scale) {
			string s = FirstLine(TextPrintable);
			_textGraph.SetText(s, g);
			// Drops one character at a time and appends an ellipsis until the label fits the bar,
			// stopping at an empty string or a zero-width bar.
			while (s.Length > 0 && _boxGraph.Width > 0 && _textGraph.Width > _boxGraph.Width) {
				s = s.Substring(0, s.Length - 1);
				_textGraph.SetText(s + "...", g);
			}
			// The label is hidden when the bar has no width or when even the shortest form is
			// still wider than the bar.
			_textGraph.IsVisible = (_boxGraph.Width > 0) && (_textGraph.Width <= _boxGraph.Width);
		}

		public override bool Show {
			get {
				// An activity shorter than MinLen is hidden, on top of the base visibility rules.
				return base.Show && (_period.Duration >= MinLen);
			}
			set {
				base.Show = value;
			}
		}

		public override void Dump(string prefix, StreamWriter writer) {
			writer.Write(prefix + "Activity '{0}'", Text.Replace("\r\n", " "));
			if (Theme != OriginalTheme) writer.Write(" (jd: {0}) ", OriginalTheme.Name.Text);
			// The end is printed one day earlier, so it shows the last day the period covers.
			writer.WriteLine(" ({0:d}..{1:d}) show: {2}", Period.StartDate.DateTime, (Period.EndDate.DateTime - TimeSpan.FromDays(1)), Show);
		}


	}
}
