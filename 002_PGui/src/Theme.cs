/*
 * Holds one row of the plan: a name item and a list of items, drawn pass by pass at a shared
 * baseline. A theme can be joined onto another theme. A joined theme then reads the target's Y and
 * ShortText, and its height counts toward the target's. Setting the target's plan and dumping the
 * target both cascade to its joined themes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PGui.Graph;

namespace PGui {
	public class Theme {
		private Color _defaultColor = PGuiColor.Default;
		public Color DefaultColor {
			get { return _defaultColor; }
			set { _defaultColor = value; }
		}

		private ProjectPlan _plan;

		private bool _show = true;

		public bool Show {
			get { return _show; }
			set { _show = value; }
		}

		public bool SomethingToShow {
			get {
				if (Name.Show) return true;
				// With a hidden name, an empty theme has nothing to show.
				if (Items.Count == 0) return false;
				foreach (ThemeItem item in Items) {
					if (item.Show) return true;
				}
				return false;
			}
		}

		private ThemeName _name = new ThemeName();

		public ThemeName Name {
			get { return _name; }
		}

		public Theme() {
			_name.Theme = this;
		}

		public override string ToString() {
			return Name.ToString();
		}

		private bool _showDuration = false;

		public bool ShowDuration {
			get { return _showDuration; }
			set { _showDuration = value; }
		}

		private bool _shortText = false;

		public bool ShortText {
			get {
				if (JoinWithTheme != null) return JoinWithTheme.ShortText;
				return _shortText;
			}
			set { _shortText = value; }
		}

		private bool _header = false;

		public bool Header {
			get { return _header; }
			set { _header = value; }
		}

		protected float _height = 0;

		public float Height {
			get {
                float f = _height;
                // Recurses through joined themes, so a row is as tall as its tallest member.
                foreach (Theme t in JoinedThemes) f = Math.Max(f, t.Height);
                return f; 
            }
		}

		private List<Theme> _joinedThemes = new List<Theme>();
		public List<Theme> JoinedThemes {
			get { return _joinedThemes; }
		}

		private Theme _joinWithTheme = null;
		public Theme JoinWithTheme {
			get { return _joinWithTheme; }
			set { 
				if (_joinWithTheme == value) return;

				// Keeps both sides linked: the new target lists this theme in JoinedThemes and the
				// old target drops it. Setting the same target again does nothing.
				if (value != null && !value.JoinedThemes.Contains(this)) value.JoinedThemes.Add(this);
				if (_joinWithTheme != null && _joinWithTheme.JoinedThemes.Contains(this)) _joinWithTheme.JoinedThemes.Remove(this);
				_joinWithTheme = value; 
			}
		}


		private List<ThemeItem> _items = new List<ThemeItem>();

		public List<ThemeItem> Items {
			get { return _items;  }
		}

		public ThemeItem FirstItemInDateRange {
			get {
				ThemeItem it = null;
				foreach (ThemeItem item in Items) {
					if (!item.Show) continue;
					if (!item.StartInDateRange) continue;
					// Keeps the earliest start among shown items that start in range. An item
					// without a Period is kept only until an item with one appears. ThemeName
					// reports StartInDateRange as false, so the name never qualifies.
					if (it == null ||
						(item.Period != null && (it.Period == null || item.Period.StartDate.DateTime < it.Period.StartDate.DateTime))) {
							it = item;
					}
				}
				return it;
			}
		}

		public ProjectPlan ProjectPlan {
			get { return _plan; }
			set {
				_plan = value;
				foreach (Theme t in JoinedThemes) t.ProjectPlan = value;
			}
		}

		private double _y = 0;

		public double Y {
			get {
				// A joined theme reports its target's Y, and setting Y also moves the target, so
				// the row stays aligned.
				if (JoinWithTheme != null) return JoinWithTheme.Y;
				return _y; 
			}
			set { 
				_y = value;
				if (JoinWithTheme != null) JoinWithTheme.Y = value;
			}
		}

		public void Draw(float baseY, Graphics g, ProjectPlanScale scale, DrawMode drawMode) {
			_height = 0;
			// Writes _y directly rather than through Y, so drawing does not move a join target.
			_y = baseY;
			foreach (ThemeItem item in _items) {
				item.Draw(baseY, g, scale, drawMode);
				// Height is the largest item height from this pass, and it is reset on every pass.
				_height = Math.Max(_height, item.Height);
			}
		}

		public void Recolor(string colorStr) {
			bool found;
			Color c = PGuiColor.FromName(colorStr, out found);
			// An unknown color name leaves every item's color unchanged.
			if (!found) return;
			foreach (ThemeItem item in Items) item.Color = c;
 		}

		private string _textPrefix = "";

		public string TextPrefix {
			get { return _textPrefix; }
			set { _textPrefix = value; }
		}

		public void Dump(string prefix, StreamWriter writer) {
			writer.WriteLine(prefix + "Theme '{0}'", Name.Text);
			foreach (ThemeItem i in Items) i.Dump(prefix + "\t", writer);
			foreach (Theme t in JoinedThemes) t.Dump(prefix + "jd: ", writer);
		}

		private List<Calc> _calcList = new List<Calc>();
		public List<Calc> CalcList {
			get { return _calcList; }
		}

	}

}
