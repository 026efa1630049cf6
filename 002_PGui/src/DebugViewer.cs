/*
 * Mirrors System.Diagnostics.Trace output into a text box. A nested TraceListener forwards every
 * Write and WriteLine to AddText, and it is registered when the form loads and removed when the
 * form closes. Because tracing can happen on any thread, AddText moves itself onto the form's UI
 * thread before it touches the control.
 */
namespace PGui;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class DebugViewer : Form
{
    class DebugTraceListener : System.Diagnostics.TraceListener
    {
        private DebugViewer _debugViewer;

        public DebugTraceListener(DebugViewer debugViewer)
        {
            _debugViewer = debugViewer;
        }

        public override void Write(string? message)
        {
            _debugViewer.AddText(message!);
        }

        public override void WriteLine(string? message)
        {
            _debugViewer.AddText(message + "\r\n");
        }

    }

    private DebugTraceListener _debugTraceListener;


    public DebugViewer()
    {
        InitializeComponent();
        _debugTraceListener = new DebugTraceListener(this);
    }

    private void DebugViewer_Load(object sender, EventArgs e)
    {
        System.Diagnostics.Trace.Listeners.Add(_debugTraceListener);
    }

    private void DebugViewer_FormClosing(object sender, FormClosingEventArgs e)
    {
        System.Diagnostics.Trace.Listeners.Remove(_debugTraceListener);
    }

    private delegate void AddTextDelegate(string text);
    private void AddText(string text)
    {
        // Off the UI thread, the call is queued with BeginInvoke, which does not wait, so threads
        // that trace are not held up by the UI. If the form has already been disposed, the text is
        // dropped.
        if (this.InvokeRequired)
        {
            try
            {
                BeginInvoke(new AddTextDelegate(AddText), new object[] { text });
            }
            catch (ObjectDisposedException)
            {
                // Just happens. Ignore.
            }
        }
        else
        {
            try
            {
                // Once the text is longer than 10000 characters it is cleared before the new text
                // is appended, which keeps the box from growing without limit.
                if (richTextBox.Text.Length > 10000) richTextBox.Text = "";
                richTextBox.Text += text;
                // Moving the caret to the end and scrolling to it keeps the latest output visible.
                richTextBox.Select(richTextBox.Text.Length, 0);
                richTextBox.ScrollToCaret();
            }
            catch (ObjectDisposedException)
            {
                // Just happens. Ignore.
            }
        }
    }

    #region Windows Form Designer generated code

    private RichTextBox richTextBox = null!;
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
        richTextBox = new RichTextBox();
        SuspendLayout();
        // 
        // richTextBox
        // 
        richTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        richTextBox.Location = new Point(12, 12);
        richTextBox.Name = "richTextBox";
        richTextBox.Size = new Size(208, 412);
        richTextBox.TabIndex = 0;
        richTextBox.Text = "";
        // 
        // DebugViewer
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(232, 436);
        Controls.Add(richTextBox);
        Name = "DebugViewer";
        Text = "DebugViewer";
        Load += new EventHandler(DebugViewer_Load);
        FormClosing += new FormClosingEventHandler(DebugViewer_FormClosing);
        ResumeLayout(false);
    }

    #endregion
}
