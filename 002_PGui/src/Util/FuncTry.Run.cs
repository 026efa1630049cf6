using System.Threading;

namespace PGui.Util;

public partial class FuncTry
{
    /// <summary>
    /// Makes up to <paramref name="retries"/> attempts, <paramref name="delayMs"/> apart; only an
    /// exception of one of the accepted types (or derived from one) is retried, and the last
    /// attempt's exception is thrown.
    /// </summary>
    public static T Run<T>(Func<T> action, int retries, int delayMs, params Type[] acceptedExceptions)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return action();
            }
            catch (Exception ex) when (attempt < retries && acceptedExceptions.Any(type => type.IsInstanceOfType(ex)))
            {
                Thread.Sleep(delayMs);
            }
        }
    }
}
