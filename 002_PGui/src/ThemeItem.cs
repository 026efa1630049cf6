/*
 * Base for everything drawn in a theme row. It holds the item's text, period, color, visibility
 * and theme membership. In Prepare, subclasses such as Activity set y, height and the label, call
 * PlaceTextGraph to push the label below overlapping labels of the same theme, and then call Draw
 * here, which adds a warning marker at the period's start. Membership is two-way, because setting
 * Theme also updates the themes' item lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PGui.Elements;
using PGui.Graph;
using PGui.Util;
using DrawMode = PGui.Elements.DrawMode;

namespace PGui {
	public abstract class ThemeItem {

		#region Text
		protected string _text;
		
		public String Text {
			get { return _text; }
			set { _text = value; }
		}

		public String TextPrintable {
			get { return TextPrefixPrintable + RemoveControlChars(_text); }
		}

		/// <summary>
		/// The parser's SetTextPrefixes already writes a theme's prefix into Text, so nothing is
		/// printed before it.
		/// </summary>
		protected virtual string TextPrefixPrintable => "";

		public override string ToString() {
			return TextPrintable;
		}

		private static string[] LINE_BREAKS = { "\r\n", "\n" };

		/// <summary>
		/// Returns the text before the first CRLF or LF, or the whole string when there is neither.
		/// </summary>
		protected static string FirstLine(string s) {
			return s.Split(LINE_BREAKS, StringSplitOptions.None)[0];
		}

		protected static string RemoveControlChars(string s) {
			// Two backslashes in a row stand for one literal backslash. Any other backslash,
			// including a trailing one, becomes a space, and the character after it is kept. For
			// example, a backslash followed by n becomes a space followed by n.
			string s2 = "";
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\') {
					if (i == s.Length - 1) {
						s2 += " ";
					} else if (s[i + 1] == '\\') {
						s2 += s[i];
						i++;
						s2 += s[i];
					} else {
						s2 += " ";
					}
				} else {
					s2 += s[i];
				}
			}
			// The loop copied each pair whole, so pairs collapse to single backslashes only here.
			// Trimming then drops the space left by a trailing backslash.
			return s2.Replace("\\\\", '\\'.ToString()).Trim();
		}

		protected TextGraph textGraph = new TextGraph();

		public TextGraph TextGraph {
			get { return textGraph; }
		}

		private DateTime _textPos = DateTime.MinValue;

		public DateTime TextPos {
			get { return _textPos; }
			set { _textPos = value; }
		}
		#endregion


		private Statement _statement = new Statement();

		public Statement Statement {
			get { return _statement; }
			set { _statement = value; }
		}

		#region Warning

		private bool _warning;
		private string _warningText;

		public bool Warning {
			get { return _warning; }
		}

		public void SetWarning(string warningText) {
			_warning = true;
			_warningText = warningText;
		}

		public string WarningText {
			get { return _warningText; }
		}

		private TextGraph _warningTextObj = new TextGraph();

		#endregion

		public bool ShortText {
			get { return Theme.ShortText; }
		}

		public virtual bool Highlight {
			set {
				textGraph.Color = value ? Color.Blue : Color.Black;
				_warningTextObj.Color = value ? Color.Magenta : Color.Red;
			}
		}

		#region Period

		public virtual Period Period { get; protected set; }

		private TimeSpan _minLen = TimeSpan.Zero;

		public TimeSpan MinLen {
			get { return _minLen; }
			set { _minLen = value; }
		}

		private bool InDateRange {
			get {
				if (ProjectPlan == null) return true;
				// The period must overlap the parser's range: it ends after MinDate and starts no
				// later than MaxDate. Without a plan every item is in range.
				return (Period.To > ProjectPlan.Parser.MinDate && Period.From <= ProjectPlan.Parser.MaxDate);
			}
		}

		public virtual bool StartInDateRange {
			get {
				if (ProjectPlan == null) return true;
				// This tests only the start, and against the plan's MinDate and MaxDate rather
				// than the parser's.
				return (Period.From >= ProjectPlan.MinDate && Period.From <= ProjectPlan.MaxDate);
			}
		}

		#endregion

		#region Colors

		protected Color _color;

		public Color Color {
			get { return _color; }
			set { _color = value; }
		}
		#endregion

		private Theme _theme;

		public ProjectPlan ProjectPlan {
			get { return Theme.ProjectPlan; }
		}

		private Theme _originalTheme = null;
		public Theme OriginalTheme {
			// A theme's name is never moved, so its theme is its original one.
			get { return _originalTheme ?? Theme; }
		}

		public virtual Theme Theme {
			get { return _theme; }
			set { 
				// The first theme assigned is remembered as the original, even after later moves.
				if (_originalTheme == null) _originalTheme = value;

				if (_theme == value) return;

				// Adds the item to the new theme's list and removes it from the old one, so a move
				// never leaves it listed in both.
				if (value != null && !value.ItemList.Contains(this)) value.ItemList.Add(this);
				if (_theme != null && _theme.ItemList.Contains(this)) _theme.ItemList.Remove(this);
				_theme = value; 
			}
		}


		public ThemeItem() {
			Color = PGuiColor.Blue;
			_warningTextObj.Format.Alignment = StringAlignment.Center;
			_warningTextObj.Color = Color.Red;
            _warningTextObj.FontSize = 50;
		}

		public void ReplaceBy(ThemeItem newItem) {
			// The new item is appended at the end of the theme's list rather than taking this
			// item's position, and this item leaves the theme.
			newItem.Theme = this.Theme;
			this.Theme = null;
		}

		/// <summary>
		/// Whether the item itself wants to be shown, whatever the date range.
		/// </summary>
		public virtual bool ShowLocal { get; set; } = true;

		public bool Show {
			// Setting Show changes only ShowLocal, but reading it also applies the date-range
			// check.
			get { return InDateRange && ShowLocal; }
			set { ShowLocal = value; }
		}

		private bool _showDuration = false;

		public bool ShowDuration {
			get { return _showDuration; }
			set { _showDuration = value; }
		}

		protected float y;

		public float Y {
			get { return y; }
		}

		protected float height = 0;

		public float Height {
			get { return height; }
		}

		public virtual bool PointInRect(int x, int y) {
			return ((textGraph.IsVisible && textGraph.PointInRect(x, y)) ||
				(_warningTextObj.IsVisible && _warningTextObj.PointInRect(x, y)));
		}

		public virtual void Draw(float baseY, Graphics g, IProjectPlanScale scale, DrawMode drawMode) {
			if (!Show) return;
			switch (drawMode) {
			case DrawMode.Prepare:
				_warningTextObj.Text = Warning ? "!" : "";
				_warningTextObj.Xref = scale.DateTimeOffsetToXAxis(Period.From);
				_warningTextObj.Y = baseY;
				_warningTextObj.MeasureText(g);
				// Only grows the height; subclasses reset height before calling base so this
				// keeps the larger of item and marker.
				height = Math.Max(height, _warningTextObj.Height);
				break;
			case DrawMode.Normal:
				_warningTextObj.Draw(g);
				break;
			}
		}

        public abstract void Dump(string prefix, StreamWriter writer);
		
		private	bool _textGraphYchanged;
		
		protected void PlaceTextGraph() {
			if (!textGraph.IsVisible) return;

			_textGraphYchanged = true;
			// Repeats full passes over the theme's items until one pass moves nothing, because
			// moving below one label can create an overlap with another.
			while (_textGraphYchanged) {
				_textGraphYchanged = false;
				foreach (ThemeItem item in Theme.Items) 
					PlaceTextGraph(item);
			}
		}

		private void PlaceTextGraph(ThemeItem item) {
			if (!item.TextGraph.IsVisible) return;

			if (item.Show && (item.TextGraph != textGraph) && textGraph.IntersectsWith(item.TextGraph)) {
				// Moves this label 5 units below the overlapping one. For example, a label at Y
				// 100 with height 14 pushes this one to Y 119.
				textGraph.Y = item.TextGraph.Y + item.TextGraph.Height + 5;
				_textGraphYchanged = true;
			}

			float maxY = item.TextGraph.Y + item.TextGraph.Height;
			// Grows this item's height, measured from its y, until it reaches the bottom of every
			// visible label in the theme.
			if (maxY > y + height) height = maxY - y;
		}


		public void ResetTextPos() {
			textGraph.ResetPos();
		}
	}



}
