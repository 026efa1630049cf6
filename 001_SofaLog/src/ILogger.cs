/*
 * Named logger with one method per level; LoggerProxy compares Owner with the current manager to
 * notice a manager swap.
 */
namespace Sofa.Log;

public interface ILogger
{
    string LogPrefix { get; set; }
    string Name { get; }

    int? MaxLogLineLength { get; set; }

    ILogManager Owner { get; }

    void Trace(string message);
    void Debug(string message);
    void Info(string message);
    void Warn(string message);
    void Error(string message);
    void Fatal(string message);
}
