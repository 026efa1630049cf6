/*
 * Implemented by managers whose filter LogManager.Filter reads and replaces.
 */
namespace Sofa.Log;

public interface ILogFilter
{
    Filter Filter { get; set; }
}
