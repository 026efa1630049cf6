using PGui.Util;

namespace PGui.Parser;

/// <summary>
/// A period that brings its own duration text, as it was written, for the label of an activity.
/// </summary>
public class LateResolvedPeriod(DateTimeOffset from, DateTimeOffset to, string fullDurationString)
    : Period(from, to)
{
    public string FullDurationString { get; } = fullDurationString;
}
