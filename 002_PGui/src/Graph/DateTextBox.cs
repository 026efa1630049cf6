/*
 * Draws a labeled box for a period of non-zero length. Prepare sizes a 16-unit-tall box between
 * the period's start and end on the x axis and measures the centered label. Normal then paints
 * them. The color and border setters only forward to the box. Prepare must run before Normal,
 * because the fit checks use the widths it computed.
 */
using System;
using System.Drawing;

namespace PGui.Graph {
	public class DateTextBox {
		private Period _period;
		public Period Period {
			get { return _period; }
		}


		public Color Color {
			set { _boxObj.Color = value; }
		}

		public Color Color2 {
			set { _boxObj.Color2 = value; }
		}

		public float FillAngle {
			set { _boxObj.FillAngle = value; }
		}

		public bool BorderVisible {
			set { _boxObj.BorderVisible = value; }
		}

		public float BorderWidth {
			set { _boxObj.BorderWidth = value; }
		}

		private TextGraph _textObj = new TextGraph();
		private BoxGraph _boxObj = new BoxGraph();

		public string Text {
			get { return _textObj.Text; }
			set { _textObj.Text = value; }
		}

		private bool _highlight = false;
		public bool Highlight {
			get { return _highlight; }
			set {
				_highlight = value;
				_boxObj.BorderWidth = value ? 2 : 1;
			}
		}

		public bool ShowText = true;

		public DateTextBox(Period period) {
			_period = period;
			if (period.Duration == TimeSpan.Zero) throw new Exception("zero");
			_textObj = new TextGraph();
			_textObj.Format.Alignment = StringAlignment.Center;
		}

		public void Draw(float baseY, Graphics g, ProjectPlanScale scale, DrawMode drawMode) {
			switch (drawMode) {
			case DrawMode.Prepare:
				DrawPrepare(baseY, g, scale);
				break;
			case DrawMode.Milestone:
				break;
			case DrawMode.Activity:
				break;
			case DrawMode.Normal:
				DrawNormal(g);
				break;
			case DrawMode.Background:
				break;
			}
		}

		private void DrawPrepare(float baseY, Graphics g, ProjectPlanScale scale) {
			float x1 = scale.DateTimeToXAxis(_period.StartDate.DateTime);
			float x2 = scale.DateTimeToXAxis(_period.EndDate.DateTime);
			float width = x2-x1;
			float y = baseY;
			float height = 16;
			_boxObj.X = x1;
			_boxObj.Y = y;
			_boxObj.Width = width;
			_boxObj.Height = height;

			// Xref is the box's center, and with Center alignment this centers the label in the
			// box.
			_textObj.Xref = x1 + width / 2;
			_textObj.Y = y;
			_textObj.MeasureText(g);
		}

		public bool TextFitsInBox {
			get { return _textObj.Width < _boxObj.Width; }
		}

		public bool BorderTooSmall {
			get { return _boxObj.Width <= 5; }
		}

		private void DrawNormal(Graphics g) {
			bool borderVisible = _boxObj.BorderVisible;
			// A box 5 units wide or less is drawn without a border. The caller's border setting is
			// then restored, so later draws keep it.
			if (BorderTooSmall) _boxObj.BorderVisible = false;
			_boxObj.Draw(g);
			_boxObj.BorderVisible = borderVisible;
			// The label is drawn only when it is strictly narrower than the box and ShowText is
			// on, the same test as TextFitsInBox.
			if (_textObj.Width < _boxObj.Width && ShowText) _textObj.Draw(g);
		}

		public bool PointInRect(int x, int y) {
			return _boxObj.PointInRect(x, y);
		}

	}
}
