/*
 * Lets the user pick one entry from a numbered list, where entry 0 stands for "show all" and the
 * rest stand for the files in Files. Typed digits build the Selection string, whose numeric value
 * selects the matching SelectionBox. Enter, or a click on an entry, closes the form with
 * DialogResult.OK, after which SelectedFile and ShowAll report the choice. The boxes are rebuilt
 * each time the form is shown, so Files has to be set before showing it, and Escape first clears a
 * typed number and closes the form on a second press.
 */
using System.IO;

namespace PGui;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class EditForm : Form
{
    private const int MARGIN = 20;
    private const int UNDEFINED = -1;

    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
    public IEnumerable<FileInfo>? Files 
    { 
        get;
        set;
    }
    /// <summary>
    /// Null for "show all" (entry 0 has no file), when no valid number is typed, or when the number
    /// lies beyond the boxes that were created.
    /// </summary>
    public FileInfo? SelectedFile
    {
        get
        {
            if (SelectedNo == UNDEFINED || SelectedNo >= _selectionBoxes.Count) return null;
            else return _selectionBoxes[SelectedNo].FileInfo;
        }
    }
    public bool ShowAll
    {
        get
        {
            // True only when the number parses to 0, so "00" counts as well.
            return SelectedNo == 0;
        }
    }
    private List<SelectionBox> _selectionBoxes = new();
    private string _selection = "";


    public EditForm()
    {
        InitializeComponent();
        CreateSelectionBoxes();
    }

    /// <summary>
    /// Each SelectionBox adds itself to _selectionBoxes in its constructor, so a box's index in the
    /// list equals its number. Boxes are placed 24 pixels apart from 80 downward, below the two
    /// instruction labels. Listing stops once top passes 100 pixels above the form's bottom, so
    /// later files get no box and cannot be chosen.
    /// </summary>
    private void CreateSelectionBoxes()
    {

        foreach (var item in _selectionBoxes) Controls.Remove(item);
        _selectionBoxes.Clear();
        if (Files == null) return;

        int top = 80;
        int no = 0;
        label1.Left = 17;
        label2.Left = 17;
        var box = new SelectionBox(this, no, "show all", null);

        box.Top = top;
        top += 24;
        no++;
        Controls.Add(box);
        
        foreach (var file in Files)
        {
            box = new SelectionBox(this, no, file.Name, file);
            box.Top = top;
            top += 24;
            no++;
            Controls.Add(box);
            if (top > this.Height - 100)
            {
                break;
            }
        }
    }

    void EditForm_Shown(object? sender, EventArgs e)
    {
        // Clearing the selection first drops any number left over from a previous showing before
        // the boxes are rebuilt.
        Selection = "";
        CreateSelectionBoxes();
        cancelButton.Select();
    }

    private string Selection
    {
        get
        {
            return _selection;
        }
        set
        { 
            _selection = value;
            ApplySelection();
        }
    }

    private int SelectedNo
    {
        get
        {
            try
            {
                // Empty, non-numeric or too long text gives UNDEFINED.
                return Int32.Parse(Selection);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return UNDEFINED;
            }
        }
    }

    internal void ApplySelection()
    {
        if (SelectedNo == UNDEFINED) 
        { 
            cancelButton.Select();
        }
        else
        {
            if (SelectedNo >= _selectionBoxes.Count) return;
            _selectionBoxes[SelectedNo].SelectionStart = 0;
            // Selects the leading digits of the entry's text, using floor(log10(n)) + 1 digits;
            // for 12 this is floor(1.08) + 1 = 2 characters. The case 0 is handled separately
            // because log10(0) is negative infinity.
            _selectionBoxes[SelectedNo].SelectionLength = SelectedNo == 0? 1: (int)Math.Truncate(Math.Log10(SelectedNo)) + 1;
            _selectionBoxes[SelectedNo].Select();
        }
    }

    void EditForm_KeyPress(object? sender, KeyPressEventArgs e)
    {
        if (char.IsDigit(e.KeyChar))
        {
            // Digits are appended, so typing 1 and then 2 selects entry 12; every other character
            // is swallowed.
            Selection += e.KeyChar;
        }
        e.Handled = true;
    }

    void EditForm_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            if (Selection == "") this.Close();
            else Selection = "";
            e.Handled = true;
        }
        else if (e.KeyCode == Keys.Enter)
        {
            // Enter accepts whatever has been typed, even nothing, in which case SelectedFile
            // returns null.
            DialogResult = DialogResult.OK;
            e.Handled = true;
            this.Close();
        }
    }

    private void cancelButton_Click(object? sender, EventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// A read-only, single-line, borderless rich text box for one entry, showing "n: name" with the
    /// name in bold italic.
    /// </summary>
    class SelectionBox : RichTextBox
    {
        private EditForm _parent;
        private int _no;
        private FileInfo? _fileInfo;

        public FileInfo? FileInfo => _fileInfo;

        public SelectionBox(EditForm parent, int no, string text, FileInfo? fileInfo)
        {
            _parent = parent;
            _no = no;
            _fileInfo = fileInfo;
            Multiline = false;
            Left = MARGIN;
            // The width leaves MARGIN (20) free on each side of the parent's width.
            Width = parent.Width - 40;
            Height = MARGIN;
            BorderStyle = BorderStyle.None;
            BackColor = parent.BackColor;
            ReadOnly = true;
            Cursor = Cursors.Default;
            parent._selectionBoxes.Add(this);
            string no_text = no.ToString() + ": ";
            Text = no_text + text;
            SelectionStart = no_text.Length;
            SelectionLength = text.Length;
            SelectionFont = new Font(Font, FontStyle.Italic | FontStyle.Bold);
        }

        protected override void OnClick(EventArgs e)
        {
            // A click has the same effect as typing this box's number and pressing Enter.
            _parent.Selection = _no.ToString();
            _parent.DialogResult = DialogResult.OK;
            _parent.Close();
            
            base.OnClick(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // Hovering recolors the whole text, which changes the text selection, so
            // ApplySelection afterwards puts the selection and focus back on the box that matches
            // the typed number, or on the cancel button.
            SelectionStart = 0;
            SelectionLength = Text.Length;
            SelectionColor = Color.Blue;
            _parent.ApplySelection();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            SelectionStart = 0;
            SelectionLength = Text.Length;
            SelectionColor = ForeColor;
            _parent.ApplySelection();
            base.OnMouseLeave(e);
        }
    }

    #region Windows Form Designer generated code

    private Button cancelButton = null!;
    private Label label1 = null!;
    private Label label2 = null!;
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
        cancelButton = new Button();
        label1 = new Label();
        label2 = new Label();
        SuspendLayout();
        // 
        // cancelButton
        // 
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.Location = new Point(235, 554);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 0;
        cancelButton.Text = "&Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += new EventHandler(cancelButton_Click);
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new Point(20, 25);
        label1.Name = "label1";
        label1.Size = new Size(159, 13);
        label1.TabIndex = 1;
        label1.Text = "Enter number and press <Enter>";
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(20, 47);
        label2.Name = "label2";
        label2.Size = new Size(160, 13);
        label2.TabIndex = 1;
        label2.Text = "Press <Esc> to cancel operation";
        // 
        // EditForm
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(322, 589);
        Controls.Add(label2);
        Controls.Add(label1);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        KeyPreview = true;
        Name = "EditForm";
        Text = "EditForm";
        Shown += new EventHandler(EditForm_Shown);
        KeyPress += new KeyPressEventHandler(EditForm_KeyPress);
        KeyDown += new KeyEventHandler(EditForm_KeyDown);
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
