/*
 * Main window of a Windows Forms viewer that parses a project plan file, shows it in a
 * ProjectPlanPanel, reloads it when the file or its included files change, and maps single keys to
 * editing, export, printing, help and update actions. The constructor reads the config and
 * window-position files before anything else, because FileName, LoadFile, EditorName and the key
 * handlers all read configFile and windowPosList. A load disables every watcher, parses a fresh
 * plan, hands it to the panel and watches the parser's files again, and a change event calls
 * ReloadFile on the UI thread. After each paint the panel reports the drawn height, which WndProc
 * and ProjectPlanPanel_AfterPaint use to snap the window height so the time axis sits at the
 * bottom edge.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ImapInfo.Util;
using PGui.Config;
using PGui.Parser;
using PGui.Util;

// ReSharper disable LocalizableElement

namespace PGui;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public partial class MainForm : Form
{
    /// <summary>
    /// Each dialog is created once and reused for every key press, so editForm keeps its last
    /// ShowAll and SelectedFile between calls.
    /// </summary>
    private readonly EditForm editForm = new();
    private readonly HelpForm helpForm = new();
    private readonly ColorListForm colorListForm = new();

    private readonly SaveFileDialog saveFileDialog = new();

    /// <summary>
    /// The plan currently shown; null before the first successful load and for a short time inside
    /// LoadFile while a new one is parsed.
    /// </summary>
    private ProjectPlan? plan;

    /// <summary>
    /// Folder of the running executable; it only builds the default projectFile path used until a
    /// FileName is set.
    /// </summary>
    private static readonly string applicationPath
        = Path.GetDirectoryName(Application.ExecutablePath)!;

    // ----------------------------------------------------------------
    //   Properties
    //     FileName
    // ----------------------------------------------------------------
    private ConfigFile configFile;
    /// <summary>
    /// Both are assigned in InitConfigFiles, which runs from the constructor, so they are not null
    /// by the time the form is shown.
    /// </summary>
    private WindowPosList windowPosList;
    /// <summary>
    /// Stays null when updateVersions is disabled in the config, which is why UpdateTimer_Tick and
    /// the 'i' key check it before use.
    /// </summary>
    private Updater updater;

    /// <summary>
    /// Falls back to notepad.exe when no editor is enabled in the config, and EditProjectFile then
    /// does nothing, because it only passes a line number to an editor whose name contains
    /// notepad++.
    /// </summary>
    private string EditorName =>
        configFile.editor.Enabled ? configFile.editor.Value : "notepad.exe";

    /// <summary>
    /// The attribute makes the designer serialize the value's content rather than the property as a
    /// whole.
    /// </summary>
    [System.ComponentModel.DesignerSerializationVisibility(
         System.ComponentModel.DesignerSerializationVisibility.Content)]
    public string FileName
    {
        get => projectFile.Name;
        // Order matters: the window position is stored under the old file before projectFile
        // changes, then the new file's stored position is applied.
        set
        {
            WindowPosSave();
            projectFile = new FileInfo(value);
            saveFileDialog.InitialDirectory = projectFile.Directory.ToString();
            SetWindowTitle();
            WindowPosLoad();
        }
    }

    /// <summary>
    /// Restores the stored bounds for projectFile, moving the window to (10,10) if its saved corner
    /// is off the working area and trimming the height to the screen bottom. Example: a saved
    /// height of 800 at Y=300 with a working-area bottom of 1040 gives h = min(800, 740) = 740, so
    /// autoHeight becomes false and the user's height is kept on later paints.
    /// </summary>
    private void WindowPosLoad()
    {
        var windowPos = windowPosList.Load(projectFile);
        if(windowPos != null) {
            if(!Screen.GetWorkingArea(this).Contains(windowPos.Location)) {
                windowPos.Location = new Point(10, 10);
            }
            Location = windowPos.Location;
            Size = windowPos.Size;
            var h = Math.Min(windowPos.Size.Height, Screen.GetWorkingArea(this).Bottom - windowPos.Location.Y);
            autoHeight = h == windowPos.Size.Height;
            Height = h;
            SetWindowTitle();
        }
    }

    /// <summary>
    /// Skips saving when there is no project file or its full path is empty.
    /// </summary>
    private void WindowPosSave()
    {
        if(projectFile != null && projectFile.FullName != "") {
            windowPosList.Save(projectFile, Location, Size);
        }
    }

    // ----------------------------------------------------------------
    //   Fields
    //     projectFile
    //     watcher
    // ----------------------------------------------------------------
    private FileInfo projectFile = new(applicationPath + @"\projectMain.txtp");
    /// <summary>
    /// Local files get a FileSystemWatcher and network or unknown drives a
    /// PollingFileSystemWatcher; both lists are only changed under watcherMonitor.
    /// </summary>
    private readonly List<FileSystemWatcher> watchers = new();
    private readonly List<PollingFileSystemWatcher> pollingWatchers = new();
    /// <summary>
    /// Filled by UpdateTimer_Tick once an update is found and appended to the window title.
    /// </summary>
    private string updateString = "";

    /// <summary>
    /// heightDiff is taken right after InitializeComponent, so it holds the form height not covered
    /// by the panel, which the auto-height code adds to the panel's painted height.
    /// </summary>
    public MainForm()
    {
        InitializeComponent();
        SetWindowTitle();

        GuardedExecute(InitConfigFiles);
        GuardedExecute(CheckNotepadPlus);
        projectPlanPanel.HelpText = HelpForm.HELP_TEXT;
        heightDiff = Height - projectPlanPanel.Height;
        projectPlanPanel.AfterPaint += ProjectPlanPanel_AfterPaint;
    }

    /// <summary>
    /// Runs an action and shows any exception in a message box instead of letting it end the
    /// constructor; the caption names the declaring type and method from the exception's TargetSite
    /// when it has one.
    /// </summary>
    private static void GuardedExecute(Action action)
    {
        try {
            action();
        } catch(Exception ex) {
            var methodInfo = ex.TargetSite;
            var currentProcName = methodInfo != null
                                      ? $"{methodInfo.DeclaringType!.Name}.{methodInfo.Name}"
                                      : null;
            var caption = currentProcName == null
                              ? "General Error"
                              : $"General Error in {currentProcName}";
            MessageBox.Show(ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void SetWindowTitle()
    {
        var version = Regex.Replace(Application.ProductVersion, @"([0-9]*\.)([0-9]*\.)([0-9]*)(\.[0-9]*)", "$1$2$3");

        var fileName = projectFile == null ? "" : projectFile.Name;
        Text = $"PGui (v{version})      press 'h' for help      {fileName}      width: {Width}      {updateString}".Trim();
    }

    /// <summary>
    /// Guards the two watcher lists, since DisableWatchers and EnableWatchers can be reached from a
    /// watcher's change event as well as from the UI.
    /// </summary>
    private readonly Lock watcherMonitor = new();

    /// <summary>
    /// Set while a load runs; LoadFile reads it before taking loadFileMonitor, so a call that
    /// arrives during a load returns at once instead of waiting and loading the file a second time.
    /// </summary>
    private bool loadFileInProgress = false;
    private readonly Lock loadFileMonitor = new();

    /// <summary>
    /// Everything lives in a PGui folder under the common application data folder, created if
    /// missing; each start gets its own log file named by the start time, next to the ini and
    /// window-position files.
    /// </summary>
    private void InitConfigFiles()
    {
        var commonData = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        var pguiDirectory = commonData.SubDirectory("PGui").CreateIfNotExists();
        var logFile = pguiDirectory.File(DateTimeOffset.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_PGui.log");
        var configFile = pguiDirectory.File("PGui.ini");
        var windowPosXmlFile = pguiDirectory.File("windowPos.xml");
        LogConfig.Init(logFile);
        ExceptionConfig.Init();
        this.configFile = new ConfigFile(configFile);
        windowPosList = new WindowPosList(windowPosXmlFile);
        if(this.configFile.updateVersions.Enabled) {
            updater = new Updater(this.configFile.updateUrl.Value
                                , "PGui"
                                , this.configFile.updateVersions.Value
                                , Application.ProductVersion);
        }
    }

    /// <summary>
    /// Offers notepad++ as editor only if it is not already configured and the question has not
    /// been turned off; either answer is written to the config file, so the question is asked at
    /// most once.
    /// </summary>
    private void CheckNotepadPlus()
    {
        if(configFile.editor.Enabled && configFile.editor.Value == "notepad++.exe")
            return;
        if(configFile.noEditorCheck.Enabled && configFile.noEditorCheck.Value)
            return;
        // Checks the PATH folders first, then the App Paths registry entries.
        if(ExistInEnvVarPath("notepad++.exe") || ExistInAppPath("notepad++.exe")) {
            var result = MessageBox.Show(
                "notepad++.exe detected on this computer.\n" +
                "Would you like to use it as editor for PGui (recommended)?", "PGui Configuration"
                , MessageBoxButtons.YesNo
                , MessageBoxIcon.Question);
            if(result == DialogResult.Yes) {
                configFile.editor.Value = "notepad++.exe";
                configFile.editor.Enabled = true;
                configFile.noEditorCheck.Value = false;
                configFile.noEditorCheck.Enabled = true;
                configFile.WriteToFile();
            } else {
                configFile.noEditorCheck.Value = true;
                configFile.noEditorCheck.Enabled = true;
                configFile.WriteToFile();
            }
        }
    }

    /// <summary>
    /// Splits PATH on ';' and reports true as soon as any listed folder holds a file of that name.
    /// </summary>
    private static bool ExistInEnvVarPath(string fileName)
    {
        var pathDirectories = Environment.GetEnvironmentVariable("path")!.Split(';');
        return pathDirectories
            .NotEmpty()
            .Select(directory => new DirectoryInfo(directory).File(fileName))
            .Any(file => file.Exists);
    }

    /// <summary>
    /// Registry.GetValue returns null when the App Paths key is missing, so a non-null default
    /// value under the machine or the user hive counts as installed.
    /// </summary>
    private static bool ExistInAppPath(string fileName)
    {
        var value = Microsoft.Win32.Registry.GetValue(
            $"HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\{fileName}"
          , "", null);
        if(value != null) return true;

        value = Microsoft.Win32.Registry.GetValue(
            $"HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\{fileName}"
          , "", null);
        return value != null;
    }

    /// <summary>
    /// Enables or disables the FileSystemWatchers basing on the given list of files.
    /// </summary>
    private void EnableWatchers(IEnumerable<FileInfo> files)
    {
        // All existing watchers are removed first, so only the files in the given list are watched
        // afterwards; files that do not exist are skipped.
        DisableWatchers();
        foreach(var file in files) {
            if(file.Exists) {
                bool useFileSystemWatcher;
                try {
                    // The drive type is read from the file's root. When useFileSystemWatcher ends
                    // up true, the polling watcher is chosen for that file.
                    var drive = new DriveInfo(file.Directory!.Root.Name);
                    useFileSystemWatcher =
                        drive.DriveType == DriveType.Network ||
                        drive.DriveType == DriveType.Unknown; // on some systems, CD-ROM drive appears as Unknown
                } catch(ArgumentException) {
                    useFileSystemWatcher = true;
                    // Happens when an abstract virtual drive (something like "OneDrive" in the user interface) is used.
                }

                if(useFileSystemWatcher) {
                    var watcher = new PollingFileSystemWatcher(file);
                    watcher.Changed += Watcher_Changed;
                    using(watcherMonitor.EnterScope()) {
                        pollingWatchers.Add(watcher);
                    }
                } else {
                    // A FileSystemWatcher watches a whole directory, so the Filter limits its
                    // events to this one file.
                    var watcher = new FileSystemWatcher(file.DirectoryName!);
                    watcher.Changed += Watcher_Changed;
                    watcher.Filter = file.Name;
                    watcher.EnableRaisingEvents = true;
                    using(watcherMonitor.EnterScope()) {
                        watchers.Add(watcher);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops event raising before disposing each watcher so no further Changed events come in, then
    /// empties both lists under the same lock.
    /// </summary>
    private void DisableWatchers()
    {
        using(watcherMonitor.EnterScope()) {
            foreach(var watcher in watchers) {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            watchers.Clear();
            foreach(var watcher in pollingWatchers) {
                watcher.Close();
            }
            pollingWatchers.Clear();
        }
    }

    /// <summary>
    /// FileSystemWatcher raises events off the UI thread; Invoke runs ReloadFile on the UI thread
    /// and waits for it, because the load touches controls.
    /// </summary>
    private void Watcher_Changed(object sender, FileSystemEventArgs e)
    {
        if(InvokeRequired) {
            System.Diagnostics.Debug.WriteLine("InvokeRequired");
            Invoke(new MethodInvoker(ReloadFile));
        } else ReloadFile();
    }

    /// <summary>
    /// A full load resets the time axis to the parser's range, whereas ReloadFile keeps a time axis
    /// the user changed.
    /// </summary>
    public void LoadFile()
    {
        LoadFile(true);
    }

    public void ReloadFile()
    {
        LoadFile(false);
    }

    /// <summary>
    /// Runs one load at a time. If parsing throws, the watchers stay disabled and the panel shows
    /// no plan until the next successful load. An IncludeException also opens the failing file at
    /// its line in the editor.
    /// </summary>
    private void LoadFile(bool reloadTimeLine)
    {
        if(loadFileInProgress) return;
        using var _ = loadFileMonitor.EnterScope();
        try {
            loadFileInProgress = true;
            System.Diagnostics.Debug.WriteLine("LoadFile: " + projectFile.Name);
            // Turning the watchers off first keeps change events from starting new loads while
            // files are read.
            DisableWatchers();
            // The previous plan's time range is captured before plan is cleared, so it can be
            // applied to the new plan afterwards.
            MinMaxDate minMaxDate = new(plan);
            // True when there was no plan or the user had not moved or zoomed its time axis; in
            // that case the new plan keeps its own range.
            bool originalMinMaxDate = plan == null || plan.Parser.OriginalMinMaxDate;
            plan = null;
            projectPlanPanel.ProjectPlan = null;
            // Parsing goes through FuncTry.Run with IOException, 3 and 300 ms, so the file can
            // still be read while it is being written.
            plan = FuncTry.Run(() => new ProjectPlan(new ProjectPlanParser(projectFile)), 3, 300 /* ms */, typeof(IOException));
            if(!reloadTimeLine && !originalMinMaxDate) {
                minMaxDate.MinMaxDateTo(plan);
            }

            projectPlanPanel.ProjectPlan = plan;
            // The panel gets EditProjectFile as a callback, so it can open the editor at a given
            // line.
            projectPlanPanel.EditProjectFile = EditProjectFile;
            InvalidateProjectPlanPanel();
            EnableWatchers(plan.Parser.Files);
            // Marks the height as stale so the next AfterPaint resizes the window to the new plan.
            heightDirty = true;
        } catch(UnauthorizedAccessException ex) {
            MessageBox.Show(ex.Message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        } catch(IncludeException ex) {
            MessageBox.Show(ex.Message, @"Include error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            EditProjectFile(ex.FileInfo, ex.LineNo);
        } catch(Exception ex) {
            MessageBox.Show(ex.ToString(), @"General error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        } finally {
            loadFileInProgress = false;
        }
    }

    /// <summary>
    /// Re-invokes itself on the panel's UI thread when called from another thread, then repaints
    /// the panel and its children.
    /// </summary>
    private void InvalidateProjectPlanPanel()
    {
        if(projectPlanPanel.InvokeRequired) {
            projectPlanPanel.Invoke(new MethodInvoker(InvalidateProjectPlanPanel));
        } else projectPlanPanel.Invalidate(true);
    }

    /// <summary>
    /// Setting FileName first saves and restores window positions and updates the title before the
    /// full load.
    /// </summary>
    private void LoadFile(string fileName)
    {
        FileName = fileName;
        LoadFile();
    }

    private void MainForm_Shown(object? sender, EventArgs e)
    {
        WindowPosLoad();
    }

    private void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
    {
        DisableWatchers();
        WindowPosSave();
    }

    /// <summary>
    /// Accepts any drag with the copy effect; the drop handler checks the data.
    /// </summary>
    private void MainForm_DragEnter(object? sender, DragEventArgs e)
    {
        e.Effect = DragDropEffects.Copy;
    }

    /// <summary>
    /// Only the first dropped file is loaded; data that is not a file list gives null from the
    /// as-cast and is ignored.
    /// </summary>
    private void MainForm_DragDrop(object? sender, DragEventArgs e)
    {
        if(e.Data != null) {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if(files != null && files.Length > 0) LoadFile(files[0]);
        }
    }

    /// <summary>
    /// "-n" plus the line number is passed only to notepad++, so other editors are not launched at
    /// all here. If starting fails, the system message is shown first, then the config hint.
    /// </summary>
    private void EditProjectFile(FileInfo fileInfo, int lineNo)
    {
        if(!EditorName.Contains("notepad++", StringComparison.CurrentCultureIgnoreCase))
            return;
        try {
            Process2.Start(EditorName, $"-n {lineNo}", fileInfo.FullName);
        } catch(System.ComponentModel.Win32Exception ex) {
            MessageBox.Show(ex.Message);
            MessageBox.Show(
                $"{EditorName} not found.{Environment.NewLine}" +
                $"Define a valid application in {configFile.FullFileName}{Environment.NewLine}"
              + "and restart PGui."
                  , @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// With three files or fewer every file opens without asking; with more the selection dialog
    /// decides, ShowAll opening all files and otherwise only the selected one. Without a parsed
    /// plan the project file itself is opened.
    /// </summary>
    private void EditProjectFiles()
    {
        if(plan != null && plan.Parser != null) {
            try {
                editForm.Files = plan.Parser.Files;
                if(plan.Parser.Files.Count() <= 3 || editForm.ShowDialog() == DialogResult.OK) {
                    if(plan.Parser.Files.Count() <= 3 || editForm.ShowAll) {
                        foreach(var fileInfo in plan.Parser.Files) {
                            Process2.Start(EditorName, fileInfo.FullName);
                        }
                    } else if(editForm.SelectedFile != null)
                        Process2.Start(EditorName, editForm.SelectedFile.FullName);
                }
            } catch(System.ComponentModel.Win32Exception) {
                MessageBox.Show(
                    $"{EditorName} not found.{Environment.NewLine}" +
                    $"Define a valid application in {configFile.FullFileName}{Environment.NewLine}" +
                    "and restart PGui."
                  , "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        } else if(projectFile != null) {
            Process2.Start(EditorName, projectFile.FullName);
        }
    }

    // ----------------------------------------------------------------
    //   user interaction
    // ----------------------------------------------------------------
    private void MainForm_KeyPress(object? sender, KeyPressEventArgs e)
    {
        // The key is lowercased, so 'E' and 'e' do the same thing.
        var str = e.KeyChar.ToString().ToLower();
        if(str == "e") {
            EditProjectFiles();
        } else if(str == "n") {
            // CheckFileExists is false so a new file name can be typed; a missing file is then
            // filled with a sample plan before it is loaded.
            var openFileDialog = new OpenFileDialog
            {
                CheckFileExists = false
            ,
                CheckPathExists = true
            ,
                Multiselect = false
            ,
                ValidateNames = true
            ,
                Filter = @"project files (*.txtp)|*.txtp|all files (*.*)|*.*"
            ,
                DefaultExt = @"txtp"
            };
            if(openFileDialog.ShowDialog() == DialogResult.OK) {
                var info = new FileInfo(openFileDialog.FileName);
                if(!info.Exists) {
                    // Encoding.UTF8 makes StreamWriter write a byte-order mark at the start of the
                    // new file.
                    var streamWriter = new StreamWriter(info.FullName, false, Encoding.UTF8);
                    streamWriter.WriteLine("title Projektplan");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("# ------------------------------------------------------------");
                    streamWriter.WriteLine("Meilensteine:");
                    streamWriter.WriteLine("red");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("KW10-2010 FK");
                    streamWriter.WriteLine("KW20 FT");
                    streamWriter.WriteLine("KW40 FA");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("# ------------------------------------------------------------");
                    streamWriter.WriteLine("intern:");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("FK 3W Marketing-Pflichtenheft erstellen");
                    streamWriter.WriteLine("FT -1M 3W Technisches Pflichtenheft erstellen");
                    streamWriter.WriteLine("KW24..KW28 lightblue Dauertest");
                    streamWriter.WriteLine("Aug..Aug yellow Fertigung");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("# ------------------------------------------------------------");
                    streamWriter.WriteLine("extern:");
                    streamWriter.WriteLine("green");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("FT 2M Design Print");
                    streamWriter.WriteLine();
                    streamWriter.Close();
                }

                LoadFile(info.FullName);
            }
        } else if(str == "d") {
            if(projectFile != null)
                Process2.Start(projectFile.DirectoryName);
        } else if(str == "k") {
            // Copies the project file's full path to the clipboard.
            Clipboard.SetText(projectFile!.FullName);
        } else if(str == "s") {
            SaveAs("png");
        } else if(str == "m") {
            SaveAs("emf");
        } else if(str == "p") {
            var printDocument = new System.Drawing.Printing.PrintDocument();
            printDocument.PrintPage += Doc_PrintPage;
            var printDialog = new PrintDialog()
            {
                Document = printDocument
            };
            printDocument.DefaultPageSettings.Landscape = true;
            printDocument.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(60, 60, 60, 60);
            printDialog.UseEXDialog = true;
            if(printDialog.ShowDialog() == DialogResult.OK) {
                printDocument.Print();
            }
        } else if(str == "h") {
            helpForm.ShowDialog();
        } else if(str == "l") {
            colorListForm.Show();
        } else if(str == "u" && plan != null) {
            // The dump file is written next to the project file as "dump_" plus its name without
            // extension plus ".txt", then opened in the editor; 'a' does the same with the calc
            // dump.
            var fileInfo = projectFile!.NewNameExt((nameWoutExt, ext) => "dump_" + nameWoutExt + ".txt");
            plan.Parser.DumpThemeItems(fileInfo.FullName);
            Process2.Start(EditorName, fileInfo.FullName);
        } else if(str == "a" && plan != null) {
            var fileInfo = projectFile!.NewNameExt((nameWoutExt, ext) => "calc_" + nameWoutExt + ".txt");
            plan.Parser.DumpCalc(fileInfo.FullName);
            Process2.Start(EditorName, fileInfo.FullName);
        } else if(str == "r") {
            LoadFile();
        } else if(str == "c") {
            Process2.Start("notepad.exe", configFile.FullFileName);
        } else if(str == "i") {
            // A successful update start closes the form; a Win32Exception from starting the setup
            // leaves PGui open and names the setup folder to delete.
            if(updater != null && updater.HasUpdate) {
                try {
                    updater.StartUpdate();
                    Close();
                } catch(System.ComponentModel.Win32Exception exception) {
                    MessageBox.Show(
                        $"{exception.Message}\n"
                      + "Installation failed. Please remove the following directory\n"
                      + "and its content and restart PGui:\n"
                      + $"{updater.SetupFile.Directory!.FullName}"
                      , @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }

    /// <summary>
    /// The dialog proposes a name from GetExportFileName and offers only the given extension; the
    /// panel does the actual export.
    /// </summary>
    private void SaveAs(string extension)
    {
        saveFileDialog.FileName = GetExportFileName(extension);
        saveFileDialog.Filter = extension + "|*." + extension;
        if(saveFileDialog.ShowDialog() == DialogResult.OK) {
            projectPlanPanel.SaveAs(saveFileDialog.FileName);
            saveFileDialog.InitialDirectory = "";
        }
    }

    /// <summary>
    /// Left and right arrows shift the time axis by -0.5 and 0.5 and mark the height dirty so the
    /// window re-snaps after the repaint; Ctrl+C copies the panel as a bitmap.
    /// </summary>
    private void MainForm_KeyDown(object? sender, KeyEventArgs e)
    {
        if(e.KeyCode == Keys.Left) {
            plan?.MoveTimeAxis(-0.5);
            heightDirty = true;
            projectPlanPanel.Invalidate(true);
        } else if(e.KeyCode == Keys.Right) {
            plan?.MoveTimeAxis(0.5);
            heightDirty = true;
            projectPlanPanel.Invalidate(true);
        } else if(e.Control && e.KeyCode == Keys.C) {
            Clipboard.SetImage(projectPlanPanel.GetBitmap());
        }
    }

    /// <summary>
    /// Puts the project file's last-write date in front of its name without extension, e.g.
    /// plan.txtp becomes yyyy_MM_dd_plan.png with that date filled in.
    /// </summary>
    private string GetExportFileName(string extension)
    {
        FileInfo fileInfo = projectFile!.NewNameExt((nameWoutExt, a)
            => $"{projectFile.LastWriteTime:yyyy_MM_dd}_{nameWoutExt}.{extension}");
        return fileInfo.FullName;
    }

    /// <summary>
    /// The panel is set to FullHeight for the duration of the print and restored at the end, then
    /// scaled uniformly into the margin bounds and centered. Example: bounds 1000x700 and a panel
    /// of 1060x500 give scaleX 0.943 and scaleY 1.4, so the scale is 0.943, the width fills and the
    /// height is centered.
    /// </summary>
    private void Doc_PrintPage(object? sender, System.Drawing.Printing.PrintPageEventArgs e)
    {
        var bounds = e.MarginBounds;
        var oldHeight = projectPlanPanel.Height;
        projectPlanPanel.Height = projectPlanPanel.FullHeight;
        float panelWidth = projectPlanPanel.Width;
        float panelHeight = projectPlanPanel.Height;

        var scaleX = bounds.Width / panelWidth;
        var scaleY = bounds.Height / panelHeight;
        var scale = Math.Min(scaleX, scaleY);

        float newWidth = panelWidth * scale;
        float newHeight = panelHeight * scale;

        var graphics = e.Graphics!;
        var position_x = bounds.X + (bounds.Width - newWidth) / 2;
        var position_y = bounds.Y + (bounds.Height - newHeight) / 2;
        graphics.TranslateTransform(position_x, position_y);
        graphics.ScaleTransform(scale, scale);

        graphics.Clip = new Region(new RectangleF(0, 0, panelWidth - 1, panelHeight + 100));

        // Highlighting is cleared before PaintAll so it does not appear on paper.
        projectPlanPanel.ResetHighlighting();
        projectPlanPanel.PaintAll(graphics, panelWidth, panelHeight);

        // The transform is reset so the date line below uses page coordinates, not the panel's
        // scaled ones.
        graphics.ResetTransform();

        // Date
        string drawString = "created: " + DateTimeOffset.Now.ToString("dd.MM.yyyy");
        // The "created" date is right-aligned to the printed plan's right edge and placed half a
        // text height below its bottom.
        var datumFont = new Font(Font.FontFamily, 8);
        SizeF size = graphics.MeasureString(drawString, datumFont);
        graphics.DrawString(drawString, datumFont, Brushes.Black
                          , position_x + newWidth - size.Width
                          , position_y + panelHeight * scale + size.Height / 2);

        projectPlanPanel.Height = oldHeight;
    }

    // ---------------------------------------------------------------
    //  Dynamic resize height of window
    // ---------------------------------------------------------------
    private readonly int heightDiff;
    /// <summary>
    /// Height used as the target when no plan or no themes are loaded.
    /// </summary>
    private const int TARGET_HEIGHT_DEFAULT = 600;
    private int targetHeight = TARGET_HEIGHT_DEFAULT;
    /// <summary>
    /// autoHeight decides whether the window snaps to targetHeight; heightDirty limits that snap to
    /// the first paint after a load or a time-axis change.
    /// </summary>
    private bool autoHeight = true;
    private bool heightDirty = true;

    /// <summary>
    /// The panel reports the height it painted; adding heightDiff gives the window height at which
    /// the time axis sits at the bottom. Once heightDirty is cleared, later paints only update
    /// targetHeight, so a height set by hand is not overwritten on every repaint.
    /// </summary>
    private void ProjectPlanPanel_AfterPaint(float height)
    {
        if(plan == null || plan.Themes == null) {
            targetHeight = TARGET_HEIGHT_DEFAULT;
        } else {
            targetHeight = (int)height + heightDiff;
        }

        if(heightDirty) {
            if(autoHeight) {
                Height = Math.Min(targetHeight, Screen.GetWorkingArea(this).Bottom - Top);
            }
            heightDirty = false;
        }
    }

    // fixes the resize height problem:
    // desired behavior: Snap the height of the window so that the time axis is on bottom exactly, no annotations...
    // mind the code in the designer.cs...
    protected override void WndProc(ref Message m)
    {
        // With Ctrl held the wheel zooms the time axis around the date under the cursor; otherwise
        // the message is posted on to the panel, so it scrolls even when the form receives the
        // wheel.
        if(m.Msg == 0x020A) { // WM_MOUSEWHEEL, don't know the constant in the .net framework
            unchecked {
                ulong wparam = (ulong)m.WParam;
                // The wheel delta is in the high word of wParam and the key flags in the low word.
                int delta = -(int)(wparam & 0xFFFF0000) >> 16;

                int keyState = (int)(wparam & 0xFFFF);

                // Wheel messages carry screen coordinates in lParam, which is why PointToClient
                // converts them to panel coordinates before the X position is mapped to a date.
                uint lparam = (uint)m.LParam.ToInt64();
                int mousey = ((int)lparam & -65536) >> 16;
                int mousex = (int)lparam & 0xFFFF;

                // 0x0008 is the Ctrl flag in the wheel message's key state; a non-negative delta
                // zooms with factor 2.0, a negative one with 0.5.
                bool controlkey = (keyState & 0x0008) != 0;
                if(controlkey) {
                    var mouseLocation = new Point(mousex, mousey);
                    double zoomFactor = delta >= 0 ? 2.0 : 0.5;
                    plan?.ZoomTimeAxis(projectPlanPanel.PanelScale.XAxisToDateTimeOffset(
                                           projectPlanPanel.PointToClient(mouseLocation).X)
                                     , zoomFactor);
                    heightDirty = true;
                    projectPlanPanel.Invalidate(true);
                } else {
                    Lib.PostMessage(projectPlanPanel.Handle, m.Msg, m.WParam, m.LParam);
                }
            }
        } else if(m.Msg == 0x0214
               ) { // WM_SIZING, see :http://msdn.microsoft.com/en-us/library/windows/desktop/ms632647(v=vs.85).aspx
            // lParam points to the proposed window rectangle; the edited rectangle is written back
            // below, so Windows uses the changed size.
            var rc = (Lib.RECT)Marshal.PtrToStructure(m.LParam, typeof(Lib.RECT))!;
            int wParam = m.WParam.ToInt32();
            // Dragging one of these edges turns autoHeight off once the window is no larger than
            // targetHeight, and back on when it is dragged taller than that.
            if(wParam == 3 || wParam == 6) { // WMSZ_TOPRIGHT or WMSZ_TOPLEFT
                autoHeight = rc.Bottom - rc.Top > targetHeight;
            }

            // With autoHeight the bottom is pinned to top plus targetHeight, but never below the
            // working area's bottom.
            if(autoHeight) {
                rc.Bottom = rc.Top + targetHeight;
                rc.Bottom = Math.Min(rc.Bottom, Screen.GetWorkingArea(this).Bottom);
            }

            // With Ctrl held, the left or right drag rounds the width to the nearest multiple of
            // 100, moving only the dragged edge. Example: width 1234 gives (1234 + 50) / 100 * 100
            // = 1200.
            if(ModifierKeys == Keys.Control) {
                if(wParam == 1) { // WMSZ_LEFT
                    rc.Left = rc.Right - (rc.Right - rc.Left + 50) / 100 * 100;
                } else if(wParam == 2) { // WMSZ_RIGHT
                    rc.Right = rc.Left + (rc.Right - rc.Left + 50) / 100 * 100;
                }
            }

            Marshal.StructureToPtr(rc, m.LParam, true);
            SetWindowTitle();
        }

        base.WndProc(ref m);
    }

    private void MainForm_ResizeEnd(object? sender, EventArgs e)
    {
        SetWindowTitle();
    }

    /// <summary>
    /// Runs on the designer's timer every 3000 ms; once an update is known, the notice is put in
    /// the window title.
    /// </summary>
    private void UpdateTimer_Tick(object? sender, EventArgs e)
    {
        if(updater == null)
            return;
        if(updater.HasUpdate) {
            updateString = $"(new version {updater.UpdateVersion} available, press 'i' to install)";
            SetWindowTitle();
        }
    }

    /// <summary>
    /// Holds the time range of the previous plan so a reload can apply it to the freshly parsed
    /// plan.
    /// </summary>
    private class MinMaxDate
    {
        private readonly DateTimeOffset minDate;
        private readonly DateTimeOffset maxDate;
        /// <summary>
        /// Stays false when there was no plan or no parser, so MinMaxDateTo then leaves the new
        /// plan's time axis as parsed.
        /// </summary>
        private readonly bool dateDefined = false;

        public MinMaxDate(ProjectPlan? plan)
        {
            if(plan == null) return;
            if(plan.Parser == null) return;
            minDate = plan.MinDate;
            maxDate = plan.MaxDate;
            dateDefined = true;
        }

        public void MinMaxDateTo(ProjectPlan? plan)
        {
            if(!dateDefined) return;
            if(plan == null) return;
            plan.SetTimeAxis(minDate, maxDate);
        }
    }
}
