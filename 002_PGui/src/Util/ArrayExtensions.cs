/*
 * Small helpers that wrap one item in an array or expose arrays and argument lists as enumerables.
 */
namespace PGui.Util;

public static class ArrayExtensions
{
    public static T[] OneItemArray<T>(this T item) => [item];
    public static IEnumerable<T> ToEnum<T>(this T[] items) => items;
    public static IEnumerable<T> GetEnum<T>(params T[] items) => items;
}
