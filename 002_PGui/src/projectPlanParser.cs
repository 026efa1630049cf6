/*
 * Reads a plain-text project plan, including any files it pulls in, into themes that hold
 * activities and milestones, and works out the date range to display. ReadFile runs a small state
 * machine over the lines. It hands ordinary lines to Parse. For an include line it first collects
 * the indented options below it, then recurses into the included file and can move chosen themes'
 * items under renamed themes. Parse and GetThemeItem share cursor state: the current theme, the
 * last line type, the previous item and the previous start and end dates. Relative dates resolve
 * against that state, so lines must be fed in file order. Items whose dates cannot be resolved yet
 * keep a warning instead of failing. EndProcessing then runs its passes in a fixed order.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using PGui.Elements;
using PGui.Parser;
using PGui.SpecialDays;
using PGui.Util;

namespace PGui
{
	/// <summary>
	/// All parse state lives in instance fields and accumulates, so one instance handles one plan.
	/// </summary>
	public class ProjectPlanParser
	{
		/// <summary>
		/// Token states of GetThemeItem's loop, which moves through them in the order Date, Offset,
		/// Duration, Color, Text.
		/// </summary>
		private enum State { Date, Period, Offset, Duration, Color, Text }
		
		
		/// <summary>
		/// Used by DateTime.Parse in ParseDateTime, so numeric dates are read day first, as in
		/// dd.MM.yyyy.
		/// </summary>
		public static readonly CultureInfo CULTURE_CH = new CultureInfo("de-CH", false);
		
		/// <summary>
		/// Only spaces split a statement into tokens; GetThemeItem drops the empty entries that
		/// repeated spaces leave.
		/// </summary>
		private char[] DELIMITERS = { ' ' };
		
		/// <summary>
		/// The last '-' in a date token sets off a year suffix, e.g. "kw12-49" is week 12 of 2049.
		/// </summary>
		private char YEAR_DELIMITER	= '-';
		/// <summary>
		/// Separates the two ends of a period token such as "mar..jun".
		/// </summary>
		private string[] PERIOD_DELIMITER =  { ".." };
		
		/// <summary>
		/// The display range stays null until a daterange statement or a setter fills it;
		/// SetMinMaxDate requires both ends to be set or neither.
		/// </summary>
		private Date _minDate;
		private Date _maxDate;
		/// <summary>
		/// Snapshot taken at the end of SetMinMaxDate, so OriginalMinMaxDate can tell whether a
		/// setter has replaced the computed values since then.
		/// </summary>
		private Date _minDateOriginal;
		private Date _maxDateOriginal;
		/// <summary>
		/// True only when a daterange statement yielded an activity; then SetMinMaxDate pads only
		/// those ends whose DateType is Tag.
		/// </summary>
		private bool _dateRangeSet = false;

		
		#region Public Properties
		public bool OriginalMinMaxDate { 
			get { return _minDate == _minDateOriginal && _maxDate == _maxDateOriginal; } 
		}
		/// <summary>
		/// The getter converts at offset zero; the setter keeps only the DateTime part of the
		/// value.
		/// </summary>
		public DateTimeOffset MinDate { 
			get { return ToOffset(_minDate); } 
			set { _minDate = ToDate(value); }
		}
		public DateTimeOffset MaxDate { 
			get { return ToOffset(_maxDate); } 
			set { _maxDate = ToDate(value); }
		}
		/// <summary>
		/// Keyed by start date and filled by EvalMoreSpecialDays; each Calc receives this same list
		/// object when it is created, which happens before EndProcessing fills it.
		/// </summary>
		public SortedList<DateTimeOffset, DayOff> MoreSpecialDays { get { return _moreSpecialDays; } }
		/// <summary>
		/// No statement sets the time line's rows, so the default configuration is used.
		/// </summary>
		public TimeLineConfig TimeLineConfig { get; } = new TimeLineConfig();
		public bool FullWeek { get { return _fullWeek; } }
		public Statement Title { get { return _title; } }
		public bool LinesVisible { get { return _linesVisible; } }
		public ThemeSpacing ThemeSpacing { get { return _themeSpacing; } }
		public List<Theme> Themes { get { return _themes; } }
		public List<FileInfo> Files { get { return _files; } }
		/// <summary>
		/// A statement that comes before any theme header creates and selects a theme named
		/// "default" on first access.
		/// </summary>
		private Theme CurrentTheme { 
			get { 
				// Falls kein Thema angegeben wird, wird "default" verwendet
				if (_currentTheme == null) NextTheme("default");
				return _currentTheme;
			}
		}
		/// <summary>
		/// The last item parsed; indented lines that follow it add to its text, and blank lines and
		/// most keyword lines clear it.
		/// </summary>
		public ThemeItem PrevItem { get { return _prevItem; } }
		#endregion
		
		//
		// Private members
		//
		private bool _fullWeek = false;
		/// <summary>
		/// Cursor that relative dates chain from, starting at today: an item without an explicit
		/// date starts here. Parse, GetPeriod and ResolveForwardReferences all move it.
		/// </summary>
		private Date _prevEndDate = new Date(DateTime.Today);
		/// <summary>
		/// Start of the last parsed item, which GetTaggedDateTime returns for the tag ".".
		/// </summary>
		private Date _prevStartDate = new Date(DateTime.Today);
		private ThemeItem _prevItem = null;
		private Theme _currentTheme;
		
		private Statement _title = new Statement();
		private bool _linesVisible = true;
		private List<Theme> _themes = new List<Theme>();
		private List<FileInfo> _files = new List<FileInfo>();
		/// <summary>
		/// Holds only the chain of files open right now, since ReadFile removes each one in
		/// finally; _files keeps every file read.
		/// </summary>
		private List<FileInfo> _fileStack = new List<FileInfo>();  // used to detect recursive includes
		private FileInfo _currentFile;
		private int _currentLineNo;
		/// <summary>
		/// Property keywords count only while this is Theme. Theme property lines and the other
		/// keyword lines leave it as it is, so several properties can follow a header.
		/// </summary>
		private enum LineType { Title, Theme, Milestone, Activity, None }
		private LineType _lastLineType = LineType.None;
		private SortedList<DateTimeOffset, DayOff> _moreSpecialDays = new SortedList<DateTimeOffset, DayOff>();
		/// <summary>
		/// Hidden theme that collects specialday items. The constructor creates it through
		/// GetTheme, so it is also the first entry in _themes.
		/// </summary>
		private Theme _moreSpecialDaysTheme;
		private ThemeSpacing _themeSpacing = ThemeSpacing.Normal;
		
		/// <summary>
		/// Keys join line number and full path. An item from a file included twice is parsed again,
		/// which still moves the date cursor, but only the first copy is attached to a theme.
		/// </summary>
		private SortedList<string, string> _uniqueThemeItems = new SortedList<string, string>();

		
		#region Construction, Endprocessing
		public ProjectPlanParser() 
		{
			_title.Text = "";
			// Made before any line is read, which places this theme ahead of every theme the plan
			// defines.
			_moreSpecialDaysTheme = GetTheme("MoreSpecialDays");
		}
		/// <summary>
		/// Reads the file and finishes processing at once. With the parameterless constructor a
		/// caller can feed lines through Parse and then call EndProcessing itself.
		/// </summary>
		public ProjectPlanParser(FileInfo fileInfo):this()
		{
			ReadFile(fileInfo, TimeSpan.Zero);
			EndProcessing();
		}
		public void EndProcessing() {
			// The order matters. Forward references must resolve first, because daterange and tag
			// lookups rely on final item dates. Prefixes and duration flags are applied while
			// items still sit in their own themes, before CompactThemes moves them to master
			// themes. The range is computed last, over the final shown themes.
			ResolveForwardReferences();
			EvalDateRange();
			EvalMoreSpecialDays();
			SetTextPrefixes();
			SetShowDuration();
			CompactThemes();
			ThemeHeadersFirst();
			SetMinMaxDate();
		}
		#endregion
		
		#region ProcessFile
		/// <summary>
		/// ReadLine fetches a line, ProcessLine dispatches it, IncludePrepare reads the indented
		/// option lines after an include, IncludePerform recurses into the file, and Terminate ends
		/// the loop.
		/// </summary>
		private enum ParseState { ReadLine, ProcessLine, IncludePrepare, IncludePerform, Terminate }
		/// <summary>
		/// minMinLen becomes MinLen on each item parsed from this file; a minlen option of an
		/// include overrides it only for the included file.
		/// </summary>
		private void ReadFile(FileInfo fileInfo, TimeSpan minMinLen)
		{
			// Kept so that the minlen of one include block is reset before the next line is
			// processed.
			TimeSpan origMinMinLen = minMinLen;
			_files.Add(fileInfo);
			_fileStack.Add(fileInfo);
			
			StreamReader sr = null;
			try  {
				try {
					// On an IOException the open is retried once after half a second; a second
					// failure propagates.
					sr = new StreamReader(fileInfo.FullName, Encoding.Default);
				}
				catch (IOException) {
					Thread.Sleep(500);
					sr = new StreamReader(fileInfo.FullName, Encoding.Default);
				}
				
				int lnr = 0;
				int inclLnr = 0;
				ParseState state = ParseState.ReadLine;
				FileInfo inclFileInfo = null;
				List<Theme> originalThemes = null;
				Theme originalCurrentTheme = null;
				// Option theme names match case-insensitively; listing the same name twice makes
				// Add throw.
				SortedList<string,string> inclThemeNames = new SortedList<string, string>(StringComparer.OrdinalIgnoreCase);
				
				string line = "";
				while (state != ParseState.Terminate) {
					switch (state) {
						
						#region ParseState.ReadLine
						case ParseState.ReadLine:
							if (sr.EndOfStream) {
								state = ParseState.Terminate;	
								break;	
							}
							line = sr.ReadLine();
							lnr++;
							 
							state = ParseState.ProcessLine;
							break;
						#endregion
						
						#region ParseState.ProcessLine
						case ParseState.ProcessLine:
							// The keyword is matched case-insensitively but must start the line
							// and be followed by a single space.
							if (line.ToLower().StartsWith("include ")) {
								string fn = line.Substring("include ".Length).Trim();
								inclFileInfo = new FileInfo(GetFullFileName(fn, fileInfo.Directory));
								
								CheckRecursiveIncludeStatement(fileInfo, inclFileInfo, lnr);
								// The include's own line number is kept for error messages,
								// because lnr moves on while the options are read.
								inclLnr = lnr;
								inclThemeNames.Clear();
								// The current theme list is saved and a fresh one started, so a
								// selective include can pick themes out of it afterwards.
								originalThemes = _themes;
								originalCurrentTheme = _currentTheme;
								_themes = new List<Theme>();
								
								state = ParseState.IncludePrepare;
							}
							else {
								_currentFile = fileInfo;
								_currentLineNo = lnr;
								
								Parse(line, minMinLen);
								state = ParseState.ReadLine;
							}
							break;
						#endregion
						
						#region ParseState.IncludePrepare
						// Options run until the first line that is not indented. That line stays
						// in `line` and goes back to ProcessLine after the include, so it is not
						// lost. At end of file it becomes "", which Parse treats as a blank line.
						case ParseState.IncludePrepare:
							if (sr.EndOfStream) {
								line = "";
								state = ParseState.IncludePerform;
								break;
							}
							line = sr.ReadLine();
							lnr++;
							
							// Comment lines, indented or not, are skipped without ending the
							// options block.
							if (line.Trim().StartsWith("#")) {
								// ignore comments
							}
							else if (line.ToLower().StartsWith("\tminlen ")) {
								try {
									minMinLen = GetDuration(line.Substring("minlen ".Length+1));
								}
								catch (FormatException) {}
							} 
							else if (line.ToLower().StartsWith("\tor ")) {
								try {
									if (!inclFileInfo.Exists) {
										string fn = line.Substring("or ".Length+1).Trim();
										FileInfo ffi = new FileInfo(GetFullFileName(fn, fileInfo.Directory));
										if (ffi.Exists) {
											inclFileInfo = ffi;
											CheckRecursiveIncludeStatement(fileInfo, inclFileInfo, lnr);
										}
									}
								}
								catch (FormatException) {}
							}
							else if (line.StartsWith("\t")) {
								string s = line.Substring(1).Trim();
								if (s=="") break;
								
								string inclThemeName, inclThemeRenameTo;
								SplitInclThemeExpr(s, out inclThemeName, out inclThemeRenameTo);
								inclThemeNames.Add(inclThemeName, inclThemeRenameTo);
							} 
							else state = ParseState.IncludePerform;
							break;
						#endregion
						
						#region ParseState.IncludePerform
						case ParseState.IncludePerform:
							// With no theme names listed, the included file's themes and items go
							// straight into the original list.
							if (inclThemeNames.Count==0) 
								_themes = originalThemes;
							
							try {
								// Items from the included file can refer to tags defined there.
								// Resolving them right away also leaves _prevEndDate at the end of
								// the last item, and the including file continues from there.
								ReadFile(inclFileInfo, minMinLen);
								ResolveForwardReferences();
							}
							catch (IncludeException e) {
								throw e;
							}
							catch (IOException e) {
								throw new IncludeException(
									string.Format("Include error in {0} at line {1}:\r\n{2}", 
										fileInfo.Name, inclLnr, e.Message), fileInfo, inclLnr); 
							}
							
							// Selective include: the included themes sit in the temporary list,
							// and the original list and current theme are restored. A theme that
							// is neither listed nor joined onto a listed theme is dropped with its
							// items.
							if (inclThemeNames.Count > 0) {
								List<Theme> inclThemes = _themes;
								_themes = originalThemes;
								_currentTheme = originalCurrentTheme;
								
								foreach (Theme inclTheme in inclThemes) {
									// A theme whose join chain reaches a listed theme is taken
									// too, under its own name.
									if (ContainsJoinedTheme(inclThemeNames, inclTheme)) {
										if (!inclThemeNames.ContainsKey(inclTheme.Name.Text)) {
											// Join Theme
											inclThemeNames.Add(inclTheme.Name.Text, inclTheme.Name.Text);
										}
									}
									if (inclThemeNames.ContainsKey(inclTheme.Name.Text)) {
										
										// get theme name for this theme
										string renameThemeTo;
										// The target name is looked up case-insensitively in the
										// original list, and the theme is created there if it is
										// missing.
										inclThemeNames.TryGetValue(inclTheme.Name.Text, out renameThemeTo);
										Theme renameTheme = GetTheme(renameThemeTo);
										
										//copy theme items
										foreach (ThemeItem i in inclTheme.Items.ToArray()) {
											if (i is ThemeName) continue;
											
											i.Theme = renameTheme;
										}
										
										// Ein Thema kann auch join enthalten, welches angepasst werden muss
										if (inclTheme.JoinWithTheme != null) {
											// The join target is looked up again by name in the
											// original list, so it points at that list's theme and
											// not at the discarded copy.
											renameTheme.JoinWithTheme = GetTheme(inclTheme.JoinWithTheme.Name.Text);
										}
										
										// Folgende werden bei Themen definiert
										if (inclTheme.Name.Show) {
											renameTheme.Name.Show = inclTheme.Name.Show;
											renameTheme.Name.Statement = inclTheme.Name.Statement.Clone();
										}
										if (inclTheme.ShowDuration) renameTheme.ShowDuration = inclTheme.ShowDuration;
										if (inclTheme.TextPrefix != "") renameTheme.TextPrefix = inclTheme.TextPrefix;
										if (inclTheme.ShortText) renameTheme.ShortText = inclTheme.ShortText;
									}
								}
							}
							// Processing goes back to ProcessLine with the line that ended the
							// options block.
							minMinLen = origMinMinLen;
							state = ParseState.ProcessLine;
							break;
						#endregion
						
					} // switch
				} // while
				
			} // try
			finally {
				// Runs on exceptions too, so a failed include leaves no stale entry on the
				// recursion stack.
				if (sr!=null) sr.Close();
				_fileStack.Remove(fileInfo);
			}
		}
		
		/// <summary>
		/// Follows the JoinWithTheme chain and returns true if any theme further along it is
		/// listed; the hop counter is reset for each top-level call.
		/// </summary>
		bool ContainsJoinedTheme(SortedList<string, string> inclThemeNames, Theme inclTheme) {
			recursionCounter = 0;
			return ContainsJoinedTheme_(inclThemeNames, inclTheme);
		}
		
		int recursionCounter;
		bool ContainsJoinedTheme_(SortedList<string, string> inclThemeNames, Theme inclTheme) {
			if (inclTheme.JoinWithTheme == null) return false;
			if (inclTheme.JoinWithTheme.Name == null) return false;
			if (inclThemeNames.ContainsKey(inclTheme.JoinWithTheme.Name.Text)) 
				return true;
			recursionCounter++;
			// The hop limit stops a cyclic join chain after 100 steps and returns false.
			if (recursionCounter > 100) return false;
			return  ContainsJoinedTheme_(inclThemeNames, inclTheme.JoinWithTheme);
		}
		
		/// <summary>
		/// "a:b" includes theme a renamed to b, and "a" keeps its name; text after a second colon
		/// is ignored.
		/// </summary>
		private void SplitInclThemeExpr(string inclThemeExpr, out string inclThemeName, out string inclThemeRenameTo)
		{
			string[] s = inclThemeExpr.Split(':');
			inclThemeName = s[0].Trim();
			inclThemeRenameTo = s.Length>1 ? s[1].Trim() : s[0].Trim();
		}
		
		/// <summary>
		/// "C:\x" is taken as given, "\\host\share" as a UNC path, "\x" as relative to the drive
		/// root of the including file, and anything else as relative to that file's directory. Only
		/// backslashes are recognized, and a name must be longer than three characters to count as
		/// drive-absolute.
		/// </summary>
		private string GetFullFileName(string fileName, DirectoryInfo directoryInfo)
		{
			// absoluter Pfad?
			if ((fileName.Length > 3) && (fileName[1]==':') && (fileName[2] == '\\'))
				return fileName;
			else if (fileName.StartsWith("\\\\"))
				return fileName;
			else if (fileName.StartsWith("\\"))
				return directoryInfo.Root + fileName;
			else
				return directoryInfo.FullName + @"\" + fileName;
		}
		
		/// <summary>
		/// Throws only when the target is already open further up the current include chain.
		/// Including the same file twice in sequence is allowed, and IsNewThemeItem removes the
		/// duplicate items.
		/// </summary>
		private void CheckRecursiveIncludeStatement(FileInfo fileInfo, FileInfo inclFileInfo, int lnr)
		{
			foreach (FileInfo fi in _fileStack)
				if (fi.FullName == inclFileInfo.FullName)
					throw new IncludeException(
						string.Format("Include error in {0} at line {1}:\r\n" +
						              "Include recursion detected,\r\n{2} included at least twice", 
						              fileInfo.Name, lnr, fi.Name), fileInfo, lnr);
			
		}
		#endregion
		
		#region Processes in EndProcessing
		/// <summary>
		/// Each pass reparses the items that still carry a warning, since tags defined later may
		/// resolve now, and chains _prevEndDate through all items in theme order. The loop repeats
		/// while the number of reparsed items falls: counts of 3, then 1, then 1 make three passes.
		/// </summary>
		private void ResolveForwardReferences() {
			int warnings;
			int lastWarnings = int.MaxValue;
			
			do {
				warnings = lastWarnings;
				lastWarnings = 0;
				
				// Durchlauf, löse Forward-Referenzen auf        
				_prevEndDate = new Date(DateTime.Today);
				foreach (Theme theme in _themes.ToArray()) {	
					foreach (ThemeItem origItem in theme.Items.ToArray()) {
						
						// ThemeName sind keine ThemeItems und müssen separat bearbeitet werden
						if (origItem is ThemeName) continue;
						
						// Items mit Warning müssen neu ausgewertet werden
						ThemeItem item = origItem;
						if (origItem.Warning) {
							// ReparseItem puts the new item in place of the old one in its theme;
							// its end date continues the chain.
							item = ReparseItem(origItem);
							lastWarnings++;
						}
						
						_prevEndDate = ToDate(item.Period.To);	
					}
				}
			} while (warnings > lastWarnings);
		}
		
		/// <summary>
		/// With prefix "X", an empty text becomes "X", "foo" becomes "X: foo", and a text already
		/// starting with "X:" is left alone.
		/// </summary>
		private void SetTextPrefixes() {
			string prfx, prfxCol;
			foreach (Theme theme in _themes) {
				if (theme.TextPrefix == "") continue;
				
				prfx   = theme.TextPrefix;
				prfxCol = prfx + ":";
				foreach (ThemeItem i in theme.Items) {
					if (i is ThemeName) continue;
					
					if (i.Text == "")
						i.Text = prfx;
					else if (!i.Text.StartsWith(prfxCol))
						i.Text = prfxCol + " " + i.Text.Trim();
				}	
			}			
		}
		
		/// <summary>
		/// Copies each theme's flag onto its items. This runs before CompactThemes moves joined
		/// items, so every item keeps its original theme's setting.
		/// </summary>
		private void SetShowDuration() {
			foreach (Theme theme in _themes) {
				foreach (ThemeItem item in theme.Items) {
					item.ShowDuration = theme.ShowDuration;
				}
			}
			
		}
		
		/// <summary>
		/// Master themes are the shown ones with no join. Hidden and joined themes drop out of
		/// _themes but stay in _allThemes for FinallyJoinThemes.
		/// </summary>
		private void CompactThemes() {
            List<Theme> themes2 = new List<Theme>();
            //
			// erst alle Masterthemes one particular order schreiben
			//
			foreach (Theme masterTheme in _themes) {
				if (masterTheme.Show && masterTheme.JoinWithTheme == null)
                    themes2.Add(masterTheme);
			}
			_allThemes = _themes;
			_themes = themes2;
			
			//
			// Artefakte aus dem Join/Include-Process bereinigen
			//
            foreach (Theme masterTheme in _themes) {
				FinallyJoinThemes(masterTheme, masterTheme);
			}
		}
		
		private List<Theme> _allThemes;
		
		/// <summary>
		/// Walks the join tree depth-first and moves each joined theme's items to the master. The
		/// recursion runs before the Show check, so children of a hidden joined theme are still
		/// moved.
		/// </summary>
		private void FinallyJoinThemes(Theme masterTheme, Theme theme)
		{
			// The themes joined to a theme are the ones whose JoinWithTheme points at it.
			foreach (Theme jt in _allThemes.Where(t => t.JoinWithTheme == theme)) {
				FinallyJoinThemes(masterTheme, jt);
				
				if (!jt.Show)
					continue;
				
				if (!jt.SomethingToShow) {
					continue;
				}
				
				foreach (ThemeItem i in jt.Items.ToArray()) {
					if (i is ThemeName) continue;
					
					i.Theme = masterTheme;
				}
			}
		}

		
		/// <summary>
		/// Stable partition: header themes come first, and the relative order within each group is
		/// kept.
		/// </summary>
		private void ThemeHeadersFirst()
		{
            List<Theme> themes2 = new List<Theme>();
			
			foreach (Theme theme in _themes) {
				if (theme.Header) themes2.Add(theme);
			}
			
			foreach (Theme theme in _themes) {
				if (!theme.Header) themes2.Add(theme);
			}
			_themes = themes2;
		}

		public void DumpThemeItems(string fileName) {
			StreamWriter sw = new StreamWriter(fileName);
			foreach (Theme theme in _themes)
				theme.Dump("", sw);
			
			sw.Close();
		}
		
		/// <summary>
		/// Gathers the distinct original themes of the items now under the master themes, so joined
		/// themes' calc rows are written as well.
		/// </summary>
		public void DumpCalc(string fileName) {
			List<Theme> masterThemes = new List<Theme>();
			
			foreach (Theme masterTheme in _themes) {
				foreach (ThemeItem item in masterTheme.Items) {
					if (!masterThemes.Contains(item.OriginalTheme)) {
						masterThemes.Add(item.OriginalTheme);
					}
				}
			}
			
			StreamWriter sw = new StreamWriter(fileName);
			foreach (Theme masterTheme in masterThemes) {
				if (masterTheme.CalcList.Count > 0)
					sw.WriteLine("Theme '{0}'", masterTheme.Name.Text);
				foreach (Calc calc in masterTheme.CalcList) {
					calc.Dump(sw);
				}
			}
			
			sw.Close();
			
		}
		#endregion

		/// <summary>
		/// Throws when only one end was set through a setter. With neither set, scans the final
		/// themes' items, starting from inverted sentinel values, and falls back to today plus 365
		/// days when there are no items.
		/// </summary>
		private void SetMinMaxDate() 
		{
			bool noMinDate = _minDate == null;
			bool noMaxDate = _maxDate == null;
			if (noMinDate != noMaxDate) throw new ArgumentException("_minDate set and _maxDate not set or vice-versa");
			
			if (noMinDate) {
				_minDate = new Date();
				_minDate.DateTime = DateTime.MaxValue;
				_maxDate = new Date();
				_maxDate.DateTime = DateTime.MinValue;
				
				bool foundSomething = false;
				foreach (Theme theme in _themes) {
					foreach (ThemeItem item in theme.Items) {
						if (item is ThemeName) continue;
						
						if (item.Period.From.DateTime < _minDate.DateTime) {
							_minDate = ToDate(item.Period.From);
							foundSomething = true;
						}
						if (item.Period.To.DateTime > _maxDate.DateTime) {
							_maxDate = ToDate(item.Period.To);
							foundSomething = true;
						}
					}
				}
				if (!foundSomething) {
					_minDate = new Date();
					_minDate.DateTime = DateTime.Today;
					_maxDate = _minDate.Clone();
					_maxDate.DateTime = _maxDate.DateTime + TimeSpan.FromDays(365);
				}
			}
			
			// The padding is 5% of the span but at least 7 days: a 300-day span gets 15 days on
			// each side, a 100-day span gets 7.
			int border = Math.Max(7, (int)((_maxDate.DateTime - _minDate.DateTime).TotalDays*0.05));
			if (_minDate.DateType == DateType.Tag || !_dateRangeSet) _minDate.DateTime = _minDate.DateTime + TimeSpan.FromDays(-border);
			if (_maxDate.DateType == DateType.Tag || !_dateRangeSet) _maxDate.DateTime = _maxDate.DateTime + TimeSpan.FromDays(border);
			
			// originale min/max Werte kopieren
			_minDateOriginal = _minDate;
			_maxDateOriginal = _maxDate;
		}
		
		/// <summary>
		/// Checks run in a fixed order: continuation line, blank, comment, keywords, theme header,
		/// theme property, and otherwise an item. An indented line with no previous item falls
		/// through and is parsed like any other line.
		/// </summary>
		public void Parse(string line, TimeSpan minLen) {
			
			// Continuation lines are joined to the previous item's text with CRLF.
			if (line.StartsWith("\t") && _prevItem != null) {
				if (_prevItem.Text != "") _prevItem.Text += "\r\n";
				_prevItem.Text += line.Substring(1).Trim();
				
				return;
			}
			
			string tline = line.Trim();
			
			
			if (tline=="") {
				_prevItem = null;
				return;
			}
			
			if (tline.StartsWith("#")) return;
						
			// Project title
			if (tline.ToLower().StartsWith("title ")) {
				_title.Text = tline.Substring("title ".Length).Trim();
				_title.LineNo = _currentLineNo;
				_title.File = _currentFile;
				_prevItem = null;
				_lastLineType = LineType.Title;
				return;
			}
			
			// LinesVisible
			if (tline.ToLower() == "nolines") {
				_linesVisible = false;
				_prevItem = null;
				return;
			}
			
			// FullWeek
			if (tline.ToLower() == "fullweek") {
				_fullWeek = true;
				_prevItem = null;
				return;
			}
			
			// DateRange
			if (DateRange(line)) {
				_prevItem = null;
				return;
			}
			
			// Theme spacing
			if (tline.ToLower().StartsWith("spacing ")) {
				string th_sp = tline.Substring("spacing ".Length);
				try {
					// An unknown spacing name is ignored, and the previous item is kept.
					_themeSpacing = (ThemeSpacing)Enum.Parse(typeof(ThemeSpacing), th_sp, true);
				}
				catch (ArgumentException) {}
				return;
			}
			
			// Parse more special days
			if (tline.ToLower().StartsWith("specialday ")) {
				string str = tline.Substring("specialday ".Length);
				
				// Reading CurrentTheme here creates the "default" theme if none exists yet. A
				// period written here still moves _prevEndDate through GetPeriod.
				Theme tmpTheme = CurrentTheme;
				_currentTheme = _moreSpecialDaysTheme;
				ThemeItem specDay = GetThemeItem(str);
				specDay.Theme = CurrentTheme;
				specDay.Statement.LineNo = _currentLineNo;
				specDay.Statement.File = _currentFile;
					
				_currentTheme = tmpTheme;
				return;
			}
			
			// Themensatz?
			string themeName;
			// A trailing colon makes a theme header; a second header with the same name selects
			// the existing theme again.
			if (tline[tline.Length-1] == ':') {
				themeName = tline.Substring(0, tline.Length - 1).Trim();
				NextTheme(themeName);
				_prevItem= null;
				_lastLineType = LineType.Theme;
				return;
			}
			
			// Parse theme properties
			if (_lastLineType == LineType.Theme) {
				bool isColorName;
				// A bare color name right after a header sets the theme color.
				Color c = PGuiColor.FromName(tline, out isColorName);
				if (isColorName) {
					CurrentTheme.Color = c;
					return;
				}
			}
			if (_lastLineType == LineType.Theme && tline.ToLower() == "noshow") {
				CurrentTheme.Show = false;
				
			}
			else if (_lastLineType == LineType.Theme && tline.ToLower() == "showname") {
				CurrentTheme.Name.Show = true;
				CurrentTheme.Name.Statement.LineNo = _currentLineNo;
				CurrentTheme.Name.Statement.File = _currentFile;
				
			} 
			else if (_lastLineType == LineType.Theme && tline.ToLower() == "showduration") {
				CurrentTheme.ShowDuration = true;
				
			} 
			else if (_lastLineType == LineType.Theme && tline.ToLower().StartsWith("calc ")) {
				string calcStr = tline.Substring("calc ".Length);
				Calc calc = new Calc(calcStr, _moreSpecialDays);
				
				CurrentTheme.CalcList.Add(calc);
			} 
			else if (_lastLineType == LineType.Theme && tline.ToLower()=="header") {
				CurrentTheme.Header = true;
			}
			else if (_lastLineType == LineType.Theme && tline.ToLower().StartsWith("join ")) {
				themeName = tline.Substring("join ".Length);
				// GetTheme creates the target if it does not exist yet, so a join may name a theme
				// defined later.
				Theme theme = GetTheme(themeName);
				if (theme != null) CurrentTheme.JoinWithTheme = theme;
			}
			else if (_lastLineType == LineType.Theme && tline.ToLower()=="shorttext") {
				CurrentTheme.ShortText = true;
			}
			else if (_lastLineType == LineType.Theme && tline.ToLower().StartsWith("recolor ")) {
				string themeColor = tline.Substring("recolor ".Length);
				CurrentTheme.Recolor(themeColor);
			}
			else if (_lastLineType == LineType.Theme && tline.ToLower().StartsWith("prefix ")) {
				string prefix = tline.Substring("prefix ".Length);
				CurrentTheme.TextPrefix = prefix;
			}
			else {	
				// Any other line is an item; the untrimmed line is fine, because splitting drops
				// empty tokens.
				ThemeItem item = GetThemeItem(line);
				item.Statement.LineNo = _currentLineNo;
				item.Statement.File = _currentFile;
				item.MinLen = minLen;
				_prevItem = item;
				if (item is Milestone) _lastLineType = LineType.Milestone; else _lastLineType = LineType.Activity;
				
				// we record previous end and start date
				_prevEndDate = ToDate(item.Period.To);		
				_prevStartDate = ToDate(item.Period.From);		
				
				// remove an item which is included multiple times
				if (_currentFile != null && !IsNewThemeItem(_currentLineNo, _currentFile)) return;
				
				item.Theme = CurrentTheme;
				
				// test wether the item should be display in an additional
				// calc row
				foreach (Calc calc in CurrentTheme.CalcList) {
					calc.AddIfApplies(item);
				}
			}
		}
		
		private bool IsNewThemeItem(int lineNo, FileInfo file)
		{
			string key = lineNo.ToString() + file.FullName;
			if (_uniqueThemeItems.ContainsKey(key)) return false;
			_uniqueThemeItems.Add(key, null);
			return true;
		}
		
		/// <summary>
		/// Parses the statement again with the item's color as default. The old text is kept from
		/// where the new text begins, which drops tokens that are now read as dates. Example:
		/// "design 2w Build" first gives text "design 2w Build" and a warning; once tag "design"
		/// exists, the reparse reads a 14-day duration and text "Build", and the old text is cut
		/// from index 6.
		/// </summary>
		private ThemeItem ReparseItem(ThemeItem item) {
			
			ThemeItem newItem = GetThemeItem(item.Statement.Text, item.Color);
			newItem.Text = item.Text.Substring(item.Text.IndexOf(newItem.Text));
			newItem.Statement = item.Statement.Clone();
			newItem.MinLen = item.MinLen;
			item.ReplaceBy(newItem);
			return newItem;
		}
		
		private ThemeItem GetThemeItem(string statement) {
			// The default color is the current theme's color, or PGuiColor.Default if it has none.
			return GetThemeItem(statement, CurrentTheme.Color ?? PGuiColor.Default);
		}
		
		private ThemeItem GetThemeItem(string statement, Color defaultColor) {
			string[] args = statement.Split(DELIMITERS, StringSplitOptions.RemoveEmptyEntries);
			
			if (args.Length <= 0) return null;
			
			Date startDate = _prevEndDate.Clone();
			Date endDate = null;
			TimeSpan duration = TimeSpan.Zero;
			TimeSpan offset = TimeSpan.Zero;
			Color color = defaultColor;
			string text = "";
			// The warning stays set unless some token parses as a date, period, offset or
			// duration. A line of text only becomes a milestone at _prevEndDate with a warning.
			bool warning = true;
			

			State state = State.Date;
			for (int i=0; i<args.Length; ) {
				switch (state) {

					// Date
					case State.Date:
						try {
							// A period token sets both ends and goes straight to Color, so no
							// offset or duration is read after it.
							startDate = GetPeriod(args[i], out endDate);
							warning = false;
							offset = TimeSpan.Zero;
							state = State.Color;
							i++;
						}
						catch (FormatException) {
							try {
								startDate = GetDateTime(args[i]);
								warning = false;
								state = State.Offset;
								i++;
							} 
							catch (FormatException) {
								state = State.Offset;
							} 
						}
						break;
						
					// Offset
					case State.Offset:
						// When only one token remains, the offset step is skipped, so a lone final
						// token such as "2w" in "kw10 2w" is tried as the duration.
						if (i < args.Length - 1) {
							try {
								offset = GetDuration(args[i]);
								warning = false;
								state = State.Duration;
								i++;
							}
							catch (FormatException) {
								offset = TimeSpan.Zero;
								state = State.Color;
							}
						}
						else {
							state = State.Duration;
							offset = TimeSpan.Zero;
						}
						break;
						
					// Duration
					case State.Duration:
						try {
							duration = GetDuration(args[i]);
							warning = false;
							state = State.Color;
							i++;
						}
						catch (FormatException) {
							// "kw10 2w red Task" reads 2w as an offset, then fails on "red" as a
							// duration; the offset then becomes the duration, so the item lasts 14
							// days from kw10.
							if (offset != TimeSpan.Zero) {
								duration = offset; 
								offset = TimeSpan.Zero;
							}
							else 
								duration = TimeSpan.Zero;
							state = State.Color;
						}
						break;
						
					// Color
					case State.Color:
						bool isColorName;
						color = PGuiColor.FromName(args[i], out isColorName);
						state = State.Text;
						if (isColorName)
							i++;
						else
							color = defaultColor;
						break;
					
					// Text
					case State.Text:
						if (text != "") text += " ";
						text += args[i].Trim();
						state = State.Text;
						i++;
						break;
						
					default:  // should never happen
						break;
				}
			}

			// The offset moves the start; the item lasts its duration from there.
			startDate.DateTime = startDate.DateTime + offset;
			if (endDate == null) endDate = new Date(startDate.DateTime + duration);
			
			// Negative durations are allowed: "kw10 -2w" ends 14 days before kw10, and the swap
			// turns this into a valid period.
			if (endDate.DateTime < startDate.DateTime) {
				Date anchor = startDate;
				startDate = endDate;
				endDate = anchor;
			}
			// Kept as Date objects so EvalDateRange can read the DateType of each end.
			_itemStartDate = startDate;
			_itemEndDate = endDate;
			Period period = new Period(ToOffset(startDate), ToOffset(endDate));
			
			ThemeItem themeItem;
			// A zero-length period becomes a milestone, anything else an activity.
			if (period.Duration == TimeSpan.Zero) 
				themeItem = new Milestone(period);
			else 
				themeItem = new Activity(period);
			
			themeItem.Color = color;
			themeItem.Text = text;
			// Items with this warning are reparsed by ResolveForwardReferences.
			if (warning) themeItem.SetWarning("Ungenügende Zeitangabe");
			
			CheckItemText(themeItem);
			themeItem.Statement.Text = statement;
			
			return themeItem;
		}
		
		/// <summary>
		/// For each colon-separated segment whose first word parses as a duration, sets a warning
		/// and replaces that token with dashes everywhere in the text: "Build: 3d review" becomes
		/// "Build: -- review".
		/// </summary>
		private void CheckItemText(ThemeItem item)
		{
			string[] texts = item.Text.Split(':');
			string tlen;
			foreach (string text in texts) {
				try {
					tlen = text.Trim().Split(' ')[0];
					GetDuration(tlen);
					item.SetWarning(string.Format("Vorgangstext darf nicht mit einer Längenangabe (hier: {0}) beginnen.", tlen));
					item.Text = item.Text.Replace(tlen, new string('-', tlen.Length));
				}
				catch (FormatException) {}
			}
		}
		
		#region daterange
		private string _dateRangeStr;
		private Date _itemStartDate;
		private Date _itemEndDate;
		/// <summary>
		/// Only stores the text, so the range can name tags defined anywhere in the plan; the last
		/// daterange statement wins.
		/// </summary>
		private bool DateRange(string line) {
			if (!line.ToLower().Trim().StartsWith("daterange ")) return false;
			
			_dateRangeStr = line.Trim().Substring("daterange ".Length);
			return true;
		}
		/// <summary>
		/// Parsed only after forward references are resolved. A result that is a milestone leaves
		/// the range to be computed from the items.
		/// </summary>
		private void EvalDateRange() {
			if (_dateRangeStr == null) return;
			ThemeItem item = GetThemeItem(_dateRangeStr);
			if (item is Activity) {
				// The dates as parsed, so a bound given by reference keeps its DateType.
				_minDate = _itemStartDate.Clone();
				_maxDate = _itemEndDate.Clone();
				_dateRangeSet = true;
			}
		}
		#endregion
		
		#region more special days
		/// <summary>
		/// Items without a warning become DayOff entries keyed by start date, and the first entry
		/// for a date wins. A leading '-' is stripped and clears checkWorkingDay. Any warned item
		/// makes the theme and its name visible.
		/// </summary>
		private void EvalMoreSpecialDays() {
			_moreSpecialDaysTheme.Show = false;
			
			foreach (ThemeItem item in _moreSpecialDaysTheme.ItemList) {
				if (!item.Warning) {
					if (!_moreSpecialDays.ContainsKey(item.Period.From)) {
						bool checkWorkingDay = true;
						string desc = item.Text;
						if (item.Text.StartsWith("-")) {
							checkWorkingDay = false;
							desc = item.Text.Substring(1);
						}
						_moreSpecialDays.Add(item.Period.From, 
						                     new DayOff(item.Period.From,
						                                    desc,
						                                    checkWorkingDay));
					}
				}
				else {
					_moreSpecialDaysTheme.Show = true;
					_moreSpecialDaysTheme.Name.Show = true;
				}
			}
		}
		#endregion
		
		#region Theme, ThemeItem
		private void NextTheme(string themeName) {
			Theme theme = GetTheme(themeName);
			_currentTheme = theme;
				
		}
		
		
		/// <summary>
		/// The lookup is case-insensitive and runs over whatever _themes holds at the time, which
		/// during a selective include is the temporary list. A missing theme is created and
		/// appended.
		/// </summary>
		private Theme GetTheme(string themeName) {
			foreach (Theme th in _themes) {
				if (th.Name.Text.ToLower() == themeName.ToLower()) 
					return th;
			}
			
			Theme theme = new Theme();
			theme.Name.Text = themeName;
			_themes.Add(theme);
			return theme;
		}
		#endregion
		
		#region DateTime
		private Date GetDateTime(string dateStr) {
			TimeSpan unit;
			return GetDateTime(dateStr, out unit);
		}
		
		/// <summary>
		/// Calendar forms are tried first, then tags. If both fail, the calendar parse error is
		/// rethrown. Tags get a unit of zero, so a period ending at a tag ends exactly at that
		/// date.
		/// </summary>
		private Date GetDateTime(string dateStr, out TimeSpan unit)
		{
			try {
				return ParseDateTime(dateStr, out unit);
			}
			catch (FormatException e) {
				try {
					unit = TimeSpan.FromDays(0);	
					return GetTaggedDateTime(dateStr);
				}
				catch (FormatException) {
					throw e;
				}
			}
		}
		
		/// <summary>
		/// The unit is the length of the named span, which GetPeriod adds to an end date. A year
		/// gives the days to the next 1 January, "mar-24" gives 31, a plain parsed date 1, a "kw"
		/// week 7, a quarter three months, and a weekday form like "mo/12" 1.
		/// </summary>
		public Date ParseDateTime(string dateStr, out TimeSpan unit) {
			Date date;
			DateTime dt;
			
			// JJJJ
			try {
				date = DateTimeFromYear(dateStr);
				
				dt = new DateTime(date.DateTime.Year + 1, 1, 1);
				unit = dt - date.DateTime;
				return date;
			} catch (FormatException) {}
			
			// mmm-JJ
			try {
				date = DateTimeFromMonthYear(dateStr);
				
				int mn = date.DateTime.Month + 1;
				int yr = date.DateTime.Year;
				if (mn == 13) { mn = 1;	++yr; }
				dt = new DateTime(yr, mn, 1);
				unit = dt - date.DateTime;
				return date;
			} catch (FormatException) {}
			
			// Versuche verschiedene Standardparser bis einer trifft
			try {
				// Period tokens are kept away from DateTime.Parse so they reach GetPeriod's split
				// instead.
				if (dateStr.Contains("..")) throw new FormatException("DateTime must not contain '..'");
				unit = TimeSpan.FromDays(1);
				date = new Date();
				date.DateTime = DateTime.Parse(dateStr, CULTURE_CH);
				
				return date;
			} catch (FormatException e) {
				// KW-28-JJ
				if (dateStr.ToLower().StartsWith("kw")) {
					unit = TimeSpan.FromDays(7);
					try {
						return DateTimeFromDayWeekYear(DayOfWeek.Monday, dateStr.Substring(2));
					}
					catch (ArgumentOutOfRangeException ex) {
						throw new FormatException(ex.Message);
					}
				}
				
				// Q1-JJ
				if (dateStr.ToLower().StartsWith("q")) {
					date = DateTimeFromQuarterYear(dateStr.Substring(1));
					
					int mn = date.DateTime.Month + 3;
					int yr = date.DateTime.Year;
					if (mn > 12) { mn-=12; ++yr; }
					dt = new DateTime(yr, mn, 1);
					unit = dt - date.DateTime;
					return date;
				}
				
				// Mo/KW-12-JJ
				string[] s = dateStr.Split('/');
				if (s.Length <= 1) throw e;
				
				unit = TimeSpan.FromDays(1);
				switch (s[0].ToLower()) {
					case "mo": return DateTimeFromDayWeekYear(DayOfWeek.Monday,     s[1]);
					case "di": return DateTimeFromDayWeekYear(DayOfWeek.Tuesday,    s[1]);
					case "mi": return DateTimeFromDayWeekYear(DayOfWeek.Wednesday,  s[1]);
					case "do": return DateTimeFromDayWeekYear(DayOfWeek.Thursday,   s[1]);
					case "fr": return DateTimeFromDayWeekYear(DayOfWeek.Friday,     s[1]);
					case "sa": return DateTimeFromDayWeekYear(DayOfWeek.Saturday,   s[1]);
					case "so": return DateTimeFromDayWeekYear(DayOfWeek.Sunday,     s[1]);
					default: throw e;
				}
			}
		}
		
		private Date DateTimeFromYear(string yearStr) {
			
			yearStr = yearStr.Trim();
			// The value must be exactly four characters; int.Parse throws a FormatException for
			// non-digits.
			if (yearStr.Length != 4) throw new FormatException(yearStr + ": 4 characters expected");
			
			int year = int.Parse(yearStr);
			return new Date(new DateTime(year, 1, 1));
		}
		
		private bool ContainsYear(string dateStr)
		{
			string dateStrWithoutYear;
			int year;
			
			return ExtractYear(dateStr, out dateStrWithoutYear, out year);
		}
		
		/// <summary>
		/// Reads the number after the last '-'. Two-digit years pivot at 50: "-49" gives 2049 and
		/// "-50" gives 1950. A trailing '-' or a non-numeric suffix returns false and keeps the
		/// whole string.
		/// </summary>
		private bool ExtractYear(string dateStr, out string dateWithoutYearStr, out int year)
		{
			year = -1;
			int p = dateStr.LastIndexOf(YEAR_DELIMITER);
			if (p == -1 || p == dateStr.Length-1) {
				dateWithoutYearStr = dateStr;
				return false;
			}
			else {
				dateWithoutYearStr = dateStr.Substring(0, p);
				try {
					year = int.Parse(dateStr.Substring(p+1));
				}
				catch (FormatException) { 
					dateWithoutYearStr = dateStr;
					return false;
				}
				
				if (year < 100) year += (year < 50 ? 2000 : 1900);
				return true;
			}
		}
		
		private Date DateTimeFromMonthYear(string monthYear) {
			if (monthYear == "") throw new FormatException("monthYear must not be empty");
			
			string monthStr;
			int year;
			
			bool noYear = !ExtractYear(monthYear, out monthStr, out year);
			
			// Month names may be English or German. A name found at index 9 ("apr") gives 9/3+1 =
			// April. The %3 test rejects matches that straddle two names, such as "anf" at index
			// 1.
			string months  = "janfebmaraprmayjunjulaugsepoctnovdec";
			string monthsD = "janfebmaraprmaijunjulaugsepoktnovdez";
			
			int month = months.IndexOf(monthStr.ToLower());
			if (month == -1) month = monthsD.IndexOf(monthStr.ToLower());
			if (month == -1 || month % 3 != 0 || monthStr.Length != 3) throw new FormatException(monthYear + " does not contain a valid month name");
			
			month /= 3;
			++month;
			
			// Without a year, the month is taken from whichever of three years lies closest to
			// _prevEndDate.
			if (noYear) return ClosestToPrevDateByMonth(month); else
			return new Date(new DateTime(year, month, 1));
		}
				
		private Date DateTimeFromQuarterYear(string quarterYear) 
		{
			if (quarterYear == "") throw new FormatException("quarterStr must not be empty");
			
			string quarterStr;
			int year;
			
			bool noYear = !ExtractYear(quarterYear, out quarterStr, out year);
			int quarter = int.Parse(quarterStr);
			if (quarter < 1 || quarter > 4) throw new FormatException("'" + quarterStr + "' is not a valid quarter definition");
			
			// "q3" gives month (3-1)*3+1 = 7.
			int month = (quarter-1)*3 + 1;
			
			if (noYear) return ClosestToPrevDateByMonth(month);
			return new Date(new DateTime(year, month, 1));
		}
		
		private Date DateTimeFromDayWeekYear(DayOfWeek day, string weekYear) {
			string weekStr;
			int year;
			
			bool noYear = !ExtractYear(weekYear, out weekStr, out year);
			int week = int.Parse(weekStr);
			
			// Without a year, the date is computed for the year of _prevEndDate and the years
			// before and after, and the closest one is used. After a late-December item, "kw2"
			// lands in the following year.
			if (noYear) {
				// Hack: im vorgell. Ende (Spalte 1 der Zeile) 
				// kann alles vorkommen 
				// 1. Ein Datum vom aktuellen Jahr
				// 2. Ein Datum vom Vorjahr
				// 3. Ein Datum vom Folgejahr
				// Damit also auch bei erweiterten Jahren das 
				// Datum aus dem richtigen Jahr genommen wird 
				// hier der entsprechende Hack: alle 3 berechnen,
				// und die Einträge raussuchen, die am nächsten am
				// Ende von Spalte 1 liegen als Datum nehmen
				
				Date d1 = DateTimeFromDayWeekYear(day, week, _prevEndDate.DateTime.Year);
				Date d2 = DateTimeFromDayWeekYear(day, week, _prevEndDate.DateTime.Year - 1);
				Date d3 = DateTimeFromDayWeekYear(day, week, _prevEndDate.DateTime.Year + 1);
				return ClosestToPrevDate(d1, d2, d3);
			}
			else {
				return DateTimeFromDayWeekYear(day, week, year);
			}
		}
		
		private Date DateTimeFromDayWeekYear(DayOfWeek day, int week, int year)
		{
			Date date = new Date();
			// The Monday of the week from DateLib, moved forward to the requested weekday.
			date.DateTime = (DateLib.GetMondayFromWeek(week, year) + 
			                DateLib.PosDayDiff(day, DayOfWeek.Monday)).DateTime;
				
			return date;
		}
			
	        private Date ClosestToPrevDateByMonth(int month)
        {
            // Hack: im vorgell. Ende (Spalte 1 der Zeile) 
            // kann alles vorkommen 
            // 1. Ein Datum vom aktuellen Jahr
            // 2. Ein Datum vom Vorjahr
            // 3. Ein Datum vom Folgejahr
            // Damit also auch bei erweiterten Jahren das 
            // Datum aus dem richtigen Jahr genommen wird 
            // hier der entsprechende Hack: alle 3 berechnen,
            // und die Einträge raussuchen, die am nächsten am
            // Ende von Spalte 1 liegen als Datum nehmen
				
            Date d1 = new Date(new DateTime(_prevEndDate.DateTime.Year, month, 1));
            Date d2 = new Date(new DateTime(_prevEndDate.DateTime.Year - 1, month, 1));
            Date d3 = new Date(new DateTime(_prevEndDate.DateTime.Year + 1, month, 1));
            return ClosestToPrevDate(d1, d2, d3);
        }
		
		
		/// <summary>
		/// Returns the date nearest _prevEndDate; on ties the later argument wins, e.g. equal
		/// distances for date1 and date2 return date2.
		/// </summary>
		private Date ClosestToPrevDate(Date date1, Date date2, Date date3)
		{
			double d1 = Math.Abs((date1.DateTime - _prevEndDate.DateTime).TotalDays);
			double d2 = Math.Abs((date2.DateTime - _prevEndDate.DateTime).TotalDays);
			double d3 = Math.Abs((date3.DateTime - _prevEndDate.DateTime).TotalDays);
			if (d1 < Math.Min(d2, d3)) return date1;
			if (d2 < d3) return date2;
			return date3;
		}
			
		/// <summary>
		/// "." gives the previous item's start. ".name" gives the start of the first item whose
		/// colon-separated text segment starts with name, and "name" gives its end. Matching is by
		/// prefix, in theme and item order.
		/// </summary>
		private Date GetTaggedDateTime(string tag) {
			if (tag == "") throw new FormatException("tag must not be empty");
			
			bool startOfTag = false;
			if (tag.StartsWith(".")) {
				if (tag == ".") {
                    return _prevStartDate.Clone();
				}
				tag = tag.Substring(1);
				startOfTag = true;
			}
			
			

			foreach (Theme theme in _themes) {
				foreach (ThemeItem item in theme.ItemList) {
					string[] names = item.Text.Split(':');
					
					foreach (string name in names) {
						string ntrimmed = name.Trim();
						if (ntrimmed!="" && ntrimmed.StartsWith(tag)) {
							// Warned items are skipped, so an unresolved item never serves as an
							// anchor.
							if (item.Warning) continue;
							
							if (startOfTag) {
								Date date = ToDate(item.Period.From);
								// Marked as Tag so SetMinMaxDate pads a daterange end that was
								// given by reference.
								date.DateType = DateType.Tag;
								return date;
							}
							else {
								Date date = ToDate(item.Period.To);
								date.DateType = DateType.Tag;
								return date;
							}
						}
					}
				}
			}
			
			// The FormatException leaves the referencing item warned, so a later pass can try
			// again.
			throw new FormatException("'" + tag + "' not found");
		}
		#endregion
		
		#region Period, Duration
		private Date GetPeriod(string periodStr, out Date endDate) {
			string[] args = periodStr.Split(PERIOD_DELIMITER, StringSplitOptions.None);
			if (args.Length != 2) throw new FormatException("'" + periodStr + "' is not a valid period definition");
			
			Date startDate;
			TimeSpan unit;
			Date d;
			// When only the end has a year, the end is parsed first and becomes _prevEndDate, so
			// the yearless start resolves near it: in "nov..feb-25" November falls in 2024.
			// Otherwise the start is parsed first (an empty start means _prevEndDate) and anchors
			// the end.
			if (args[0] != "" && ContainsYear(args[1]) && !ContainsYear(args[0])) {
				d = GetDateTime(args[1], out unit);
				_prevEndDate = d;
				startDate = GetDateTime(args[0]);
			}
			else {
				startDate = args[0] == "" ? _prevEndDate.Clone() : GetDateTime(args[0]);
				_prevEndDate = startDate;
				d = GetDateTime(args[1], out unit);	
			}
			// The end moves by its unit, so the whole end span is included: "mar..jun" ends at the
			// start of July.
			d.DateTime = d.DateTime + unit;
			endDate = d;		
			
			return startDate;
		}
		
		/// <summary>
		/// The program's dates are midnight at offset zero, like Util.DateLib.GetDate.
		/// </summary>
		private static DateTimeOffset ToOffset(Date date) {
			return new DateTimeOffset(date.DateTime.Ticks, TimeSpan.Zero);
		}
		
		private static Date ToDate(DateTimeOffset date) {
			return new Date(date.DateTime);
		}
		
		/// <summary>
		/// Adds up number-and-unit pairs: d or t is days, w is weeks, m is 30 days, y or j is 365
		/// days. "1w3d" gives 10 days, "1.5w" gives 10.5 and "-2w" gives -14. A bare number or a
		/// unit letter with no number throws a FormatException.
		/// </summary>
		private TimeSpan GetDuration(string durationStr) {
			durationStr = durationStr.ToLower();
			
			TimeSpan timeSpan = TimeSpan.Zero;
			bool found = false;
			int st = 0;
			
			for (int i=0; i<durationStr.Length; i++) {
				if (!char.IsDigit(durationStr[i]) && durationStr[i] != '+' && durationStr[i] != '-' && durationStr[i] != '.') {
					double d = double.Parse(durationStr.Substring(st, i - st));
					
					found = true;
					switch (durationStr[i]) {
						case 'd': timeSpan += TimeSpan.FromDays(d); break;
						case 't': timeSpan += TimeSpan.FromDays(d); break;
						case 'w': timeSpan += TimeSpan.FromDays(7*d); break;
						case 'm': timeSpan += TimeSpan.FromDays(30*d); break;
						case 'y': timeSpan += TimeSpan.FromDays(365*d); break;
						case 'j': timeSpan += TimeSpan.FromDays(365*d); break;	
						default: throw new FormatException("'" + durationStr + "' is not a valid duration definition");
					}
					st = i+1;
				}
			}
			
			if (found) return timeSpan;
			throw new FormatException("'" + durationStr + "' is not a valid duration definition");
		}
		#endregion
	
	}
}
