/*
 * Finds the floor key, the greatest key not above the requested one, by binary search over the
 * list's keys. A null or empty list, or a key below the smallest key, returns false with a default
 * floorKey.
 */
using System.Collections.Generic;
using System.Linq;

namespace PGui.Util;

public static class SortedListExtensions
{
    public static bool TryGetFloorKey<TKey, TValue>(
        this SortedList<TKey, TValue> sortedList, TKey key, out TKey floorKey)
        where TKey : System.IComparable<TKey>
    {
        if (sortedList == null || sortedList.Count == 0)
        {
            floorKey = default;
            return false;
        }

        // Uses Keys directly when it is a List, otherwise copies it into one so BinarySearch can
        // run.
        var keys = sortedList.Keys as List<TKey> ?? sortedList.Keys.ToList();
        int index = keys.BinarySearch(key);

        if (index >= 0)
        {
            floorKey = keys[index];
            return true;
        }
        else
        {
            // A miss returns the bitwise complement of the insertion point. With keys {1, 5, 9}
            // and key 7 this is ~2, so the floor is keys[1] = 5; key 0 gives index 0 and no floor.
            index = ~index;
            if (index == 0)
            {
                floorKey = default;
                return false;
            }
            floorKey = keys[index - 1];
            return true;
        }
    }
}
