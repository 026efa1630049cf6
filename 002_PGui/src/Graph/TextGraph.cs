/*
 * Holds and draws a text label whose horizontal anchor Xref is turned into a left edge according
 * to the string alignment. SetText and MeasureText measure the text with the current font and then
 * recompute X, so X, Width and Height are only correct after a measurement. Draw remeasures every
 * time, then paints a background rectangle, the string and an optional border.
 */
using System.Drawing;
using System.Runtime.Versioning;

namespace PGui.Graph;

[SupportedOSPlatform("windows")]
public class TextGraph : GraphItem
{
    /// <summary>
    /// X, Width and Height hide the base members and are read from the measured rectangle.
    /// </summary>
    public new float X => _rect.X;

    public float Xref
    {
        get => _xRef;
        set
        {
            // X is recalculated at once from the last measured width.
            _xRef = value;
            SyncX();
        }
    }


    public new float Width => _rect.Width;

    public new float Height => _rect.Height;

    public float FontSize
    {
        // This builds a Font with only family and size, so any earlier FontStyle is lost. Set
        // FontStyle after FontSize.
        set => _font = new Font(_font.FontFamily, value);
    }

    public FontStyle FontStyle
    {
        set => _font = new Font(_font.FontFamily, _font.Size, value);
    }

    public StringFormat Format => _format;

    public Color Color
    {
        set { _brush.Dispose(); _brush = new SolidBrush(value); }
    }

    public Color BackgroundColor
    {
        set => _backgroundBrush = new SolidBrush(value);
    }

    /// <summary>
    /// The anchor stays NaN until it is set, which also makes X NaN.
    /// </summary>
    private float _xRef = float.NaN;
    public string Text = "";
    private Font _font = new(FontFamily.GenericSansSerif, 9.4f);
    private StringFormat _format = new();
    private Brush _brush = new SolidBrush(Color.Black);
    public bool BorderVisible = false;
    private SolidBrush _backgroundBrush = new SolidBrush(Color.Transparent);

    /// <summary>
    /// Turns the anchor Xref into the left edge: with Width 40 and Xref 100, Near gives X 100,
    /// Center gives X 80 and Far gives X 60.
    /// </summary>
    private void SyncX()
    {
        switch (_format.Alignment)
        {
            case StringAlignment.Near:
                base.X = _xRef;
                break;
            case StringAlignment.Center:
                base.X = _xRef - Width / 2f;
                break;
            case StringAlignment.Far:
                base.X = _xRef - Width;
                break;
        }
    }

    public override void Draw(Graphics g)
    {
        MeasureText(g);

        if (!IsVisible) return;
        g.FillRectangle(_backgroundBrush, X, Y, Width, Height);
        // The string is drawn at Xref rather than X, because the StringFormat alignment already
        // positions the text around that point.
        g.DrawString(Text, _font, _brush, Xref, Y, _format);

        if (BorderVisible)
            g.DrawRectangle(Pens.Black, X, Y, Width, Height);

    }
    public void ResetPos()
    {
        // Both coordinates become NaN until the next layout sets them.
        Xref = float.NaN;
        Y = float.NaN;
    }

    public void SetText(string text, Graphics g)
    {
        Text = text;
        MeasureText(g);
    }

    public void MeasureText(Graphics g)
    {
        SizeF sizeF = g.MeasureString(Text, _font);
        _rect.Width = sizeF.Width;
        _rect.Height = sizeF.Height;
        SyncX();
    }

}
