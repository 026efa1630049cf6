using PGui.Elements;
using PGui.Util;

namespace PGui;

/// <summary>
/// A parsed plan with the date range it is shown in; the range is kept in the parser, which the
/// items test against, and the time line is built again whenever the range changes.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class ProjectPlan
{
    public ProjectPlanParser Parser { get; }
    public List<Theme> Themes => Parser.Themes;
    public TimeLine TimeLine { get; private set; }
    public DateTimeOffset MinDate => Parser.MinDate;
    public DateTimeOffset MaxDate => Parser.MaxDate;

    public ProjectPlan(ProjectPlanParser parser)
    {
        Parser = parser;
        foreach (var theme in Themes) theme.ProjectPlan = this;
        TimeLine = new TimeLine(this);
    }

    /// <summary>
    /// Shows the range from minDate to maxDate, both cut to whole days.
    /// </summary>
    public void SetTimeAxis(DateTimeOffset minDate, DateTimeOffset maxDate)
    {
        Parser.MinDate = DateLib.GetDate(minDate.Year, minDate.Month, minDate.Day);
        Parser.MaxDate = DateLib.GetDate(maxDate.Year, maxDate.Month, maxDate.Day);
        TimeLine = new TimeLine(this);
    }

    /// <summary>
    /// Moves the range by the given share of the shown span: -0.5 shows the half before.
    /// </summary>
    public void MoveTimeAxis(double shareOfSpan)
    {
        var shift = TimeSpan.FromDays(Math.Round((MaxDate - MinDate).TotalDays * shareOfSpan));
        SetTimeAxis(MinDate + shift, MaxDate + shift);
    }

    /// <summary>
    /// Factor 2 shows half the span and 0.5 twice the span; the date at stays where it is on the
    /// axis. The span keeps at least one day.
    /// </summary>
    public void ZoomTimeAxis(DateTimeOffset at, double factor)
    {
        var span = Math.Max(1, Math.Round((MaxDate - MinDate).TotalDays / factor));
        var minDate = at - TimeSpan.FromDays(Math.Round((at - MinDate).TotalDays / factor));
        SetTimeAxis(minDate, minDate + TimeSpan.FromDays(span));
    }
}
