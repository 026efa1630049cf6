using System.Drawing.Imaging;
using PGui.Elements;
using PGui.Graph;
using PGui.Util;
using DrawMode = PGui.Elements.DrawMode;

namespace PGui;

/// <summary>
/// Draws a plan: the title, the time line below it, then one row per theme. Without a plan it
/// shows HelpText.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class ProjectPlanPanel : DoubleBufferedPanel
{
    private const float ROW_GAP = 10;
    /// <summary>Items are centred on a row's base line, half a box below its top.</summary>
    private const float ROW_CENTRE = 8;

    private ProjectPlan projectPlan;
    private readonly TextGraph titleGraph = new() { FontSize = 14, FontStyle = FontStyle.Bold };
    private readonly ToolTip toolTip = new();
    private readonly Font helpFont = new(FontFamily.GenericMonospace, 9);
    private ThemeItem highlighted;
    private float timeLineY;

    public ProjectPlan ProjectPlan
    {
        get => projectPlan;
        set
        {
            projectPlan = value;
            highlighted = null;
            Invalidate();
        }
    }

    public string HelpText { get; set; } = "";

    /// <summary>Opens a plan file at a line, for a double click on an item.</summary>
    public Action<FileInfo, int> EditProjectFile { get; set; }

    /// <summary>Raised after each paint with the height the chart needs.</summary>
    public event Action<float> AfterPaint;

    public int FullHeight { get; private set; }

    public IProjectPlanScale PanelScale => new Scale(Width, timeLineY, Height, projectPlan);

    public ProjectPlanPanel()
    {
        ResizeRedraw = true;
        titleGraph.Format.Alignment = StringAlignment.Center;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        PaintAll(e.Graphics, Width, Height);
        AfterPaint?.Invoke(FullHeight);
    }

    public void PaintAll(Graphics g, float width, float height)
    {
        g.Clear(Color.White);
        if (projectPlan == null)
        {
            g.DrawString(HelpText, helpFont, Brushes.Black, 10, 10);
            FullHeight = (int)g.MeasureString(HelpText, helpFont).Height + 20;
            return;
        }

        titleGraph.Xref = width / 2;
        titleGraph.Y = 5;
        titleGraph.SetText(projectPlan.Parser.Title.Text, g);
        titleGraph.Draw(g);
        timeLineY = titleGraph.Y + titleGraph.Height + 5;

        var scale = new Scale(width, timeLineY, height, projectPlan);
        projectPlan.TimeLine.Draw(timeLineY, g, scale);

        var themes = projectPlan.Themes.Where(theme => theme.SomethingToShow).ToList();
        // Labels placed in an earlier paint must not push the new ones aside.
        foreach (var item in themes.SelectMany(theme => theme.Items)) item.ResetTextPos();

        var rowTop = timeLineY + projectPlan.TimeLine.Height + ROW_GAP;
        foreach (var theme in themes)
        {
            theme.Draw(rowTop + ROW_CENTRE, g, scale, DrawMode.Prepare);
            rowTop += theme.Height + ROW_GAP;
        }
        FullHeight = (int)Math.Ceiling(rowTop);

        foreach (var drawMode in new[] { DrawMode.Background, DrawMode.Theme, DrawMode.Activity, DrawMode.Milestone, DrawMode.Normal })
        {
            foreach (var theme in themes)
            {
                foreach (var item in theme.Items) item.Draw((float)theme.Y, g, scale, drawMode);
            }
        }
    }

    /// <summary>
    /// The whole chart, Width wide and FullHeight high, drawn off screen.
    /// </summary>
    public Bitmap GetBitmap()
    {
        // A first pass on a scratch image lays the chart out, which gives FullHeight.
        using (var scratch = new Bitmap(1, 1))
        using (var g = Graphics.FromImage(scratch))
        {
            PaintAll(g, Width, Height);
        }

        var bitmap = new Bitmap(Width, Math.Max(1, FullHeight));
        using (var g = Graphics.FromImage(bitmap))
        {
            PaintAll(g, bitmap.Width, bitmap.Height);
        }
        return bitmap;
    }

    /// <summary>
    /// ".emf" writes a metafile, any other name a PNG.
    /// </summary>
    public void SaveAs(string fileName)
    {
        using var bitmap = GetBitmap();
        if (!Path.GetExtension(fileName).Equals(".emf", StringComparison.OrdinalIgnoreCase))
        {
            bitmap.Save(fileName, ImageFormat.Png);
            return;
        }

        using var reference = Graphics.FromImage(bitmap);
        var hdc = reference.GetHdc();
        using (var metafile = new Metafile(fileName, hdc, new RectangleF(0, 0, bitmap.Width, bitmap.Height), MetafileFrameUnit.Pixel))
        using (var g = Graphics.FromImage(metafile))
        {
            PaintAll(g, bitmap.Width, bitmap.Height);
        }
        reference.ReleaseHdc(hdc);
    }

    public void ResetHighlighting()
    {
        if (highlighted != null) highlighted.Highlight = false;
        highlighted = null;
    }

    private ThemeItem ItemAt(int x, int y) =>
        projectPlan?.Themes
                   .Where(theme => theme.SomethingToShow)
                   .SelectMany(theme => theme.Items)
                   .FirstOrDefault(item => item.Show && item.PointInRect(x, y));

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        var item = ItemAt(e.X, e.Y);
        if (item == highlighted) return;

        ResetHighlighting();
        if (item != null)
        {
            item.Highlight = true;
            highlighted = item;
        }
        toolTip.SetToolTip(this, item == null ? "" : DateLib.GetDateTooltip(item.Period, projectPlan.Parser.MoreSpecialDays));
        Invalidate();
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        if (projectPlan == null) return;
        var statement = titleGraph.PointInRect(e.X, e.Y) ? projectPlan.Parser.Title : ItemAt(e.X, e.Y)?.Statement;
        if (statement?.File != null) EditProjectFile?.Invoke(statement.File, statement.LineNo);
    }

    /// <summary>
    /// Maps the plan's shown range linearly onto the width.
    /// </summary>
    private class Scale(float width, float minY, float maxY, ProjectPlan plan) : IProjectPlanScale
    {
        public float MinY => minY;
        public float MaxY => maxY;

        private double PixelsPerDay => (width - 1) / (plan.MaxDate - plan.MinDate).TotalDays;

        public float DateTimeOffsetToXAxis(DateTimeOffset dateTime) =>
            (float)((dateTime - plan.MinDate).TotalDays * PixelsPerDay);

        public DateTimeOffset XAxisToDateTimeOffset(float x) =>
            plan.MinDate + TimeSpan.FromDays(x / PixelsPerDay);
    }
}
