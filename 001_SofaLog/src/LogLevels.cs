/*
 * Set of log levels, built from explicit values or from an inclusive range over the enum's
 * declaration order.
 */
namespace Sofa.Log;

public class LogLevels
{
    private readonly HashSet<LogLevel> logLevels;

    public LogLevels(params LogLevel[] logLevels)
    {
        this.logLevels = new HashSet<LogLevel>(logLevels);
    }

    public LogLevels(LogLevel from, LogLevel to)
    {
        logLevels = new HashSet<LogLevel>();
        bool addLogLevel = false;

        // Walks the levels in order and toggles inclusion at each endpoint, so endpoint order does
        // not matter: (Info, Fatal) and (Fatal, Info) both give Info, Warn, Error, Fatal.
        foreach (LogLevel logLevel in Enum.GetValues(typeof(LogLevel)))
        {
            if (logLevel == from || logLevel == to)
            {
                // When from equals to, the flag stays false, so only that single level is added.
                addLogLevel = !addLogLevel && from != to;
                logLevels.Add(logLevel);
            }
            else if (addLogLevel)
            {
                logLevels.Add(logLevel);
            }
        }
    }

    public bool Contains(LogLevel logLevel)
    {
        return logLevels.Contains(logLevel);
    }

    public static LogLevels From(LogLevel from)
    {
        return new LogLevels(from, LogLevel.Fatal);
    }

    public static LogLevels From(string fromLogLevelString)
    {
        // Parses case-insensitively, so "warn" works; an unknown name makes Enum.Parse throw.
        return From(Enum.Parse<LogLevel>(fromLogLevelString, true));
    }

    public override string ToString()
    {
        return string.Join(", ", logLevels);
    }
}
