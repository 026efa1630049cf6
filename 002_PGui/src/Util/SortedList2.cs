/*
 * A SortedList whose indexer adds a missing key on its first read or write, with the value from
 * the DefaultValue factory (TValue's default unless replaced), so reading an absent key never
 * throws.
 */
using System;
using System.Collections.Generic;

namespace PGui.Util;

public class SortedList2<TKey, TValue> : SortedList<TKey, TValue>
{
    public Func<TKey, TValue> DefaultValue = key => default!;
    public SortedList2(){}
    public SortedList2(IComparer<TKey> comparer): base(comparer){}
    public SortedList2(IDictionary<TKey, TValue> dictionary): base(dictionary){}
    /// <summary>
    /// Hides the base indexer with new, so this behavior applies only through a SortedList2
    /// reference; on set, DefaultValue still runs before its value is overwritten.
    /// </summary>
    public new TValue this[TKey key]
    {
        get
        {
            AddIfNotAvailable(key);
            return base[key];
        }
        set
        {
            AddIfNotAvailable(key);
            base[key] = value;
        }
    }

    private void AddIfNotAvailable(TKey key)
    {
        if (!base.ContainsKey(key)) this.Add(key, DefaultValue(key));
    }
}
