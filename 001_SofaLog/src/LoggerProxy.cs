/*
 * Wraps a concrete logger so that code holding it keeps logging to whichever manager is current:
 * before each use it compares the wrapped logger's owner with LogManager.CurrentLogManager and, if
 * they differ, fetches the same name from the new manager.
 */
namespace Sofa.Log;

public class LoggerProxy : ILogger
{
    private ILogger currentLogger;

    public LoggerProxy(ILogger logger)
    {
        // A nested proxy would break CurrentLogger, because a proxy's Owner throws.
        if (logger is LoggerProxy) throw new ArgumentException("Do not create a LoggerProxy that should encapsulate a LoggerProxy.");
        this.currentLogger = logger;
    }

    private ILogger CurrentLogger
    {
        get
        {
            currentLogger = LogManager.CurrentLogManager == currentLogger.Owner
                ? currentLogger
                : GetLoggerFor(currentLogger.Name);
            return currentLogger;
        }
    }

    /// <summary>
    /// Prefix and length limit live on the underlying logger, so values set before a manager swap
    /// do not carry over to the newly fetched logger.
    /// </summary>
    public string LogPrefix { get => CurrentLogger.LogPrefix; set => CurrentLogger.LogPrefix = value; }
    public string Name => CurrentLogger.Name;
    public int? MaxLogLineLength { get => CurrentLogger.MaxLogLineLength; set => CurrentLogger.MaxLogLineLength = value; }

    public ILogManager Owner =>
        throw new NotImplementedException("This property is only provided by normal loggers, but not by the LoggerProxy.");

    public void Trace(string message) => CurrentLogger.Trace(message);
    public void Debug(string message) => CurrentLogger.Debug(message);
    public void Info(string message) => CurrentLogger.Info(message);
    public void Warn(string message) => CurrentLogger.Warn(message);
    public void Error(string message) => CurrentLogger.Error(message);
    public void Fatal(string message) => CurrentLogger.Fatal(message);

    internal static ILogger GetLoggerFor(string name)
    {
        var logger = LogManager.GetLogger(name);
        var loggerProxy = logger as LoggerProxy;
        // Managers may return proxies themselves, so the inner logger is unwrapped to keep
        // currentLogger a concrete logger.
        return loggerProxy != null ? loggerProxy.currentLogger : logger;
    }
}
