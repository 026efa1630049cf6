/*
 * Starts real MainForm windows on generated plan files and drives them by reflection through their
 * private handlers and fields, pumping the message loop until an expected state appears. xUnit
 * builds a new instance for each test, so each test writes a fresh PGui.ini into the common
 * application data folder that points the update check at a local folder; Dispose then puts back
 * the earlier ini or deletes it. Start spaces the forms into separate seconds, loads the plan and
 * waits for the first paint. Field and Call look members up by name, so renaming them breaks these
 * tests.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PGui.Util;
using Xunit;
using static PGui.Tests.Plans;

namespace PGui.Tests;

/// <summary>
/// Drives MainForm as a user does, through its own event handlers, under the X display.
/// </summary>
public class MainFormTests : IDisposable
{
    /// <summary>
    /// Shared by all instances, so each Start compares against the form started just before it,
    /// even from another test.
    /// </summary>
    private static DateTime lastStart;
    private static readonly string ini =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PGui", "PGui.ini");
    /// <summary>
    /// Field initializers run before the constructor body, so this reads the ini before it is
    /// overwritten; null means there was none.
    /// </summary>
    private readonly string savedIni = File.Exists(ini) ? File.ReadAllText(ini) : null;

    /// <summary>
    /// The update check reads an empty folder on this machine instead of the default server.
    /// </summary>
    public MainFormTests()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ini));
        File.WriteAllLines(ini, new[] { "updateUrl = " + new Uri(NewFolder().FullName).AbsoluteUri, "updateVersions = versions.txt" });
    }

    public void Dispose()
    {
        // A previous ini is written back, otherwise the ini this instance made is removed.
        if (savedIni == null) File.Delete(ini); else File.WriteAllText(ini, savedIni);
    }

    /// <summary>
    /// MainForm names its log file by the second it starts in, so each form starts in a second of
    /// its own. `path` finds no notepad++, so no question is asked.
    /// </summary>
    private static MainForm Start(FileInfo plan)
    {
        while (DateTime.Now.ToString("yyyyMMddHHmmss") == lastStart.ToString("yyyyMMddHHmmss")) Thread.Sleep(50);
        // Only this process's path is changed, and it points at an empty folder.
        Environment.SetEnvironmentVariable("path", NewFolder().FullName);
        var form = new MainForm();
        // Recorded after construction, so the next Start waits until the second in which this form
        // was built has passed.
        lastStart = DateTime.Now;
        if (plan != null)
        {
            form.FileName = plan.FullName;
            form.LoadFile();
        }
        form.Show();
        // FullHeight stays 0 until the panel's first paint, whether it draws a chart or the help
        // text. After five seconds the wait ends anyway.
        Pump(() => Panel(form).FullHeight > 0);
        return form;
    }

    /// <summary>
    /// Never fails on a timeout; it only stops pumping, and the assert that follows reports the
    /// failure.
    /// </summary>
    private static void Pump(Func<bool> done, int milliseconds = 5000)
    {
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// A wrong name makes GetField return null, so the call ends in a NullReferenceException.
    /// </summary>
    private static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(target);

    /// <summary>
    /// An exception from the invoked method arrives wrapped in a TargetInvocationException.
    /// </summary>
    private static void Call(object target, string name, params object[] args) =>
        target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(target, args);

    private static ProjectPlanPanel Panel(MainForm form) => Field<ProjectPlanPanel>(form, "projectPlanPanel");

    /// <summary>
    /// Check has no date and starts from Build's end, so its place depends on the first theme. It
    /// is the plan's seventh line.
    /// </summary>
    private static FileInfo TwoThemePlan() =>
        Write(NewFolder(), "plan.txtp", "title Window", "Work:", "showname", "01.03.2024 2w Build", "Test:", "showname", "Build 1w Check");

    [Fact]
    public void StartWithAPlanShowsItsChartTitleAndHeight()
    {
        using var form = Start(TwoThemePlan());
        var panel = Panel(form);
        Assert.Equal(new[] { "Work", "Test" }, panel.ProjectPlan.Themes.Select(theme => theme.Name.Text));
        Assert.StartsWith("PGui (v1.0.0)", form.Text);
        Assert.Contains("plan.txtp", form.Text);
        Assert.Contains("width: " + form.Width, form.Text);
        // The window takes the chart's height plus heightDiff only after the resize has gone
        // through the message loop.
        Pump(() => form.Height == panel.FullHeight + Field<int>(form, "heightDiff"));
        Assert.Equal(panel.FullHeight + Field<int>(form, "heightDiff"), form.Height);
    }

    [Fact]
    public void StartWithoutAPlanShowsTheHelpText()
    {
        using var form = Start(null);
        Assert.Null(Panel(form).ProjectPlan);
        Assert.Equal(HelpForm.HELP_TEXT, Panel(form).HelpText);

        // Keys that need a plan do nothing without one.
        Call(form, "OnKeyDown", new KeyEventArgs(Keys.Left));
        Call(form, "OnKeyDown", new KeyEventArgs(Keys.Right));
        Call(form, "OnKeyPress", new KeyPressEventArgs('u'));
        Call(form, "OnKeyPress", new KeyPressEventArgs('a'));
        // Reaching this point without an exception, and still without a plan, is the check.
        Assert.Null(Panel(form).ProjectPlan);
    }

    [Fact]
    public void SavingThePlanOrAnIncludedFileReloadsIt()
    {
        var folder = NewFolder();
        var include = Write(folder, "inc.txtp", "Inc:", "01.03.2024 1w Included");
        var plan = Write(folder, "plan.txtp", "include inc.txtp");
        using var form = Start(plan);
        var panel = Panel(form);

        var loaded = panel.ProjectPlan;
        // Appending changes the file's last write time. The wait ends once the panel holds a
        // different, non-null plan object.
        File.AppendAllText(plan.FullName, "Own:\n01.04.2024 1w Added\n");
        Pump(() => panel.ProjectPlan != loaded && panel.ProjectPlan != null);
        Assert.Contains(panel.ProjectPlan.Themes, theme => theme.Name.Text == "Own");

        loaded = panel.ProjectPlan;
        // Included files are watched as well; after the reload, Inc holds two items.
        File.AppendAllText(include.FullName, "01.05.2024 1w Also included\n");
        Pump(() => panel.ProjectPlan != loaded && panel.ProjectPlan != null);
        Assert.Equal(2, panel.ProjectPlan.Themes.Single(theme => theme.Name.Text == "Inc").ItemList.Count);
    }

    [Fact]
    public void LeftAndRightMoveTheAxisWhichAReloadKeepsAndRResets()
    {
        // The end date counts as included: 01.01..30.01 gives MinDate 1 Jan and MaxDate 31 Jan, a
        // span of 30 days.
        var plan = Write(NewFolder(), "plan.txtp", "daterange 01.01.2024..30.01.2024", "Work:", "10.01.2024 1w A");
        using var form = Start(plan);
        var panel = Panel(form);

        // Left moves by half the span: 30 / 2 = 15 days, giving 17 Dec to 16 Jan. Right, after the
        // reset, gives 16 Jan to 15 Feb.
        Call(form, "OnKeyDown", new KeyEventArgs(Keys.Left));
        Assert.Equal((Day(2023, 12, 17), Day(2024, 1, 16)), (panel.ProjectPlan.MinDate, panel.ProjectPlan.MaxDate));

        // ReloadFile keeps the moved range, while 'r' goes back to the plan's own daterange.
        form.ReloadFile();
        Assert.Equal((Day(2023, 12, 17), Day(2024, 1, 16)), (panel.ProjectPlan.MinDate, panel.ProjectPlan.MaxDate));

        Call(form, "OnKeyPress", new KeyPressEventArgs('r'));
        Assert.Equal((Day(2024, 1, 1), Day(2024, 1, 31)), (panel.ProjectPlan.MinDate, panel.ProjectPlan.MaxDate));

        Call(form, "OnKeyDown", new KeyEventArgs(Keys.Right));
        Assert.Equal((Day(2024, 1, 16), Day(2024, 2, 15)), (panel.ProjectPlan.MinDate, panel.ProjectPlan.MaxDate));
    }

    [Fact]
    public void ExportIsNamedAfterThePlansDateAndName()
    {
        // The plan has no extension. The export name is the plan's last write date as yyyy_MM_dd,
        // an underscore, the plan name and the extension, inside the plan's folder.
        var plan = Write(NewFolder(), "plan", "Work:", "01.03.2024 2w Build");
        using var form = Start(plan);
        var name = (string)typeof(MainForm).GetMethod("GetExportFileName", BindingFlags.NonPublic | BindingFlags.Instance)!
                                           .Invoke(form, new object[] { "png" });
        Assert.Equal(Path.Combine(plan.DirectoryName, $"{plan.LastWriteTime:yyyy_MM_dd}_plan.png"), name);
    }

    [Fact]
    public void DroppedFileIsOpened()
    {
        using var form = Start(TwoThemePlan());
        var other = Write(NewFolder(), "other.txtp", "Dropped:", "01.03.2024 1w X");
        var data = new DataObject(DataFormats.FileDrop, new[] { other.FullName });
        // FileName then holds only the dropped file's name, not its full path.
        Call(form, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        Assert.Equal("other.txtp", form.FileName);
        Assert.Equal("Dropped", Panel(form).ProjectPlan.Themes.Single().Name.Text);
    }

    [Fact]
    public void HoverHighlightsWithATooltipAndDoubleClickEditsTheLine()
    {
        using var form = Start(TwoThemePlan());
        var panel = Panel(form);
        var check = panel.ProjectPlan.Themes[1].ItemList.Single();
        // Text sizes are only known after a paint. A point 2 pixels inside the label's corner then
        // falls on Check.
        Pump(() => check.TextGraph.Width > 0);
        var x = (int)check.TextGraph.X + 2;
        var y = (int)check.TextGraph.Y + 2;

        Call(panel, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        Assert.Equal(DateLib.GetDateTooltip(check.Period, panel.ProjectPlan.Parser.MoreSpecialDays),
                     Field<ToolTip>(panel, "toolTip").GetToolTip(panel));
        Assert.Same(check, Field<ThemeItem>(panel, "highlighted"));

        (FileInfo File, int Line) edited = default;
        panel.EditProjectFile = (file, line) => edited = (file, line);
        Call(panel, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, x, y, 0));
        Assert.Equal(("plan.txtp", 7), (edited.File.Name, edited.Line));
    }

    [Fact]
    public void WindowPlaceAndSizeAreKeptPerPlan()
    {
        var plan = TwoThemePlan();
        using (var form = Start(plan))
        {
            form.Location = new Point(40, 50);
            form.Width = 900;
            // Closing the form stores its place and size, which the next form for the same plan
            // gets back.
            form.Close();
        }
        using var again = Start(plan);
        Assert.Equal(new Point(40, 50), again.Location);
        Assert.Equal(900, again.Width);
    }

    [Fact]
    public void EachStartWritesItsOwnLogFile()
    {
        var folder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PGui"));
        // The new log is the one *_PGui.log file that was not there before Start.
        FileInfo[] Logs() => folder.Exists ? folder.GetFiles("*_PGui.log") : new FileInfo[0];
        var before = Logs().Select(log => log.Name).ToList();
        using var form = Start(null);
        var log = Logs().Single(file => !before.Contains(file.Name));
        Assert.Contains("PGui 1.0.0.0 started", File.ReadAllText(log.FullName));
    }

    [Fact]
    public void DebugViewerOnItsOwnThreadShowsTraceOutput()
    {
        var viewer = new FormStartHelper<DebugViewer>();
        // Mono's InvokeRequired can answer false on other threads, so AddText and Close then run on
        // the caller's thread; BeginInvoke always queues to the viewer's loop. Waiting for one call
        // through it lets the viewer finish its start before this thread writes into its box.
        void OnViewerThread(Action action) => viewer.Form.EndInvoke(viewer.Form.BeginInvoke(action));
        OnViewerThread(() => { });
        System.Diagnostics.Trace.WriteLine("LoadFile: traced");
        var box = Field<RichTextBox>(viewer.Form, "richTextBox");
        string Shown() => (string)viewer.Form.Invoke(new Func<string>(() => box.Text));
        Pump(() => Shown().Contains("LoadFile: traced\r\n"));
        Assert.Contains("LoadFile: traced\r\n", Shown());
        // Windows Forms controls need an STA thread.
        Assert.Equal(ApartmentState.STA, Field<Thread>(viewer, "_thread").GetApartmentState());
        OnViewerThread(viewer.Form.Close);
        viewer.WaitTerminated();

        // A form that fails to start does not keep the caller waiting.
        Assert.True(Task.Run(() => new FormStartHelper<FailingForm>()).Wait(10000));
    }

    public class FailingForm : Form
    {
        /// <summary>
        /// Throws while being built, so the helper's thread never gets a running form to wait for.
        /// </summary>
        public FailingForm() => throw new InvalidOperationException("cannot start");
    }

    [Fact]
    public void PrintingDrawsTheWholeChartScaledWithTheDate()
    {
        using var form = Start(TwoThemePlan());
        var panel = Panel(form);
        // Mono lays out a panel anchored to the bottom of an AutoScroll form anew when its height is
        // set, which undoes the full height that printing sets; Windows keeps it.
        panel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        var height = panel.Height;
        using var page = new Bitmap(1100, 850);
        using var graphics = Graphics.FromImage(page);
        // Red marks the pixels that the print handler leaves alone. The handler is called with a
        // null sender.
        graphics.Clear(Color.Red);
        var margins = new Rectangle(60, 60, 980, 730);
        Call(form, "Doc_PrintPage", null, new PrintPageEventArgs(graphics, margins, new Rectangle(0, 0, 1100, 850), new PageSettings()));

        // The chart is scaled to the margins' width and centred in them, the page outside stays as
        // it was, and the "created:" date is written under the chart's right end.
        Assert.Equal(height, panel.Height);
        // For a chart 900 wide and 400 high, the scale is min(980/900, 730/400) = 1.089, so the
        // chart is 435.6 high. chartTop = 60 + (730 - 435.6) / 2 = 207, and dateTop = 207 + 435.6,
        // cut to 642.
        var scale = Math.Min(980f / panel.Width, 730f / panel.FullHeight);
        var chartTop = (int)(60 + (730 - panel.FullHeight * scale) / 2);
        var dateTop = (int)(chartTop + panel.FullHeight * scale);
        // Three pixels above the chart are still red, and three pixels below its top are the
        // chart's white.
        Assert.Equal(Color.Red.ToArgb(), page.GetPixel(margins.Left + 5, chartTop - 3).ToArgb());
        Assert.Equal(Color.White.ToArgb(), page.GetPixel(margins.Left + 5, chartTop + 3).ToArgb());
        // Counts dark pixels in a 120 by 20 band under the chart's right end. A count from 20 to
        // 2000 means text is there without the band being filled.
        var dateBand = Enumerable.Range(margins.Right - 120, 120)
                                 .SelectMany(x => Enumerable.Range(dateTop, 20).Select(y => page.GetPixel(x, y)))
                                 .Count(pixel => pixel.R < 100);
        Assert.InRange(dateBand, 20, 2000);
    }

    [Fact]
    public void TitleAnnouncesANewVersionOnTheConfiguredUpdateServer()
    {
        var server = NewFolder();
        // The server layout: PGui/versions.txt gives each version with the path of its file list,
        // and that list names setup.exe.
        var files = server.CreateSubdirectory("PGui").CreateSubdirectory("9.0.0.0");
        File.WriteAllText(Path.Combine(server.FullName, "PGui", "versions.txt"), "9.0.0.0;9.0.0.0/files.txt\n");
        File.WriteAllText(Path.Combine(files.FullName, "files.txt"), "setup.exe\n");
        File.WriteAllText(Path.Combine(files.FullName, "setup.exe"), "setup");
        // Replaces the ini written by the constructor, so the update check reads this folder;
        // Dispose still restores the original.
        File.WriteAllLines(ini, new[] { "updateUrl = " + new Uri(server.FullName).AbsoluteUri, "updateVersions = versions.txt" });

        using var form = Start(null);
        // The update check finishes some time after start, so the wait here is ten seconds.
        Pump(() => form.Text.Contains("new version"), 10000);
        Assert.EndsWith("(new version 9.0.0.0 available, press 'i' to install)", form.Text);
    }
}
