namespace PGui;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal static class Program
{
    /// <summary>
    /// Opens the main window, with the plan named on the command line when there is one.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        Application.EnableVisualStyles();
#if DEBUG
        // Shows Trace and Debug output on its own thread, so it already lists the start's LoadFile.
        new FormStartHelper<DebugViewer>();
#endif
        var mainForm = new MainForm();
        if (args.Length > 0)
        {
            mainForm.FileName = args[0];
            mainForm.LoadFile();
        }
        Application.Run(mainForm);
    }
}
