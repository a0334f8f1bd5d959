/*
 * Hosts a PDF settings editor for an ExportPdf task. The constructor takes the task and pulls its
 * settings object. UpdateControlsCore hands that object to the embedded settings control. Each
 * SettingChanged event pushes the object back into the task through SaveChangesAndNotify. The
 * settings object is the state shared between the editor and the task, and the handler is attached
 * and detached in AddEventsCore and RemoveEventsCore.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Elteno.Dxp.Automation.Tasks.Views
{
    using Elteno.Dxp.Automation.Tasks.Tasks;
    using Elteno.Dxp.Automation.Framework;
    using Elteno.Dxp.Forms.Visuals.Export.Pdf;
    using Elteno.Dxp.Application.Export.Pdf.Settings;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class ExportPdfControl : BaseTasksControl
    {
        private readonly ExportPdf taskModel;
        /// <summary>
        /// Settings object taken once from the task in the constructor; the same instance is given
        /// to the editor and later to UpdateState.
        /// </summary>
        private readonly PdfExportSettings2 uiModel;

        private IContainer components;
        private SaveFileDialog saveFileDialog1;
        private PdfExportSettingsControl pdfExportSettingsControl;

        private ExportPdfControl()
        {
            InitializeComponent();
        }

        public ExportPdfControl(ExportPdf taskModel) : this()
        {
            this.taskModel = taskModel;
            this.uiModel = taskModel.GetSettings();
        }

        protected override void UpdateControlsCore()
        {
            base.UpdateControlsCore();
            this.pdfExportSettingsControl.Initialize(this.uiModel);
            this.pdfExportSettingsControl.LoadSettings(uiModel);
        }

        protected override void AddEventsCore()
        {
            base.AddEventsCore();
            this.pdfExportSettingsControl.SettingChanged += UpdateTaskModel;
        }

        protected override void RemoveEventsCore()
        {
            base.RemoveEventsCore();
            this.pdfExportSettingsControl.SettingChanged -= UpdateTaskModel;
        }

        /// <summary>
        /// Runs on each SettingChanged; the lambda copies whatever the shared settings object holds
        /// at that moment into the task, inside SaveChangesAndNotify.
        /// </summary>
        private void UpdateTaskModel(object sender, EventArgs e)
        {
            this.SaveChangesAndNotify(taskModel, (ExportPdf pdfModel) =>
            {
                pdfModel.UpdateState(uiModel);
            });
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
            var resources = new ComponentResourceManager(typeof(ExportPdfControl));
            this.saveFileDialog1 = new SaveFileDialog();
            this.pdfExportSettingsControl = new PdfExportSettingsControl();
            this.SuspendLayout();
            // 
            // saveFileDialog1
            // 
            resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
            // 
            // pdfExportSettingsControl
            // 
            this.pdfExportSettingsControl.AsynchronMode = false;
            resources.ApplyResources(this.pdfExportSettingsControl, "pdfExportSettingsControl");
            this.pdfExportSettingsControl.Name = "pdfExportSettingsControl";
            this.pdfExportSettingsControl.ShowDestinationPath = true;
            // 
            // ExportPdfControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pdfExportSettingsControl);
            this.Name = "ExportPdfControl";
            this.ResumeLayout(false);
        }
    }
}
