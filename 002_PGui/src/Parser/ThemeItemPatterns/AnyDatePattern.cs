/*
 * Reads one text part as a date in one of three forms, tried in order: date text resolved by the
 * DateResolver, a literal date, or a name that refers to an earlier theme item's period. Period
 * and the Date derived from it are both lazy, so a named lookup searches the theme items only when
 * it is first read.
 */
namespace PGui.Parser.ThemeItemPatterns;

using System;
using System.Linq;
using Elements;
using Util;

internal class AnyDatePattern : Pattern
{
    private readonly DateResolver dateResolver;
    private readonly Themes themes;
    /// <summary>
    /// Computed once, on first read, from Period: the start for plain dates and names with a
    /// leading dot, the end for other names. Read it only after a successful TryParse.
    /// </summary>
    public Lazy<DateTimeOffset> Date { get; }

    public string? DateString { get; private set; }

    public Lazy<Period>? Period { get; private set; }

    /// <summary>
    /// False for named references, because their period is found only when Period is evaluated.
    /// </summary>
    public bool DateResolved { get; private set; }

    public DateTypes DateType { get; private set; }

    public AnyDatePattern(Themes themes, DateResolver dateResolver)
    {
        this.themes = themes;
        this.dateResolver = dateResolver;

        Date = new Lazy<DateTimeOffset>(() => DateType switch
        {
            DateTypes.Date => Period!.Value.From,
            DateTypes.NameAtBegin => Period!.Value.From,
            DateTypes.NameAtEnd => Period!.Value.To,
            _ => throw new ArgumentException($"'{DateType}' unknown.")
        });
    }

    public override bool TryParse(TextParts textParts)
    {
        var date = new DatePattern();
        var dateText = new DateTextPattern(this.dateResolver);
        var dateByName = new DateByNamePattern();

        this.DateString = textParts.Next();
        var oneTextParts = new OneTextPart( this.DateString);

        if (dateText.TryParse(oneTextParts))
        {
            this.Period = new Lazy<Period>(() => dateText.Period!.Value);
            this.DateResolved = dateText.PeriodResolved;
            this.DateType = DateTypes.Date;
        }
        else if (date.TryParse(oneTextParts))
        {
            this.Period = new Lazy<Period>(() => date.Period);
            this.DateResolved = true;
            this.DateType = DateTypes.Date;
        }
        else if (dateByName.TryParse(oneTextParts))
        {
            // The last period is taken now, at parse time, but the theme items are searched later.
            var lastPeriod = this.themes.LastPeriod;

            this.Period = new Lazy<Period>(() =>
            {
                // An empty name uses the last period. Otherwise the first item whose text, with
                // spaces turned into backslashes, contains the name supplies the period. With no
                // match, evaluation throws.
                var ret = string.IsNullOrWhiteSpace(dateByName.Name)
                    ? lastPeriod
                    : this.themes.ThemeItems
                          .FirstOrDefault(themeItem => themeItem != null && themeItem.Text != null &&
                                                       themeItem.Text.Replace(" ", "\\")
                                                           .Contains(dateByName.Name))?.Period
                      ?? throw new ArgumentException($"No matching named date for '{dateByName.Name}' found.");

                return new Period(ret.From, ret.To, true);
            });

            this.DateResolved = false;
            this.DateType = dateByName.AtBegin ? DateTypes.NameAtBegin : DateTypes.NameAtEnd;
        }
        else
        {
            return false;
        }

        return true;
    }

    public override string ToString() =>
        $"AnyDatePattern: {this.Period}";

    public enum DateTypes
    {
        Date,
        NameAtBegin,
        NameAtEnd
    }
}
