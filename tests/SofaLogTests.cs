/*
 * Tests the static LogManager: named loggers, writer and file targets, line trimming, filters,
 * level ranges and swapping the current manager. xUnit creates a new instance for each test, so
 * the fields hold the manager and line limit in force before the test, and Dispose puts them back
 * after it. UseWriter installs a SimpleLogManager writing to a StringWriter, and Lines splits what
 * it gathered into non-empty lines.
 */
using System.Reflection;
using Sofa.Log;
using Xunit;

namespace PGui.Tests;

/// <summary>
/// LogManager is static, so every test puts the previous manager back; the tests of the assembly
/// run one at a time (see Plans.cs).
/// </summary>
public class SofaLogTests : IDisposable
{
    private readonly ILogManager previousManager = LogManager.CurrentLogManager;
    private readonly int previousMaxLength = LogManager.MaxLogLineLength;

    public void Dispose()
    {
        LogManager.CurrentLogManager = previousManager;
        LogManager.MaxLogLineLength = previousMaxLength;
    }

    private static StringWriter UseWriter()
    {
        var writer = new StringWriter();
        LogManager.CurrentLogManager = new SimpleLogManager().AddTarget(writer);
        return writer;
    }

    private static string[] Lines(StringWriter writer) =>
        writer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

    [Fact]
    public void NamedLoggerWritesPrefixedTrimmedLinesToWriterAndFile()
    {
        var writer = new StringWriter();
        var file = Path.GetTempFileName();
        LogManager.CurrentLogManager = new SimpleLogManager().AddTarget(writer).AddTarget(file);
        // The limit counts the prefix too: "[app] started" has 13 characters and is cut to its
        // first 10, "[app] star", with " (...)" added.
        LogManager.MaxLogLineLength = 10;

        var logger = LogManager.GetLogger("app");
        logger.LogPrefix = "[app] ";
        logger.Info("started");
        logger.Error("something went wrong");

        Assert.Equal(new[] { "[app] star (...)", "[app] some (...)" }, Lines(writer));
        Assert.Equal(Lines(writer), File.ReadAllLines(file));
        Assert.Equal("app", LogManager.LoggerNames.ToString());
        // The same name gives the same logger behind a new proxy, so the prefix is kept.
        Assert.Equal("[app] ", LogManager.GetLogger("app").LogPrefix);
    }

    [Fact]
    public void CurrentClassLoggerIsNamedAfterTheCallingType()
    {
        UseWriter();
        Assert.Equal(typeof(SofaLogTests).FullName, LogManager.GetCurrentClassLogger().Name);
    }

    [Fact]
    public void FilterAcceptsAndDeniesByNameMessageAndLevel()
    {
        var writer = UseWriter();
        LogManager.Filter = new Filter()
            .Accept(new NameFilter("^db"))
            .Accept("important")
            .Deny(LogLevelFilter.WarnErrorFatal)
            .Deny(new GenericFilter(p => p.Message.EndsWith("!")));

        LogManager.GetLogger("db.pool").Info("opened");            // accepted by name
        LogManager.GetLogger("ui").Info("important click");       // accepted by message regex
        LogManager.GetLogger("ui").Info("plain click");           // no accept matches
        LogManager.GetLogger("db.pool").Error("lost");            // denied by level
        LogManager.GetLogger("db.pool").Debug("hello!");          // denied by predicate
        LogManager.GetLogger("UI").Trace("IMPORTANT too");        // regex ignores case

        // Denials win over accepts, and once any accept is set a line must match one: the db error
        // is denied by level, and the plain click matches no accept.
        Assert.Equal(new[] { "opened", "important click", "IMPORTANT too" }, Lines(writer));
    }

    [Fact]
    public void EmptyFilterAcceptsAllAndNullFilterDisablesFiltering()
    {
        var writer = UseWriter();
        LogManager.GetLogger("a").Fatal("one");
        // A new manager's filter accepts everything, Fatal included, and setting Filter to null
        // lets Trace through as well.
        LogManager.Filter = null;
        LogManager.GetLogger("a").Trace("two");
        Assert.Equal(new[] { "one", "two" }, Lines(writer));
    }

