/*
 * Edits the per-dock scale settings (gridlines, reversed direction and log10 transform) and opens
 * a dialog for the axis range. `Initialize` must run first: it stores the axis, dock and range
 * callback, and subscribes `UpdateControls` to property changes on the axis and its scale.
 * Checkbox handlers write this dock's value back to the model. The `isUpdating` flag suppresses
 * those writes while `UpdateControls` copies model values into the checkboxes.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal partial class ScalePropertiesControl : UserControl
    {
        private ScaleAxis axis;
        private ExternalEventManager eventManager;
        /// <summary>
        /// True only while `UpdateControls` runs. The `CheckedChanged` handlers return early during
        /// that time, so refreshing the UI does not write back into the model.
        /// </summary>
        private bool isUpdating;
        private ScaleDock scaleDock;
        /// <summary>
        /// Passed unchanged to `ScaleRangeDialog`; it maps a category key to an axis range.
        /// </summary>
        private Func<CategoryKey, AxisRange> axisRangeComputer;

        public ScalePropertiesControl()
        {
            this.InitializeComponent();
        }

        public void Initialize(ScaleAxis scaleAxis, ScaleDock dock, Func<CategoryKey, AxisRange> axisRangeComputer)
        {
            this.scaleDock = dock;
            this.axis = scaleAxis;
            this.axisRangeComputer = axisRangeComputer;

            this.axisScaleLabelsControl.Init(this.axis.Scale, new CategoryKey(dock));

            this.eventManager = new ExternalEventManager();

            // A change to transform type, reversal, gridlines or label visibility re-runs
            // `UpdateControls`. The subscription belongs to `eventManager`, which is disposed in
            // `Dispose`.
            this.eventManager.AddEventHandler(
                this.UpdateControls,
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(this.axis, ScaleAxisBase.PropertyNames.TransformType, ScaleAxisBase.PropertyNames.Reversed),
                    Trigger.CreatePropertyTrigger(
                        this.axis.Scale,
                        ScaleBase.PropertyNames.ShowGridlines,
                        ScaleBase.PropertyNames.ShowLabels)));

            // Log scale can be toggled only when the configuration supports transformations.
            // `UpdateControls` still sets the checkbox to the current state either way.
            this.logScaleCheckBox.Enabled = this.axis.Configuration.SupportsTransformations;
            this.UpdateControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
                if (this.eventManager != null)
                {
                    this.eventManager.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void DisplayGridlinesCheckedChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
            {
                return;
            }
            // Gridlines are set directly through `SetShowGridlines`, not inside
            // `ExecuteTransaction` like the other two settings.
            this.axis.Scale.SetShowGridlines(new CategoryKey(this.scaleDock), this.displayGridlines.Checked);
        }

        private void LogScaleCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
            {
                return;
            }
            this.axis.Scale.Transactions.ExecuteTransaction(()=>
                                                    {
                // Checked maps to `Log10` and unchecked to `None`, so unchecking replaces any
                // other transform type on this dock.
                this.axis.IndexedTransformType[this.scaleDock] = this.logScaleCheckBox.Checked
                                                                     ? AxisTransformType.Log10
                                                                     : AxisTransformType.None;
            return;
            });
        }

        private void ReverseCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (this.isUpdating)
            {
                return;
            }

            this.axis.Scale.Transactions.ExecuteTransaction(()=>
            {
                this.axis.IndexedReversed[this.scaleDock] = this.reverseCheckBox.Checked;
                return;
            });
        }

        private void ScaleRangeButtonClick(object sender, EventArgs e)
        {
            // Edits made in the range dialog are committed as one aggregated transaction, and only
            // when the dialog returns OK.
            using (var transactionHandle = this.axis.BeginAggregatedTransaction("Edit Range"))
            using (var rangeDialog = new ScaleRangeDialog(this.axis, new CategoryKey(this.scaleDock), this.axisRangeComputer))
            {
                if (rangeDialog.ShowDialog(this) == DialogResult.OK)
                {
                    transactionHandle.Commit();
                }
            }
        }

        private void UpdateControls()
        {
            this.isUpdating = true;

            try
            {
                this.displayGridlines.Checked = this.axis.Scale.IndexedShowGridlines[this.scaleDock];
                // The gridlines checkbox is disabled while labels for this dock are hidden, yet it
                // still shows the stored gridline value.
                this.displayGridlines.Enabled = this.axis.Scale.IndexedShowLabels[this.scaleDock];

                this.reverseCheckBox.Checked = this.axis.IndexedReversed[this.scaleDock];

                this.logScaleCheckBox.Checked = this.axis.IndexedTransformType[this.scaleDock] == AxisTransformType.Log10;
            }
            finally
            {
                // The flag is reset in `finally`, so an exception while reading the model does not
                // leave the handlers muted.
                this.isUpdating = false;
            }
        }
    }
}
