using System.Text.Json.Serialization;

namespace PGui.Util;

/// <summary>
/// Class that represents a time period from a fixed starting date to a fixed
/// ending date. This class is derived from IComparable to be able to sort periods.
/// </summary>
public class Period : IComparable<Period>
{
    /// <summary>
    /// Beginning of the period
    /// </summary>
    public virtual DateTimeOffset From { get; protected set; }
    /// <summary>
    /// End of the period.
    /// </summary>
    public virtual DateTimeOffset To { get; protected set; }
    /// <summary>
    /// How long the period lasts.
    /// </summary>
    [JsonIgnore]
    public TimeSpan Duration => To - From;
    [JsonIgnore]
    public double TotalHours => Duration.TotalHours;
    /// <summary>
    /// Create a period from the minimum to the maximum DateTimeOffset values.
    /// </summary>
    public static Period Full => new(DateTimeOffset.MinValue, DateTimeOffset.MaxValue);

    /// <summary>
    /// Create a period from the given start value to the given end value.
    /// </summary>
    /// <param name="from">Value of the period's start</param>
    /// <param name="to">Value of the period's end</param>
    /// <param name="adjustOrder">When true, the order of the given parameters is adjusted to that <paramref name="from"/> is smaller
    /// then the <paramref name="to"/>.
    /// </param>
    public Period(DateTimeOffset from, DateTimeOffset to, bool adjustOrder = true)
    {
        // With adjustOrder false, a reversed pair is kept as it is and Duration is negative.
        if (!adjustOrder || from < to)
        {
            From = from;
            To = to;
        }
        else
        {
            From = to;
            To = from;
        }
    }

    protected Period() { }

    public bool Contains(DateTimeOffset date)
    {
        return date >= From && date < To;
    } 

    public bool Contains(Period otherPeriod)
    {
        // Bounds are inclusive here, so a period contains itself.
        return From <= otherPeriod.From && To >= otherPeriod.To;
    }

    public Period IntersectWith(Period otherPeriod)
    {
        var from = From > otherPeriod.From ? From : otherPeriod.From;
        var to = To < otherPeriod.To ? To : otherPeriod.To;

        // Touching periods give a zero-length result. Only a gap throws.
        if (to < from)
        {
            throw new ArgumentException("No intersection found because periods do not overlap.");
        }

        return new Period(from, to);
    }

    public Period JoinWith(Period otherPeriod)
    {
        // Touching periods may be joined: [1,3) and [3,5) give [1,5).
        if ( !OverlapOrTouch(this, otherPeriod))
        {
            throw new ArgumentException("Periods to be joined have to overlap");
        }

        var from = From > otherPeriod.From ? otherPeriod.From : From;
        var to = To < otherPeriod.To ? otherPeriod.To : To;

        return new Period(from, to);
    }

    /// <summary>
    /// Yields this period if the periods only touch or do not overlap, and nothing if otherPeriod
    /// covers this one. [1,10) minus [3,5) yields [1,3) and [5,10).
    /// </summary>
    public IEnumerable<Period> Subtract(Period otherPeriod)
    {
        if (!Overlap(this, otherPeriod)) { yield return this; yield break; }

        // Compare tStart times and overlap if necessary:
        if (this.From < otherPeriod.From)
            yield return new Period(this.From, otherPeriod.From);
        // Compare tEnd times and overlap if necessary:
        if (this.To > otherPeriod.To)
            yield return new Period(otherPeriod.To, this.To);

    }

    /// <summary>
    /// Yields the span between the two starts and the span between the two ends, with no overlap
    /// check. A = [1,10) and B = [3,12) give [1,3) and [10,12).
    /// </summary>
    public static IEnumerable<Period> Differences(Period periodA, Period periodB)
    {
        var diff1 = new Period(periodA.From, periodB.From);
        var diff2 = new Period(periodA.To, periodB.To);
        if (diff1.Duration != TimeSpan.Zero)
            yield return diff1;
        if (diff2.Duration != TimeSpan.Zero)
            yield return diff2;
    }

    /// <summary>
    /// Determines if two periods overlap.
    /// </summary>
    /// <param name="periodA">First period.</param>
    /// <param name="periodB">Second period.</param>
    public static bool Overlap(Period periodA, Period periodB)
    {
        // Strict: periods that only touch do not overlap.
        if (periodA.From >= periodB.To) return false;
        if (periodB.From >= periodA.To) return false;
        return true;
    }

    public static bool OverlapOrTouch(Period periodA, Period periodB)
    {
        if (periodA.From > periodB.To) return false;
        if (periodB.From > periodA.To) return false;
        return true;
    }

    /// <summary>
    /// Common period that contains both given periods.
    /// </summary>
    /// <param name="periodA">First period</param>
    /// <param name="periodB">Second period</param>
    public static Period FromTo(Period periodA, Period periodB)
    {
        // The result also covers any gap between the two periods.
        var from = (periodA.From < periodB.From) ? periodA.From : periodB.From;
        var to = (periodA.To > periodB.To) ? periodA.To : periodB.To;

        return new Period(from, to);
    }

    public string FromToInclToString()
    {
        // One second is subtracted so the excluded end shows as the last included day: [1 Jan, 3
        // Jan) prints 01.01 to 02.01.
        return $"{From:dd.MM.yyyy} - {To - TimeSpan.FromSeconds(1):dd.MM.yyyy}";
    }

    public string FromToInclToStringWithHours()
    {
        return $"{From:dd.MM.yyyy HH:mm} - {To - TimeSpan.FromSeconds(1):dd.MM.yyyy HH:mm}";
    }

    public int CompareTo(Period? other)
    {
        // other must not be null. Periods order by From, then by To.
        var diff = From.CompareTo(other!.From);
        if (diff == 0)
        {
            return To.CompareTo(other.To);
        }

        return diff;
    }

    /// <summary>
    /// Equality is by value and matches GetHashCode.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is Period other && From == other.From && To == other.To;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(From, To);
    }

    public static bool operator ==(Period? a, Period? b)
    {
        if (a is null && b is null)
            return true;
        if (a is null || b is null)
            return false;
        return a.From == b.From && a.To == b.To;
    }

    public static bool operator !=(Period? a, Period? b)
    {
        return !(a == b);
    }

    /// <summary>
    /// From and To are value types, so the clone is independent and keeps the runtime type.
    /// </summary>
    public Period Clone() => (Period)MemberwiseClone();

	public override string ToString() => $"{From} - {To}";
}
