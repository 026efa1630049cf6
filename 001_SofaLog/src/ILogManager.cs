/*
 * Hands out loggers by name and reports the names of known loggers.
 */
namespace Sofa.Log;

public interface ILogManager
{
    ILogger GetLogger(string name);
    LoggerNames LoggerNames { get; }
}
