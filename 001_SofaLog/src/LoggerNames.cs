/*
 * Read-only view over a sequence of logger names; it keeps the sequence as given and enumerates it
 * on every pass, which is why SimpleLogManager hands it a copied list.
 */
using System.Collections;

namespace Sofa.Log;

public class LoggerNames : IEnumerable<string>
{
    private readonly IEnumerable<string> loggerNames;

    public LoggerNames(IEnumerable<string> loggerNames)
    {
        this.loggerNames = loggerNames;
    }

    public IEnumerator<string> GetEnumerator()
    {
        return loggerNames.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public override string ToString()
    {
        return string.Join(", ", loggerNames);
    }
}
