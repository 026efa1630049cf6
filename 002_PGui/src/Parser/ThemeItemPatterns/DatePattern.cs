/*
 * Parses the next text part with DateLib.TryParseDate and exposes a Period from that value to
 * exactly one day later.
 */
namespace PGui.Parser.ThemeItemPatterns;

using System;
using Util;

internal class DatePattern : Pattern
{
    private DateTimeOffset date;

    public Period Period => new(this.date, this.date + TimeSpan.FromDays(1), true);

    public override bool TryParse(TextParts textParts) =>
        DateLib.TryParseDate(textParts.Next(), out this.date);

    public override string ToString() => $"DatePattern: {this.Period}";
}
