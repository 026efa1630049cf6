/*
 * An internal class declared with no members, holding no state or behavior.
 */
namespace PGui.Util;
internal class DateExtensions
{
}
