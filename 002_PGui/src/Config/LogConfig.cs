using Sofa.Log;

namespace PGui.Config;

/// <summary>
/// Sends the program's Sofa.Log loggers to one log file.
/// </summary>
public static class LogConfig
{
    public static void Init(FileInfo logFile)
    {
        LogManager.CurrentLogManager = new SimpleLogManager().AddTarget(logFile.FullName);
        LogManager.GetLogger("PGui").Info($"PGui {Application.ProductVersion} started");
    }
}
