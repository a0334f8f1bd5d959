/*
 * Edits an ExportReportToPdf task through a file path box, a browse button and a drop-down of
 * report names read from the application's current document. UpdateControlsCore copies the task
 * into the controls. Every edit (typing, browsing or picking a report) goes through
 * UpdateTaskModel, which writes both values back with SaveChangesAndNotify and then refreshes the
 * controls. An ErrorProvider flags a report name the document lacks, or an empty selection.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Views
{
    [DoNotUseOutsideAssembly]
    internal class ExportReportToPdfControl : BaseTasksControl
    {
        private readonly ExportReportToPdf taskModel;

        private IContainer components;
        private SaveFileDialog saveFileDialog;
        private Button browseButton;
        private Label label1;
        private TextBox filePathTextBox;
        private Label label2;
        private ComboBox reportNameDropdown;
        private ErrorProvider errorProvider;

        private ExportReportToPdfControl()
        {
            InitializeComponent();
        }

        public ExportReportToPdfControl(ExportReportToPdf taskModel): this()
        {
            this.taskModel = taskModel;
        }

        protected override void UpdateControlsCore()
        {
            base.UpdateControlsCore();
            // Assigning Text raises TextChanged when the value differs, and that event reaches
            // UpdateTaskModel.
            filePathTextBox.Text = taskModel.FileName;

            reportNameDropdown.Items.Clear();
            var initialReportNameExists = !String.IsNullOrEmpty(taskModel.ReportName);
            var matchingReportNameFound = false;
            var document = EditingContext.Application.Document;
            if (document != null)
            {
                foreach (var report in document.GetReports())
                {
                    reportNameDropdown.Items.Add(report.Name);
                    // The ordinal match is case-sensitive: a task naming "sales" does not match a
                    // report named "Sales".
                    if (string.Equals(report.Name, taskModel.ReportName, System.StringComparison.Ordinal))
                    {
                        matchingReportNameFound = true;
                    }
                }
            }
            // Create warning if the task specifies a report that cannot be found
            if (initialReportNameExists)
            {
                // Example: the document has Sales and Costs and the task names Old. The list
                // becomes Sales, Costs, Old, Old is selected, and the warning reads 'Old' is
                // missing. Keeping the missing name in the list lets the selection still show the
                // task's value.
                if (!matchingReportNameFound)
                {
                    const string reportNameMissingWarning = "'{0}' is missing";
                    this.errorProvider.SetError(reportNameDropdown, reportNameMissingWarning.Printf(taskModel.ReportName));
                    reportNameDropdown.Items.Add(taskModel.ReportName);
                }
                reportNameDropdown.SelectedItem = taskModel.ReportName;
            }
            // With no document and no task report name the list is empty, so the drop-down is
            // disabled.
            reportNameDropdown.Enabled = reportNameDropdown.Items.Count > 0;
        }

        private void BrowseButtonClick(object sender, EventArgs e)
        {
            var result = this.saveFileDialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                var fileName = this.saveFileDialog.FileName;
                this.filePathTextBox.Text = fileName;
            }
            // Runs even when the dialog is cancelled, re-saving the current path and selection.
            this.UpdateTaskModel();
        }

        private void FilePathTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateTaskModel();
        }

        private void ReportNameDropdownSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTaskModel();
        }

        private void UpdateTaskModel()
        {
            this.SaveChangesAndNotify(taskModel, (ExportReportToPdf pdfModel) =>
            {
                pdfModel.FileName = this.filePathTextBox.Text;

                var reportName = this.reportNameDropdown.SelectedItem;
                // A null selection clears the task's report name and shows the no-report error
                // instead.
                if (reportName != null)
                {
                    pdfModel.ReportName = reportName.ToString();
                    errorProvider.SetError(reportNameDropdown, null);
                }
                else
                {
                    errorProvider.SetError(this.reportNameDropdown, Resources.NoReportSelectedError);
                    pdfModel.ReportName = null;
                }
            });
            UpdateControls();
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
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(ExportReportToPdfControl));
            this.saveFileDialog = new SaveFileDialog();
            this.browseButton = new Button();
            this.label1 = new Label();
            this.filePathTextBox = new TextBox();
            this.label2 = new Label();
            this.reportNameDropdown = new ComboBox();
            this.errorProvider = new ErrorProvider(this.components);
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // saveFileDialog
            // 
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            // 
            // browseButton
            // 
            resources.ApplyResources(this.browseButton, "browseButton");
            this.browseButton.Name = "browseButton";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new EventHandler(this.BrowseButtonClick);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // filePathTextBox
            // 
            resources.ApplyResources(this.filePathTextBox, "filePathTextBox");
            this.filePathTextBox.Name = "filePathTextBox";
            this.filePathTextBox.TextChanged += new EventHandler(this.FilePathTextBoxTextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // reportNameDropdown
            // 
            this.reportNameDropdown.DropDownStyle = ComboBoxStyle.DropDownList;
            this.reportNameDropdown.FormattingEnabled = true;
            resources.ApplyResources(this.reportNameDropdown, "reportNameDropdown");
            this.reportNameDropdown.Name = "reportNameDropdown";
            this.reportNameDropdown.SelectedIndexChanged += new EventHandler(this.ReportNameDropdownSelectedIndexChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // ExportReportToPdfControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.reportNameDropdown);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.filePathTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.browseButton);
            this.Name = "ExportReportToPdfControl";
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
