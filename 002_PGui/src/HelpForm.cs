/*
 * Puts the help text in a read-only, scrollable box with an OK button docked below it. The text is
 * a public constant, so the same words can be shown outside the dialog.
 */
namespace PGui;

/// <summary>
/// The keys of the main window and the plan language, as a dialog ('h') and as the text the chart
/// shows while no plan is loaded.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class HelpForm : Form
{
    /// <summary>
    /// A verbatim string keeps the source file's own line ends, which may be CR LF or LF alone. The
    /// constructor evens them out before showing the text.
    /// </summary>
    public const string HELP_TEXT =
@"PGui draws a plan file (.txtp) as a chart. Start it with a plan, drop a plan on the window or press 'n'.

Keys
  h  this help                      n  open or create a plan (a new file gets a starter plan)
  r  reload, with the plan's range  e  edit the plan and its included files
  s  save the chart as PNG          m  save the chart as EMF
  p  print                          Ctrl+C  copy the chart to the clipboard
  k  copy the plan's path           d  open the plan's folder
  u  dump the items (dump_<plan>.txt)  a  dump the calc rows (calc_<plan>.txt)
  l  list of colour names           c  edit PGui.ini
  i  install a new version          Left/Right  move the time axis by half the shown span
  Ctrl+wheel  zoom around the date under the mouse
  Hover an item for its dates, double click it to edit its line. Saving the plan redraws it.

Plan language (one statement a line, # starts a comment)
  title <text>                 the chart's title
  nolines                      no guide lines from the time line to the activities
  spacing normal|narrow        labels below the items, or beside them
  daterange <period>           the shown range, e.g. daterange 2024..2025
  specialday <date> [-]<name>  an extra holiday; with '-' a named day that is no holiday
  include <file>               items of another plan; indented lines below it:
      minlen <length>          hide included activities shorter than this
      or <file>                read this file when the first does not exist
      <theme>[:<new name>]     take only these themes, optionally renamed
  <theme>:                     starts a theme (a row); lines right below it set options:
      <colour>  noshow  showname  showduration  header  shorttext
      join <theme>  recolor <colour>  prefix <text>  calc <prefix>[+<prefix>...]
  [<date>|<period>] [<offset>] [<length>] [<colour>] <text>
                               an activity, or a milestone when it has no length;
                               a tab-indented line adds a line to the previous item's text

Dates: 2024, mar, mar-24, 15.03.2024, KW12, KW12-24, Q2, Q2-24, Mo/12 (Monday of week 12; Mo Di Mi Do Fr Sa So),
  <name> the end of the item whose text starts with it, .<name> its start, . the previous start;
  without a date an item starts where the previous one ended.
Periods: <date>..<date> (the end is included), ..<date> from the previous end.
Lengths: 3d (or t), 2w, 1m (30 days), 1y (or j); combined 2w3d; negative -2w runs backwards.";

    public HelpForm()
    {
        // The monospace font and the lack of word wrap keep the two-column key table lined up.
        // Scroll bars in both directions take over when the window is smaller than the text.
        var textBox = new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Both,
            WordWrap = false,
            Font = new Font(FontFamily.GenericMonospace, 9),
            Text = HELP_TEXT.Replace("\r\n", "\n").Replace("\n", Environment.NewLine),
            Dock = DockStyle.Fill,
        };
        var okButton = new Button { Text = "&OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        // Docking goes in reverse order of adding, so the button, added last, takes the bottom
        // edge first. The text box then fills what is left above it.
        Controls.Add(textBox);
        Controls.Add(okButton);
        // The single button is both accept and cancel, so Enter and Escape each close the dialog
        // with OK. Starting with focus on the button leaves the text box unselected.
        AcceptButton = okButton;
        ActiveControl = okButton;
        CancelButton = okButton;
        ClientSize = new Size(760, 560);
        Text = "PGui Help";
    }
}
