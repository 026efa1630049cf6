/*
 * Matches entries whose level is in a given set.
 */
namespace Sofa.Log;

public class LogLevelFilter : IFilterExpression
{
    private readonly LogLevels logLevels;

    public LogLevelFilter(LogLevels logLevels)
    {
        this.logLevels = logLevels;
    }

    /// <summary>
    /// Each access builds a new filter; these two accept Info and above, and Warn and above.
    /// </summary>
    public static LogLevelFilter InfoWarnErrorFatal => new LogLevelFilter(LogLevels.From(LogLevel.Info));
    public static LogLevelFilter WarnErrorFatal => new LogLevelFilter(LogLevels.From(LogLevel.Warn));


    public bool Matches(FilterParams filterParams)
    {
        return logLevels.Contains(filterParams.LogLevel);
    }
}
