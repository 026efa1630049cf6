/*
 * Decides whether a log entry passes, using an accept list and a deny list of match expressions
 * filled by the fluent Accept and Deny calls, each of which returns the same filter so calls can
 * be chained.
 */
namespace Sofa.Log;

public class Filter
{
    private readonly List<IFilterExpression> acceptExpressions = new List<IFilterExpression>();
    private readonly List<IFilterExpression> denyExpressions = new List<IFilterExpression>();

    public Filter Accept(string regexExpression)
    {
        acceptExpressions.Add(new RegexFilter(regexExpression));
        return this;
    }

    public Filter Deny(string regexExpression)
    {
        denyExpressions.Add(new RegexFilter(regexExpression));
        return this;
    }

    public Filter Accept(IFilterExpression filterExpression)
    {
        acceptExpressions.Add(filterExpression);
        return this;
    }

    public Filter Deny(IFilterExpression filterExpression)
    {
        denyExpressions.Add(filterExpression);
        return this;
    }

    public bool Accepts(FilterParams filterParams)
    {
        // An empty accept list lets every entry through; otherwise one matching expression is
        // enough.
        var accepted =
            acceptExpressions.Count == 0 ||
            acceptExpressions.Any(filterExpression => filterExpression.Matches(filterParams));

        var denied = denyExpressions.Any(filterExpression => filterExpression.Matches(filterParams));
        // Deny wins, so Accept(LogLevelFilter.WarnErrorFatal).Deny("retry") rejects a Warn entry
        // whose message contains "retry".
        return accepted && !denied;
    }
}
