/*
 * Draws a milestone as a diamond at its start date with a label below it, using the same pass
 * scheme as activities. Prepare places the diamond and label, the Milestone pass paints them, and
 * the base item adds the warning marker.
 */
using System;
using System.Drawing;
using System.IO;
using PGui.Graph;

namespace PGui {
	public class Milestone : ThemeItem {
		private DiamondGraph _diamondGraph = new DiamondGraph();

		public Milestone(Period period) {
			_period = period;
			_textGraph.Format.Alignment = StringAlignment.Center;
		}

		public override bool Highlight {
			set {
				_diamondGraph.BorderWidth = value ? 2 : 1; 
				base.Highlight = value;
			}
		}

		public override void Draw(float baseY, Graphics g, ProjectPlanScale scale, DrawMode drawMode) {
			switch (drawMode) {
			case DrawMode.Prepare:
				DrawPrepare(baseY, g, scale);
				break;
			case DrawMode.Milestone:
				DrawMilestone(g);
				break;
			case DrawMode.Activity:
				break;
			case DrawMode.Normal:
				break;
			case DrawMode.Background:
				break;
			}
			base.Draw(baseY, g, scale, drawMode);
		}

		private void DrawPrepare(float baseY, Graphics g, ProjectPlanScale scale) {
			float boxX = 14;
			float boxY = 14;
			float x = scale.DateTimeToXAxis(Period.StartDate.DateTime);
			// The diamond is 14 by 14 and centered on the start date's x and on baseY, then placed
			// one unit lower.
			_y = baseY - boxY / 2;
			_height = 0;

			if (!Show) return;

			_height = boxY;
			_diamondGraph.X = x - boxX / 2;
			_diamondGraph.Y = _y + 1;
			_diamondGraph.Width = boxX;
			_diamondGraph.Height = boxY;
			
			_diamondGraph.Color = Color;

			_textGraph.SetText(ShortText ? FirstLine(TextPrintable) : TextPrintable, g);
			// The label is centered under the diamond, but its anchor never goes left of x 0.
			_textGraph.Xref = Math.Max(0, x);
			_textGraph.Y = baseY + 16;
			// Narrow spacing hides the label, and PlaceTextGraph then returns at once for it.
			_textGraph.IsVisible = !(this.ProjectPlan.Parser.ThemeSpacing == ThemeSpacing.Narrow);
			PlaceTextGraph();
		}

		private void DrawMilestone(Graphics g) {
			if (!Show) return;
			_diamondGraph.Draw(g);
			_textGraph.Draw(g);
		}

		public override bool PointInRect(int x, int y) {
			return ( _diamondGraph.PointInRect(x, y) || base.PointInRect(x, y));
		}


		public override void Dump(string prefix, StreamWriter writer) {
			writer.Write(prefix + "Milestone '{0}'", Text.Replace("\r\n", " "));
			writer.WriteLine(" ({0:d}) show: {1}", Period.StartDate.DateTime, Show);
		}
	}
}
