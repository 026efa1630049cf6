/*
 * A Windows-only DateTextBox for one period on the timeline, which also records the row it sits in
 * and what kind of item it is.
 */
using System.Runtime.Versioning;
using PGui.Util;

namespace PGui;

[SupportedOSPlatform("windows")]
public class TimeLineItem : DateTextBox
{
    public int Row { get; }
    public TimeLineItemType ItemType { get; }
    public TimeLineItem(Period period, int line, TimeLineItemType itemType) : base(period)
    {
        Row = line;
        ItemType = itemType;
    }
}
