using System.Text;

namespace Sofa.Log;

/// <summary>
/// Logs every logger to all added writers, applying one shared filter.
/// </summary>
public class SimpleLogManager : ILogManager, ILogFilter
{
    private readonly List<TextWriter> writers = new List<TextWriter>();

    // ReSharper disable once InconsistentNaming
    private readonly LoggerList loggerList = new LoggerList();

    private readonly object monitor = new object();

    /// <summary>
    /// Setting null disables filtering; SimpleLogger then accepts everything.
    /// </summary>
    public Filter Filter { get; set; } = new Filter();

    /// <summary>
    /// Throws when the global current manager is some other ILogManager type.
    /// </summary>
    public static SimpleLogManager CurrentLogManager
    {
        get
        {
            if (LogManager.CurrentLogManager is not SimpleLogManager simpleLogManager)
                throw new ArgumentException($"CurrentLogManager ({LogManager.CurrentLogManager.GetType().Name}) is not a SimpleLogManager");
            return simpleLogManager;
        }
    }

    public IEnumerable<TextWriter> Writers => writers;

    public LoggerNames LoggerNames { get { lock (monitor) return new LoggerNames(loggerList.LoggerNames.ToList()); } }

    /// <summary>
    /// Creates the named logger on first request under the lock so concurrent callers share one
    /// instance; each call returns a fresh proxy.
    /// </summary>
    public ILogger GetLogger(string name)
    {
        // ReSharper disable once InconsistentlySynchronizedField
        lock (monitor)
        {
            var logger = loggerList.Contains(name)
                ? loggerList[name]
                : loggerList.Add(new SimpleLogger(name, this));

            return new LoggerProxy(logger);
        }
    }

    /// <summary>
    /// Writers other than Console.Out, which the whole program shares, are closed when the manager
    /// is finalized while the program runs; at shutdown they are left alone, as their streams may be
    /// finalized first.
    /// </summary>
    ~SimpleLogManager()
    {
        if (!Environment.HasShutdownStarted) foreach (var writer in writers) if (writer != Console.Out) writer.Close();
    }

    public SimpleLogManager AddTarget(TextWriter writer)
    {
        writers.Add(writer);
        return this;
    }

    /// <summary>
    /// Opens the file for overwriting, not appending, encoded as UTF-8.
    /// </summary>
    public SimpleLogManager AddTarget(string fileName)
    {
        AddTarget(new StreamWriter(fileName, false, Encoding.UTF8));
        return this;
    }
}
