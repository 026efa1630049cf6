namespace PGui;

partial class MainForm
{
    /// <summary>
    /// Erforderliche Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Alle verwendeten Ressourcen bereinigen.
    /// </summary>
    /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Vom Windows Form-Designer generierter Code

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        this.helpProvider = new System.Windows.Forms.HelpProvider();
        this.updateTimer = new System.Windows.Forms.Timer(this.components);
        this.projectPlanPanel = new ProjectPlanPanel();
        this.SuspendLayout();
        // 
        // helpProvider
        // 
        this.helpProvider.HelpNamespace = "PGuiHelp.chm";
        // 
        // updateTimer
        // 
        this.updateTimer.Enabled = true;
        this.updateTimer.Interval = 3000;
        this.updateTimer.Tick += new System.EventHandler(UpdateTimer_Tick);
        // 
        // projectPlanPanel
        // 
        this.projectPlanPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.projectPlanPanel.BackColor = System.Drawing.SystemColors.Control;
        this.projectPlanPanel.EditProjectFile = null;
        this.projectPlanPanel.HelpText = "";
        this.projectPlanPanel.Location = new System.Drawing.Point(12, 12);
        this.projectPlanPanel.Name = "projectPlanPanel";
        this.projectPlanPanel.ProjectPlan = null;
        this.projectPlanPanel.Size = new System.Drawing.Size(1060, 500);
        this.projectPlanPanel.TabIndex = 1;
        // 
        // MainForm
        // 
        this.AllowDrop = true;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoScroll = true;
        this.ClientSize = new System.Drawing.Size(1084, 524);
        this.Controls.Add(this.projectPlanPanel);
        this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        this.KeyPreview = true;
        this.Name = "MainForm";
        this.helpProvider.SetShowHelp(this, true);
        this.Text = "PGui";
        this.Shown += new System.EventHandler(MainForm_Shown);
        this.DragDrop += new System.Windows.Forms.DragEventHandler(MainForm_DragDrop);
        this.DragEnter += new System.Windows.Forms.DragEventHandler(MainForm_DragEnter);
        this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(MainForm_KeyPress);
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(MainForm_FormClosing);
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(MainForm_KeyDown);
        this.ResizeEnd += new System.EventHandler(MainForm_ResizeEnd);
        this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.HelpProvider helpProvider;
    private ProjectPlanPanel projectPlanPanel;
    private System.Windows.Forms.Timer updateTimer;
}
