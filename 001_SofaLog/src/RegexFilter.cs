/*
 * Matches when a case-insensitive regular expression finds a hit in either the logger name or the
 * message; Filter's string Accept and Deny overloads build these.
 */
using System.Text.RegularExpressions;

namespace Sofa.Log;

public class RegexFilter : IFilterExpression
{
    private readonly string regexExpression;

    public RegexFilter(string regexExpression)
    {
        this.regexExpression = regexExpression;
    }

    public bool Matches(FilterParams filterParams)
    {
        // The message here already includes the logger's prefix.
        return Regex.Match(filterParams.Name, regexExpression, RegexOptions.IgnoreCase).Success ||
               Regex.Match(filterParams.Message, regexExpression, RegexOptions.IgnoreCase).Success;
    }
}
