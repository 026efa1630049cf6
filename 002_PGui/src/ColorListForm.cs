/*
 * Shows every KnownColor as a labelled gradient box in a scrolling panel, highlights the box under
 * the mouse and copies a color's name to the clipboard on double-click. The constructor stacks
 * ColorObj entries vertically and sets the inner panel's height to their total, so the outer
 * AutoScroll panel can scroll through them, while the paint handler draws them all. A close by the
 * user only hides the form, so the same instance can be shown again.
 */
using PGui.Graph;

namespace PGui;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class ColorListForm : Form
{
    /// <summary>
    /// One color entry: a box filled from white to the color, with the color's name drawn below it.
    /// Position and size come from GraphItem, and hit-testing relies on its PointInRect.
    /// </summary>
    class ColorObj : GraphItem
    {
        Color _color;
        public Color Color => _color;
        BoxGraph _box = new BoxGraph();
        float _textX;
        float _textY;

        /// <summary>
        /// Highlighting thickens the box border from 1 to 2; the change only appears once the panel
        /// is invalidated.
        /// </summary>
        public bool Highlight
        {
            set
            {
                _box.BorderWidth = value ? 2 : 1;
            }
        }


        public ColorObj(Color color, int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            _color = color;
            _box.Width = width;
            _box.Height = height;
            _box.Color = PGuiColor.White;
            _box.Color2 = color;
            _box.FillAngle = 90f;
        }

        public override void Draw(Graphics g)
        {
            _textX = X;
            // The name is drawn 5 pixels below the box, inside the 30-pixel gap the constructor
            // leaves between rows.
            _textY = Y + Height + 5;
            _box.X = X;
            _box.Y = Y;
            _box.Draw(g);
            g.DrawString(_color.Name, SystemFonts.DefaultFont, Brushes.Black, _textX, _textY);
        }
    }


    #region Variables
    private List<ColorObj> _colorObjs = new();
    private ColorObj? _lastColorObjHighlighted = null;

    #endregion


    #region Constructors

    public ColorListForm()
    {
        InitializeComponent();

        int size = 300;
        int rowHeight = 20;

        int initialX = 10;
        int x = initialX;
        int y = 10;

        foreach (var aName in Enum.GetNames(typeof(KnownColor)))
        {
            Color color = Color.FromName(aName);
            ColorObj obj = new ColorObj(color, x, y, size, rowHeight);
            _colorObjs.Add(obj);
            // Each row takes 20 pixels for the box plus 30 for the name and spacing, so the first
            // box is at y=10 and the second at y=60; the final y becomes the panel height.
            y += rowHeight + 30;
        }

        innerPanel.Height = y;
    }

    #endregion


    #region Event Handlers

    /// <summary>
    /// Invoked when the close button is pressed.
    /// </summary>
    private void closeButton_Click(object sender, EventArgs e)
    {
        this.Hide();
    }

    private void innerPanel_Paint(object sender, PaintEventArgs e)
    {
        foreach (var obj in _colorObjs) obj.Draw(e.Graphics);
    }

    private void innerPanel_MouseMove(object sender, MouseEventArgs e)
    {
        // The previous highlight is cleared on every move, even when the pointer stays on the same
        // box, which is then highlighted again below.
        if (_lastColorObjHighlighted != null)
        {
            _lastColorObjHighlighted.Highlight = false;
            innerPanel.Invalidate();
        }
        
        ColorObj? obj = GetSelectedColorObj(e.X, e.Y);
        if (obj != null)
        {
            obj.Highlight = true;
            _lastColorObjHighlighted = obj;
            innerPanel.Invalidate();
        }
    }

    private void innerPanel_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        ColorObj? obj = GetSelectedColorObj(e.X, e.Y);
        if (obj != null)
        {
            Clipboard.SetText(obj.Color.Name);
            this.Hide();
        }
    }


    /// <summary>
    /// Returns the first entry whose rectangle contains the point, or null when the pointer lies
    /// between boxes.
    /// </summary>
    private ColorObj? GetSelectedColorObj(int x, int y)
    {
        foreach (var obj in _colorObjs)
        {
            if (obj.PointInRect(x, y)) return obj;
        }
        return null;
    }

    private void ColorListForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Only closes started by the user are turned into a hide; other close reasons let the form
        // close normally.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            this.Hide();
        }
    }

    #endregion


    #region Windows Form Designer generated code

    private Panel outerPanel = null!;
    private Button closeButton = null!;
    private DoubleBufferedPanel innerPanel = null!;
    private Label infoLabel = null!;
    private System.ComponentModel.IContainer? components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        outerPanel = new Panel();
        innerPanel = new DoubleBufferedPanel();
        closeButton = new Button();
        infoLabel = new Label();
        outerPanel.SuspendLayout();
        SuspendLayout();
        // 
        // outerPanel
        // 
        outerPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        outerPanel.AutoScroll = true;
        outerPanel.BorderStyle = BorderStyle.FixedSingle;
        outerPanel.Controls.Add(innerPanel);
        outerPanel.Location = new Point(16, 15);
        outerPanel.Margin = new Padding(4, 4, 4, 4);
        outerPanel.Name = "outerPanel";
        outerPanel.Size = new Size(465, 626);
        outerPanel.TabIndex = 0;
        // 
        // innerPanel
        // 
        innerPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        innerPanel.Location = new Point(4, 4);
        innerPanel.Margin = new Padding(4, 4, 4, 4);
        innerPanel.Name = "innerPanel";
        innerPanel.Size = new Size(455, 326);
        innerPanel.TabIndex = 0;
        innerPanel.Paint += new PaintEventHandler(innerPanel_Paint);
        innerPanel.MouseMove += new MouseEventHandler(innerPanel_MouseMove);
        innerPanel.MouseDoubleClick += new MouseEventHandler(innerPanel_MouseDoubleClick);
        // 
        // closeButton
        // 
        closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        closeButton.DialogResult = DialogResult.Cancel;
        closeButton.Location = new Point(381, 660);
        closeButton.Margin = new Padding(4, 4, 4, 4);
        closeButton.Name = "closeButton";
        closeButton.Size = new Size(100, 28);
        closeButton.TabIndex = 1;
        closeButton.Text = "&Close";
        closeButton.UseVisualStyleBackColor = true;
        closeButton.Click += new EventHandler(closeButton_Click);
        // 
        // infoLabel
        // 
        infoLabel.AutoSize = true;
        infoLabel.Location = new Point(12, 666);
        infoLabel.Margin = new Padding(4, 0, 4, 0);
        infoLabel.Name = "infoLabel";
        infoLabel.Size = new Size(346, 17);
        infoLabel.TabIndex = 2;
        infoLabel.Text = "double click on color to copy its name to the clipboard";
        // 
        // ColorListForm
        // 
        AcceptButton = closeButton;
        AutoScaleDimensions = new SizeF(8F, 16F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = closeButton;
        ClientSize = new Size(497, 703);
        Controls.Add(infoLabel);
        Controls.Add(closeButton);
        Controls.Add(outerPanel);
        Margin = new Padding(4, 4, 4, 4);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ColorListForm";
        Text = "PGui Color List";
        FormClosing += new FormClosingEventHandler(ColorListForm_FormClosing);
        outerPanel.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

#pragma warning disable CA1416
}
