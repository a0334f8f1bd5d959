/*
 * Shows the running log of one library import or export job and polls for updates until the job
 * ends. Each refresh fetches the job's log lines from the library manager inside a library
 * operation and writes them into a read-only text box, scrolled to the end. A refresh that does
 * not see a finish marker on the last line re-arms a 10-second timer. Each tick disarms the timer,
 * then marshals the next refresh onto the UI thread with Invoke. A finish marker stops polling for
 * good and disables the manual refresh button.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Application.Library
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class ImportExportResultDialog : Form
    {
        private readonly Elteno.Dxp.Framework.Library.InternalLibraryManager libraryManager;
        /// <summary>
        /// Identifies the job whose log lines are fetched on every refresh.
        /// </summary>
        private readonly Guid jobId;

        private System.ComponentModel.IContainer components;
        private Label importStartedLabel;
        private Label importLogLabel;
        private TextBox logTextBox;
        private Button closeButton;
        private Button refreshButton;
        /// <summary>
        /// Polling timer with a 10000 ms interval. It is disarmed at each tick and re-armed by
        /// RefreshLogs only while the job is still running.
        /// </summary>
        private Timer timer1;

        public ImportExportResultDialog()
        {
            InitializeComponent();
            // Polling starts here, so even the parameterless form begins ticking at once.
            timer1.Start();
        }

        public ImportExportResultDialog(Elteno.Dxp.Framework.Library.InternalLibraryManager libraryManager, Guid jobId, bool isImport)
            : this()
        {
            this.libraryManager = libraryManager;
            this.jobId = jobId;
            // The first fetch runs before the title and label swap below, so the log is filled as
            // soon as the form is built.
            RefreshLogs();

            if (!isImport)
            {
                this.Text = Elteno.Dxp.Forms.Properties.Resources.ExportLogsTitle;
                importStartedLabel.Text = Elteno.Dxp.Forms.Properties.Resources.ExportDescriptionLabel;
            }
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            RefreshLogs();
        }

        private void RefreshLogs()
        {
            if (IsDisposed)
            {
                return;
            }
            // Set inside the delegate and read once ExecuteLibraryOperation has returned.
            bool operationFinished = false;
            LibraryUtilities.ExecuteLibraryOperation(new Elteno.Dxp.Framework.DocumentModel.Executor(delegate
            {
                string[] importExportLogs = this.libraryManager.GetImportExportLogs(this.jobId);
                StringBuilder stringBuilder = new StringBuilder();
                if (importExportLogs != null && importExportLogs.Length != 0)
                {
                    // Lines are joined with newlines between them, not after the last one, so
                    // ["a","b"] becomes "a", newline, "b" with no trailing blank line.
                    bool isFirstLine = true;
                    foreach (string line in importExportLogs)
                    {
                        if (isFirstLine)
                        {
                            isFirstLine = false;
                        }
                        else
                        {
                            stringBuilder.AppendLine();
                        }
                        stringBuilder.Append(line);
                    }
                    // Only the last line is tested, because the finish markers are expected to end
                    // the log.
                    string text = importExportLogs[importExportLogs.Length - 1];
                    if (text.Contains("Import done") || text.Contains("Export done") || text.Contains("Problem importing") || text.Contains("Problem exporting"))
                    {
                        operationFinished = true;
                    }
                }
                this.logTextBox.Text = stringBuilder.ToString();
                // Moving the caret to the end of the text and scrolling to it keeps the newest
                // lines in view.
                this.logTextBox.SelectionStart = this.logTextBox.Text.Length;
                this.logTextBox.ScrollToCaret();
            }));
            if (operationFinished)
            {
                timer1.Stop();
                refreshButton.Enabled = false;
            }
            else if (!IsDisposed && timer1 != null)
            {
                // Re-arms polling. The IsDisposed check keeps a closed form from being scheduled
                // again.
                timer1.Enabled = true;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Disarming first means no second tick fires while the Invoke below is still running.
            // RefreshLogs decides whether to re-arm.
            timer1.Enabled = false;
            if (IsDisposed)
            {
                return;
            }

            Invoke(new RefreshLogsInvoker(RefreshLogs));
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // Only stops polling. The button's DialogResult of OK is what closes the dialog.
            timer1.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportExportResultDialog));
            this.importStartedLabel = new Label();
            this.importLogLabel = new Label();
            this.logTextBox = new MultilineTextbox();
            this.closeButton = new Button();
            this.refreshButton = new Button();
            this.timer1 = new Timer(this.components);
            this.SuspendLayout();
            // 
            // importStartedLabel
            // 
            resources.ApplyResources(this.importStartedLabel, "importStartedLabel");
            this.importStartedLabel.Name = "importStartedLabel";
            // 
            // importLogLabel
            // 
            resources.ApplyResources(this.importLogLabel, "importLogLabel");
            this.importLogLabel.Name = "importLogLabel";
            // 
            // logTextBox
            // 
            resources.ApplyResources(this.logTextBox, "logTextBox");
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ReadOnly = true;
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = DialogResult.OK;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            // 
            // refreshButton
            // 
            resources.ApplyResources(this.refreshButton, "refreshButton");
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.UseVisualStyleBackColor = false;
            this.refreshButton.Click += new EventHandler(this.refreshButton_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 10000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // ImportExportResultDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.logTextBox);
            this.Controls.Add(this.importLogLabel);
            this.Controls.Add(this.importStartedLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportExportResultDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private delegate void RefreshLogsInvoker();
    }
}
