/*
 * Draws a theme's name at the left of its row, with a dashed horizontal line running toward the
 * row's first item. The name is hidden until Show is set. Its period is built from two Date
 * objects that Prepare refreshes, spanning the plan's MinDate to the date under the label's right
 * edge.
 */
using System;
using System.Drawing;
using System.IO;
using PGui.Graph;

namespace PGui {
	public class ThemeName : ThemeItem {

		public override bool Highlight {
			set { _textGraph.Color = value ? Color.Blue : Color.Black; }
		}

		public override bool StartInDateRange {
			get {
				// Returning false keeps the name from ever counting as the row's first item.
				return false;
			}
		}

		private LineGraph _lineGraph = new LineGraph();

		private Date _startDate = new Date();
		private Date _endDate = new Date();

		public ThemeName() {
			_textGraph.BackgroundColor = PGuiColor.White;
			_lineGraph.Color = PGuiColor.Transparent(Color.LightGray);
			_lineGraph.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			_lineGraph.IsVisible = true;

			_period = new Period();
			_period.StartDate = _startDate;
			_period.EndDate = _endDate;

			Show = false;
		}

		/// <summary>
		/// The label is painted in the Theme pass. The base Draw is not called, so the name gets no
		/// warning marker.
		/// </summary>
		public override void Draw(float baseY, Graphics g, ProjectPlanScale scale, DrawMode drawMode) {
			switch (drawMode) {
			case DrawMode.Prepare:
				DrawPrepare(baseY, g, scale);
				break;
			case DrawMode.Theme:
				DrawTheme(g);
				break;
			case DrawMode.Milestone:
				break;
			case DrawMode.Activity:
				break;
			case DrawMode.Normal:
				break;
			case DrawMode.Background:
				DrawBackground(g);
				break;
			}
		}

		public void DrawPrepare(float baseY, Graphics g, ProjectPlanScale scale) {
			_height = 0;
			_textGraph.SetText(TextPrintable, g);
			float x1 = scale.DateTimeToXAxis(Theme.ProjectPlan.MinDate);
			float x2 = scale.DateTimeToXAxis(Theme.ProjectPlan.MaxDate);
			// The line stops at the first shown item that starts in range, or at the plan's
			// MaxDate when there is none.
			float xLim = (Theme.FirstItemInDateRange == null) ? x2 :
				scale.DateTimeToXAxis(Theme.FirstItemInDateRange.Period.StartDate.DateTime);
			_textGraph.Xref = 20;
			// The label is anchored at x 20 and vertically centered on baseY.
			_textGraph.Y = baseY - _textGraph.Height / 2;
			_startDate.DateTime = Theme.ProjectPlan.MinDate;
			_endDate.DateTime = scale.XAxisToDateTime(_textGraph.X + _textGraph.Width);

			if (!Theme.SomethingToShow) return;
			if (!Show) return;
			_height = _textGraph.Height;
			_lineGraph.X = _textGraph.X + _textGraph.Width + 10;
			_lineGraph.Y = baseY;
			_lineGraph.Height = 0;
			// Leaves a 10-unit gap at each end. For example, a label at X 20 that is 80 wide
			// starts the line at 110, and an item at x 400 gives a width of 280.
			_lineGraph.Width = xLim - _lineGraph.X - 10;
		}

		private void DrawTheme(Graphics g) {
			if (!Theme.SomethingToShow) return;
			if (!Show) return;
			_textGraph.Draw(g);
		}

		private void DrawBackground(Graphics g) {
			if (!Theme.SomethingToShow) return;
			if (!Show) return;
			_lineGraph.Draw(g);
		}

		public override void Dump(string prefix, StreamWriter writer) {}

		public override bool PointInRect(int x, int y) {
			return _textGraph.PointInRect(x, y);
		}


	}
}
