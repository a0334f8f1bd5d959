/*
 * Edits a CombinationChartPreferences object through a user control. The public constructor sets
 * the control ranges and then calls UpdateUi to copy the stored values into the controls. Save
 * copies them back when the Validated event fires. Reset restores the defaults and refreshes the
 * controls.
 */
namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    using Elteno.Dxp.Application.UserPreferences;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// A UserControl to use for visualizing and updating the preferences for the CombinationChart.
    /// </summary>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal partial class CombinationChartPreferenceDialog : UserControl, IPreferenceDialog
    {
        /// <summary>
        /// Assigned once by the public constructor, after a null check.
        /// </summary>
        private CombinationChartPreferences preferences;

        /// <summary>
        /// Initializes a new instance of the <see cref="CombinationChartPreferenceDialog"/> class. 
        /// </summary>
        /// <param name="preferences">The preferences to use in the dialog.</param>
        public CombinationChartPreferenceDialog(CombinationChartPreferences preferences)
            : this()
        {
            Robustness.ValidateArgumentNotNull("preferences", preferences);

            this.preferences = preferences;

            // The ranges must be set before UpdateUi, because track bars default to 0 to 10 and
            // NumericUpDown to 0 to 100, and an out-of-range Value throws. For example, a stored
            // bar width of 60 would fail under the track bar's default maximum.
            this.barWidthTrackBar.SetRange(0, 100);

            this.lineWidthControl.Minimum = 1;
            this.lineWidthControl.Maximum = 10;

            this.lineMarkerSizeTrackBar.SetRange(1, 100);

            this.UpdateUi();
        }
        #region Constructors

        private string helpTopicId = "309026";

        /// <summary>
        /// Private constructor required by the Designer. Please use the CombinationChartPreferenceDialog(CombinationChartPreferences) constructor.
        /// </summary>
        private CombinationChartPreferenceDialog()
        {
            this.InitializeComponent();
        }
        #endregion

        #region IPreferenceDialog Members

        public string HelpTopicId
        {
            get
            {
                return this.helpTopicId;
            }
        }

        public void Reset()
        {
            this.preferences.Reset();
            this.UpdateUi();
        }

        #endregion

        private void UpdateUi()
        {
            this.legendVisibleCheckBox.Checked = this.preferences.LegendVisible;

            // If the stored type is neither Bar nor Line, both series-type buttons are left
            // unchecked.
            this.seriesTypeBarRadioButton.Checked = (this.preferences.DefaultSeriesType == CombinationChartSeriesType.Bar);
            this.seriesTypeLineRadioButton.Checked = (this.preferences.DefaultSeriesType == CombinationChartSeriesType.Line);

            this.defaultTitleTextBox.Text = this.preferences.DefaultTitle;

            this.barWidthTrackBar.Value = this.preferences.BarWidth;

            // The orientation buttons sit in labelOrientationPanel, which keeps them a separate
            // group from the series-type buttons.
            this.horizontalLabelOrientation.Checked = (this.preferences.LabelOrientation == LabelOrientation.Horizontal);
            this.verticalLabelOrientation.Checked = (this.preferences.LabelOrientation == LabelOrientation.Vertical);

            this.lineWidthControl.Value = this.preferences.LineWidth;
            this.showLineMarkersCheckBox.Checked = this.preferences.ShowLineMarkers;
            this.lineMarkerSizeTrackBar.Value = this.preferences.LineMarkerSize;
            this.breakLinesOnEmptyCheckBox.Checked = this.preferences.BreakLinesOnEmptyValues;

            this.useSeparateColorForMarkedItems.Checked = this.preferences.UseSeparateColorForMarkedItems;
        }

        private void Save()
        {
            this.preferences.LegendVisible = this.legendVisibleCheckBox.Checked;

            // When neither button is checked, the series type falls back to Line, and the
            // orientation likewise falls back to Vertical.
            this.preferences.DefaultSeriesType = this.seriesTypeBarRadioButton.Checked ? CombinationChartSeriesType.Bar : CombinationChartSeriesType.Line;
            this.preferences.DefaultTitle = this.defaultTitleTextBox.Text;

            this.preferences.BarWidth = this.barWidthTrackBar.Value;

            this.preferences.LabelOrientation = this.horizontalLabelOrientation.Checked ? LabelOrientation.Horizontal : LabelOrientation.Vertical;

            // The cast truncates the control's decimal value, which is limited to 1 to 10 by the
            // constructor.
            this.preferences.LineWidth = (int)this.lineWidthControl.Value;
            this.preferences.ShowLineMarkers = showLineMarkersCheckBox.Checked;
            this.preferences.LineMarkerSize = this.lineMarkerSizeTrackBar.Value;
            this.preferences.BreakLinesOnEmptyValues = this.breakLinesOnEmptyCheckBox.Checked;

            this.preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
        }

        private void CombinationChartPreferenceDialog_Validated(object sender, System.EventArgs e)
        {
            // Nothing is written to preferences until this event fires.
            this.Save();
        }
    }
}
