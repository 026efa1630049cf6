/*
 * Severity levels in ascending order; LogLevels relies on this declaration order when it builds
 * ranges.
 */
namespace Sofa.Log;

public enum LogLevel
{
    Trace,
    Debug,
    Info,
    Warn,
    Error,
    Fatal
}
