/*
 * Static entry point that forwards logger requests and filter access to a replaceable current
 * manager, which starts as a SimpleLogManager writing to Console.Out.
 */
using System.Diagnostics;

namespace Sofa.Log;

public class LogManager
{
    static LogManager()
    {
        CurrentLogManager = new SimpleLogManager().AddTarget(Console.Out);
    }

    public static ILogManager CurrentLogManager { get; set; }

    /// <summary>
    /// Global line limit, used when a logger has no limit of its own; zero or less, including the
    /// default -1, turns trimming off.
    /// </summary>
    public static int MaxLogLineLength { get; set; } = -1;

    public static ILogger GetLogger(string name)
    {
        return CurrentLogManager.GetLogger(name);
    }

    public static ILogger GetCurrentClassLogger()
    {
        // Frame 1 is the method that called this one, so the logger is named after that method's
        // declaring type's full name.
        var stackFrame = new StackTrace().GetFrame(1);
        var method = stackFrame.GetMethod();
        return CurrentLogManager.GetLogger(method.DeclaringType.FullName);
    }

    public static LoggerNames LoggerNames => CurrentLogManager.LoggerNames;

    public static Filter Filter
    {
        get
        {
            if (!(CurrentLogManager is ILogFilter logFilter))
                throw new ArgumentException($"CurrentLogManager ({CurrentLogManager.GetType().Name}) does not provide a filter");
            return logFilter.Filter;
        }
        set
        {
            if (CurrentLogManager is ILogFilter logFilter)
            {
                logFilter.Filter = value;
            }
            else
            {
                throw new ArgumentException($"CurrentLogManager ({CurrentLogManager.GetType().Name}) does not provide a filter");
            }
        }
    }
}
