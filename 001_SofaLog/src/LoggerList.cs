/*
 * Name-keyed store of loggers, kept in sorted name order.
 */
namespace Sofa.Log;

public class LoggerList
{
    private readonly SortedList<string, ILogger> loggers = new SortedList<string, ILogger>();

    public ILogger Add(ILogger logger)
    {
        // SortedList.Add throws on a duplicate name, so callers check Contains first, as
        // SimpleLogManager.GetLogger does.
        loggers.Add(logger.Name, logger);
        return logger;
    }

    public bool Contains(string name)
    {
        return loggers.ContainsKey(name);
    }

    public ILogger this[string name] => loggers[name];

    public IEnumerable<string> LoggerNames => loggers.Select(logger => logger.Key);
}
