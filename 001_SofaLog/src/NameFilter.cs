/*
 * Tests only the logger name against a regular expression, ignoring case.
 */
using System.Text.RegularExpressions;

namespace Sofa.Log;

public class NameFilter : IFilterExpression
{
    private readonly string nameRegexExpression;

    public NameFilter(string nameRegexExpression)
    {
        this.nameRegexExpression = nameRegexExpression;
    }

    public bool Matches(FilterParams filterParams)
    {
        // Regex.Match searches the whole name, so "Db" matches "App.DbContext" unless the pattern
        // is anchored.
        return Regex.Match(filterParams.Name, nameRegexExpression, RegexOptions.IgnoreCase).Success;
    }
}
