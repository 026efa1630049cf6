/*
 * Prefixes each message, checks it once against the manager's filter with the logger's name and
 * level, then writes it, trimmed to the effective line limit, to every writer the manager holds,
 * flushing after each line.
 */
namespace Sofa.Log;

public class SimpleLogger : ILogger
{
    private readonly SimpleLogManager simpleLogManager;

    public SimpleLogger(string name, SimpleLogManager simpleLogManager)
    {
        Name = name;
        this.simpleLogManager = simpleLogManager;
    }

    public ILogManager Owner => simpleLogManager;
    public string Name { get; }

    public int? MaxLogLineLength { get; set; }

    public string LogPrefix { get; set; } = "";

    public void Trace(string message)
    {
        WriteLine(message, LogLevel.Trace);
    }

    public void Debug(string message)
    {
        WriteLine(message, LogLevel.Debug);
    }

    public void Info(string message)
    {
        WriteLine(message, LogLevel.Info);
    }

    public void Warn(string message)
    {
        WriteLine(message, LogLevel.Warn);
    }

    public void Error(string message)
    {
        WriteLine(message, LogLevel.Error);
    }

    public void Fatal(string message)
    {
        WriteLine(message, LogLevel.Fatal);
    }

    private void WriteLine(string line, LogLevel logLevel)
    {
        var message = LogPrefix + line;

        // Filtering sees the prefixed, untrimmed message, so text beyond the limit can still match
        // a deny pattern.
        if(MessageAccepted(message, logLevel))
            foreach (var writer in simpleLogManager.Writers)
            {
                // The logger's own limit, when set, overrides LogManager.MaxLogLineLength, and
                // this includes zero, which turns trimming off.
                writer.WriteLine(TrimForLog(message, MaxLogLineLength ?? LogManager.MaxLogLineLength));
                writer.Flush();
            }
    }

    private bool MessageAccepted(string message, LogLevel logLevel)
    {
        // When no filter is set, every message is accepted.
        return simpleLogManager.Filter?.Accepts(new FilterParams(Name, message, logLevel)) ?? true;
    }

    public static string TrimForLog(string line, int maxLogLineLength)
    {
        // Example: "abcdefgh" with limit 5 becomes "abcde (...)", so a trimmed line is six
        // characters longer than the limit.
        if (maxLogLineLength <= 0) return line;

        int length;
        string tooLongMark;

        if (line.Length > maxLogLineLength)
        {
            length = maxLogLineLength;
            tooLongMark = " (...)";
        }
        else
        {
            length = line.Length;
            tooLongMark = "";
        }

        return line.Substring(0, length) + tooLongMark;
    }
}
