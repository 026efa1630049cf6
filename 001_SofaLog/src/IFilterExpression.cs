/*
 * The test that Filter runs on each entry for its accept and deny lists.
 */
namespace Sofa.Log;

public interface IFilterExpression
{
    bool Matches(FilterParams filterParams);
}
