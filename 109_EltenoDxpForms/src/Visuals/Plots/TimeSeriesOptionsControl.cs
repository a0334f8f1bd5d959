using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals.Plots
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class TimeSeriesOptionsControl : UserControl
    {
        private bool isUpdating;
        private Visualization plot;
        private ExternalEventManager eventManager;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox missingValuesCheckBox;
        private LabelWithDivider timeSeriesLabel;

        /// <summary>
        /// Initializes a new instance of the TimeSeriesOptionsControl class.
        /// </summary>
        public TimeSeriesOptionsControl()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Initializes the plot to what context the control shall work.
        /// </summary>
        /// <param name="visualization">The visualization the control should operate on.</param>
        public void Initialize(Visualization visualization)
        {
            this.plot = visualization;

            this.eventManager = new ExternalEventManager();
            this.eventManager.AddEventHandler(this.UpdateControls,
                                              Trigger.CreatePropertyTrigger(this.plot, Visualization.PropertyNames.FillTimeSeriesGaps, Visualization.PropertyNames.DataConfiguration));

            this.UpdateControls();
        }

        /// <summary>
        /// Overrides the base function Dispose.
        /// Dispose event handler.
        /// </summary>
        /// <param name="disposing">If disposing the object or not</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                    this.components = null;
                }

                if (this.eventManager != null)
                {
                    this.eventManager.Dispose();
                    this.eventManager = null;
                }
            }

            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Updates the controls.
        /// </summary>
        private void UpdateControls()
        {
            // UpdateControls is re-entered from the checkbox handler's transaction and from the
            // property trigger; the flag stops the nested calls.
            if (this.isUpdating)
            {
                return;
            }

            this.isUpdating = true;

            bool isChecked = this.plot.FillTimeSeriesGaps;

            // Don't disable the checkbox if settings have been made that conflict with the current intent of the checkbox as doing so results in
            // the message 'Fill missing values' coming up when the checkbox is clicked. This situation can occur if the user unchecks the checkbox
            // and then changes the type of x-axis, for example.
            Enabled = PlotDataModel.WillAttemptToFillTimeSeriesGaps(this.plot.DataConfiguration) || isChecked;

            this.missingValuesCheckBox.Checked = isChecked;
            // An unavailable or external data table disables the checkbox, but a checked box stays
            // enabled so the user can still turn gap filling off.
            this.missingValuesCheckBox.Enabled = ((this.plot.Data.DataTableReference != null) && this.plot.Data.DataTableReference.IsExternal == false) || isChecked;

            this.isUpdating = false;
        }

        private void MissingValuesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
            {
                return;
            }

            // The property change and the control refresh run in one transaction, so the trigger's
            // refresh and this one act as a single undoable step.
            this.plot.Transactions.ExecuteTransaction
            (
                delegate
                {
                    this.plot.FillTimeSeriesGaps = this.missingValuesCheckBox.Checked;
                    this.UpdateControls();
                }
            );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeSeriesOptionsControl));
            this.missingValuesCheckBox = new System.Windows.Forms.CheckBox();
            this.timeSeriesLabel = new LabelWithDivider();
            this.SuspendLayout();
            // 
            // missingValuesCheckBox
            // 
            resources.ApplyResources(this.missingValuesCheckBox, "missingValuesCheckBox");
            this.missingValuesCheckBox.Name = "missingValuesCheckBox";
            this.missingValuesCheckBox.UseVisualStyleBackColor = true;
            this.missingValuesCheckBox.CheckedChanged += new System.EventHandler(this.MissingValuesCheckBox_CheckedChanged);
            // 
            // timeSeriesLabel
            // 
            resources.ApplyResources(this.timeSeriesLabel, "timeSeriesLabel");
            this.timeSeriesLabel.Name = "timeSeriesLabel";
            // 
            // TimeSeriesOptionsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.missingValuesCheckBox);
            this.Controls.Add(this.timeSeriesLabel);
            this.Name = "TimeSeriesOptionsControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