    [Fact]
    public void LoggerFetchedBeforeASwapFollowsTheNewManager()
    {
        var first = UseWriter();
        // The proxy goes to whichever manager is current at each call, so after the swap its line
        // reaches only the second writer, and the new manager knows the name.
        var logger = LogManager.GetLogger("swap");
        logger.Warn("to first");

        var second = UseWriter();
        logger.Warn("to second");

        Assert.Equal(new[] { "to first" }, Lines(first));
        Assert.Equal(new[] { "to second" }, Lines(second));
        Assert.Equal("swap", LogManager.LoggerNames.Single());
        Assert.Throws<NotImplementedException>(() => logger.Owner);
    }

    [Fact]
    public void FinalizedManagerClosesItsWritersButNotTheConsole()
    {
        var console = Console.Out;
        var shown = new StringWriter();
        // The console is redirected so the test can see whether the finalizer closed it.
        Console.SetOut(shown);
        try
        {
            var file = new StringWriter();
            var manager = new SimpleLogManager().AddTarget(Console.Out).AddTarget(file);
            // Finalize is called directly through reflection, and SuppressFinalize keeps the
            // collector from running it a second time.
            typeof(SimpleLogManager).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(manager, null);
            GC.SuppressFinalize(manager);

            Console.Write("still open");
            Assert.Equal("still open", shown.ToString());
            Assert.Throws<ObjectDisposedException>(() => file.Write("closed"));
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void NestedLoggerProxyIsRefused()
    {
        UseWriter();
        var proxy = LogManager.GetLogger("x");
        Assert.IsType<LoggerProxy>(proxy);
        // A proxy cannot wrap another proxy.
        Assert.Throws<ArgumentException>(() => new LoggerProxy(proxy));
    }

    [Theory]
    [InlineData(LogLevel.Debug, LogLevel.Error)]
    [InlineData(LogLevel.Error, LogLevel.Debug)]
    public void LogLevelsRangeIsTheSameInEitherOrder(LogLevel from, LogLevel to)
    {
        var levels = new LogLevels(from, to);
        Assert.Equal("Debug, Info, Warn, Error", levels.ToString());
        Assert.False(levels.Contains(LogLevel.Trace));
        Assert.False(levels.Contains(LogLevel.Fatal));
    }

    [Fact]
    public void LogLevelsEdgeCases()
    {
        Assert.Equal("Warn", new LogLevels(LogLevel.Warn, LogLevel.Warn).ToString());
        // From ignores case and gives the named level and every higher one; an unknown name
        // throws.
        Assert.Equal("Warn, Error, Fatal", LogLevels.From("wArN").ToString());
        Assert.Throws<ArgumentException>(() => LogLevels.From("verbose"));
    }

    [Fact]
    public void TrimForLogCutsAndMarksOnlyTooLongLines()
    {
        // A text up to the limit is left as it is, a longer one keeps its first characters with "
        // (...)" added, and a limit of 0 means no trimming.
        Assert.Equal("abcde (...)", SimpleLogger.TrimForLog("abcdefgh", 5));
        Assert.Equal("abcde", SimpleLogger.TrimForLog("abcde", 5));
        Assert.Equal("abcdefgh", SimpleLogger.TrimForLog("abcdefgh", 0));
    }

    [Fact]
    public void LoggersOwnLimitOverridesTheGlobalOne()
    {
        var writer = UseWriter();
        LogManager.MaxLogLineLength = 3;
        var own = LogManager.GetLogger("own");
        // The logger's own 0 turns trimming off for that logger alone, while the global limit of 3
        // still cuts "trimmed" to "tri (...)".
        own.MaxLogLineLength = 0;
        own.Info("not trimmed");
        LogManager.GetLogger("global").Info("trimmed");
        Assert.Equal(new[] { "not trimmed", "tri (...)" }, Lines(writer));
    }

    /// <summary>
    /// A manager that implements only ILogManager and has no filter of its own.
    /// </summary>
    private class ManagerWithoutFilter : ILogManager
    {
        public ILogger GetLogger(string name) => throw new NotSupportedException();
        public LoggerNames LoggerNames => new(Array.Empty<string>());
    }

    [Fact]
    public void FilterOfAManagerWithoutFilterThrows()
    {
        // With such a manager installed, reading or setting Filter throws, and so does
        // SimpleLogManager.CurrentLogManager.
        LogManager.CurrentLogManager = new ManagerWithoutFilter();
        Assert.Throws<ArgumentException>(() => LogManager.Filter);
        Assert.Throws<ArgumentException>(() => LogManager.Filter = new Filter());
        Assert.Throws<ArgumentException>(() => SimpleLogManager.CurrentLogManager);
    }
}
