using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// An x-scale property page for the box plot visual.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DesignTimeVisible(false)]
    internal partial class BoxPlotXScalePropertyPage : PropertyPage
    {
        /// <summary>
        /// Default (designer) constructor.
        /// </summary>
        private BoxPlotXScalePropertyPage() => InitializeComponent();

        /// <summary>
        /// The scale axis to edit.
        /// </summary>
        private ScaleAxis axis;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoxPlotXScalePropertyPage"/> class.
        /// </summary>
        /// <param name="boxPlot">The visual that the <paramref name="axisTitle"/> scale belongs to.</param>
        /// <param name="axisTitle">The axis title, for example "X-axis for first plot".</param>
        /// <param name="topicId">The help topic's unique identifier</param>
        /// <exception cref="ArgumentNullException"><paramref name="boxPlot"/> is <see langword="null"/>.</exception>
        public BoxPlotXScalePropertyPage(BoxPlot boxPlot, string axisTitle, string topicId) : base(topicId)
        {
            // Validated before boxPlot.XAxis is read below, so a null argument raises
            // ArgumentNullException rather than NullReferenceException.
            Robustness.ValidateArgumentNotNull("boxPlot", boxPlot);

            axis = boxPlot.XAxis;

            InitializeComponent();

            // Assigned after InitializeComponent so it overrides whatever value the designer
            // resources applied.
            axisTrayControl.AutoSize = false;
            axisTrayControl.Init(axis);
            columnsLabel.Text = axisTitle;

            // Re-runs UpdateControls whenever one of the listed axis properties changes, so the
            // page follows edits made elsewhere.
            EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(axis, Axis.PropertyNames.PlotExpression, Axis.PropertyNames.AxisMode, Axis.PropertyNames.Column, ScaleAxisBase.PropertyNames.ManualZoom, ScaleAxisBase.PropertyNames.IncludeZeroInAutoZoom));
            // Initial fill; until a listed property changes, the controls would otherwise keep
            // their designer defaults.
            UpdateControls();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // Drops the axis reference so the disposed page no longer holds the axis.
                axis = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates all controls.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            
            // Re-evaluated on every update, because the axis mode or column may have changed since
            // the last one.
            settingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(axis);

            reverseCheckBox.Checked = axis.Reversed;
            showZoomSlider.Checked = axis.ManualZoom;
        }

        /// <summary>
        /// Handles the Reverse scale check box's changed event.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event arguments.</param>
        private void reverseCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Ignores changes raised while the page refreshes its own check boxes, so a refresh
            // does not write back to the axis.
            if (IsUpdating)
            {
                return;
            }

            axis.Reversed = reverseCheckBox.Checked;
        }

        /// <summary>
        /// Handles the Settings button's click event.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event arguments.</param>
        private void settingsButton_Click(object sender, EventArgs e)
        {
            AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(axis);
            dialog.ShowDialog(this);
        }

        /// <summary>
        /// Handles the show scale slider check box's checked changed event.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event arguments.</param>
        private void showZoomSlider_CheckedChanged(object sender, EventArgs e)
        {
            // The ManualZoom change runs inside a transaction on the scale's document node, while
            // Reversed is set directly.
            if (IsUpdating)
            {
                return;
            }

            ((DocumentNode)axis.Scale).Transactions.ExecuteTransaction(delegate { axis.ManualZoom = showZoomSlider.Checked; });
        }
    }
}
