/*
 * LINQ helpers that wrap one value as a sequence or filter out null or empty items.
 */
namespace ImapInfo.Util;

internal static class EnumerationExtensions
{
    public static IEnumerable<T> OneItemEnum<T>(this T item)
    {
        yield return item;
    }

    public static IEnumerable<T> NotNull<T>(this IEnumerable<T> items)
        => items.Where(item => item != null)!;

    public static IEnumerable<T> NotEmpty<T>(this IEnumerable<T> items)
        => items.Where(item => !IsNullOrEmpty(item));

    /// <summary>
    /// Only strings can count as empty, so whitespace strings and any other non-null object are
    /// kept.
    /// </summary>
    private static bool IsNullOrEmpty(object obj)
    {
        return obj switch
        {
            string str => string.IsNullOrEmpty(str),
            null => true,
            _ => false,
        };
    }
}
