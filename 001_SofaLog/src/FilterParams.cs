/*
 * Read-only snapshot of one log entry's logger name, message and level, which filter expressions
 * test.
 */
namespace Sofa.Log;

public class FilterParams
{
    public FilterParams(string name, string message, LogLevel logLevel)
    {
        Name = name;
        Message = message;
        LogLevel = logLevel;
    }

    public string Name { get; }

    public string Message { get; }

    public LogLevel LogLevel { get; }
}
