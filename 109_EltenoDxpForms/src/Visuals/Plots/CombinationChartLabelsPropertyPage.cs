/*
 * Keeps this page's label controls and a combination chart's label settings in step in both
 * directions. The constructor watches selected properties on the chart, its Bars and its Lines,
 * and any change to them calls UpdateControls, which refills the controls through
 * OnUpdateControls. Each control handler writes its new value back to the chart. Handlers return
 * early while IsUpdating is set, so refilling the controls does not write back to the chart.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal partial class CombinationChartLabelsPropertyPage : PropertyPage
    {
        /// <summary>
        /// The chart this page reads from and writes to. The public constructor sets it once, after
        /// a null check.
        /// </summary>
        private CombinationChart plot;

        private CombinationChartLabelsPropertyPage()
        {
            InitializeComponent();
        }

        public CombinationChartLabelsPropertyPage(CombinationChart plot, string topicId)
            : base(topicId)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("plot", plot);
            this.plot = plot;
            InitializeComponent();

            // Changing Minimum or Maximum can clamp Value and raise ValueChanged. Doing it inside
            // this update scope keeps MaxLabelsNumericUpDown_ValueChanged from writing that
            // clamped value to the chart.
            using (BeginUpdateControls(this))
            {
                this.maxLabelsNumericUpDown.Minimum = decimal.Zero;
                this.maxLabelsNumericUpDown.Maximum = new decimal(200);
            }

            // Each trigger lists only properties this page displays. A change to any of them on
            // the chart, its Bars or its Lines calls UpdateControls.
            Trigger plotTrigger = Trigger.CreatePropertyTrigger(
                plot,
                new PropertyName[] { CombinationChart.PropertyNames.LabelVisibility, CombinationChart.PropertyNames.MaxNumberOfLabels });
            Trigger barsTrigger = Trigger.CreatePropertyTrigger(
                plot.Bars,
                new PropertyName[] { CombinationChartBarProperties.PropertyNames.LabelCompleteBar, CombinationChartBarProperties.PropertyNames.LabelOrientation });
            Trigger linesTrigger = Trigger.CreatePropertyTrigger(
                plot.Lines,
                new PropertyName[] { CombinationChartLineProperties.PropertyNames.ShowMarkerLabels });
            EventManager.AddEventHandler(new ExternalEventHandler(this.UpdateControls), new Trigger[] { plotTrigger, barsTrigger, linesTrigger });

            // Fills the controls once from the chart's current state. The triggers handle later
            // changes.
            UpdateControls();
        }

        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            this.allRadioButton.Checked = this.plot.LabelVisibility == LabelVisibility.All;
            this.markedRowsRadioButton.Checked = this.plot.LabelVisibility == LabelVisibility.Marked;
            this.noneRadioButton.Checked = this.plot.LabelVisibility == LabelVisibility.None;

            // With visibility None, the dependent controls are disabled but still show the chart's
            // stored values, so switching back shows the earlier settings.
            bool labelsVisible = this.plot.LabelVisibility != LabelVisibility.None;

            this.showLineIndividualValuesCheckBox.Enabled = labelsVisible;
            this.showLineIndividualValuesCheckBox.Checked = this.plot.Lines.ShowMarkerLabels;

            this.barsGroupBox.Enabled = labelsVisible;
            this.showBarLabelsCheckBox.Checked = this.plot.Bars.LabelCompleteBar;

            // The orientation controls need two conditions: labels visible and complete-bar labels
            // on. For example, Marked visibility with LabelCompleteBar false leaves them disabled.
            bool barLabelsEnabled = labelsVisible && this.plot.Bars.LabelCompleteBar;
            this.barLabelOrientationLabel.Enabled = barLabelsEnabled;
            this.barHorizontalLabelsButton.Enabled = barLabelsEnabled;
            this.barHorizontalLabelsButton.Checked = this.plot.Bars.LabelOrientation == LabelOrientation.Horizontal;
            this.barVerticalLabelsRadioButton.Enabled = barLabelsEnabled;
            this.barVerticalLabelsRadioButton.Checked = this.plot.Bars.LabelOrientation == LabelOrientation.Vertical;

            this.maxNumberOfLabelsLabel.Enabled = labelsVisible;
            this.maxLabelsNumericUpDown.Enabled = labelsVisible;
            // NumericUpDown.Value throws if set outside Minimum..Maximum, so MaxNumberOfLabels
            // must lie between 0 and 200, the range set in the constructor.
            this.maxLabelsNumericUpDown.Value = this.plot.MaxNumberOfLabels;
        }

        private void AllRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            this.plot.LabelVisibility = LabelVisibility.All;
        }

        private void MarkedRowsRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            this.plot.LabelVisibility = LabelVisibility.Marked;
        }

        private void NoneRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            this.plot.LabelVisibility = LabelVisibility.None;
        }

        private void ShowLineIndividualValuesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            this.plot.Lines.ShowMarkerLabels = this.showLineIndividualValuesCheckBox.Checked;
        }

        private void ShowBarLabelsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            this.plot.Bars.LabelCompleteBar = this.showBarLabelsCheckBox.Checked;
        }

        private void BarVerticalLabelsRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            this.plot.Bars.LabelOrientation = LabelOrientation.Vertical;
        }

        private void BarHorizontalLabelsButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            this.plot.Bars.LabelOrientation = LabelOrientation.Horizontal;
        }

        private void MaxLabelsNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            // The int cast drops any fractional part of the control's decimal value, so 12.7 would
            // become 12.
            this.plot.MaxNumberOfLabels = (int)this.maxLabelsNumericUpDown.Value;
        }
    }
}
