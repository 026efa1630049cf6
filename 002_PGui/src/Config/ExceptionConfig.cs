/*
 * Connects the Windows Forms thread-exception event and the app domain's unhandled-exception event
 * to one report, which writes the exception to the log as fatal and then shows its full text in an
 * error box.
 */
using System.Threading;
using Sofa.Log;

namespace PGui.Config;

/// <summary>
/// Unhandled exceptions, of the UI thread and of other threads, are logged and shown.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public static class ExceptionConfig
{
    private static readonly ILogger logger = LogManager.GetLogger("PGui.ExceptionConfig");

    public static void Init()
    {
        // Removing before adding means a second Init still leaves one handler, so each exception
        // is reported only once.
        Application.ThreadException -= OnThreadException;
        Application.ThreadException += OnThreadException;
        AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
    }

    private static void OnThreadException(object sender, ThreadExceptionEventArgs e) => Report(e.Exception);

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) => Report((Exception)e.ExceptionObject);

    private static void Report(Exception exception)
    {
        // The log entry is written before the box opens, so it exists even while the box waits for
        // the user.
        logger.Fatal("Unhandled exception: " + exception);
        MessageBox.Show(exception.ToString(), "Unhandled error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
