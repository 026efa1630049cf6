/*
 * Turns any predicate over a log entry into a filter expression, for example p => p.LogLevel ==
 * LogLevel.Error.
 */
namespace Sofa.Log;

public class GenericFilter : IFilterExpression
{
    public GenericFilter(Predicate<FilterParams> matches)
    {
        Matches_ = matches;
    }

    private Predicate<FilterParams> Matches_ { get; }

    public bool Matches(FilterParams filterParams)
    {
        return Matches_(filterParams);
    }
}
