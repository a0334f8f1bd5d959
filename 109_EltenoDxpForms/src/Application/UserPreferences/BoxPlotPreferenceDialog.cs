/*
 * Edits a BoxPlotPreferences object through a user control. The public constructor stores the
 * object, and UpdateUi copies its values into the controls. Save copies them back when the
 * control's Validated event fires. Toggling comparison circles and picking an alpha level write to
 * the preferences at once. The reference-point and statistics-table buttons open property dialogs
 * whose results replace the stored values only on OK.
 */
namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Forms.Properties;
    using Elteno.Dxp.Application.UserPreferences;
    using Elteno.Dxp.Forms.Visuals.Plots;

    /// <summary>
    /// A UserControl to use for visualizing and updating the preferences for the BoxPlot.
    /// </summary>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal partial class BoxPlotPreferenceDialog : UserControl, IPreferenceDialog
    {
        /// <summary>
        /// Assigned only by the public constructor, after a null check, and shared by every handler
        /// below.
        /// </summary>
        private BoxPlotPreferences preferences;

        #region Constructors

        /// <summary>
        /// Private constructor required by the Designer. Please use the BoxPlotPreferenceDialog(BoxPlotPreferences) constructor.
        /// </summary>
        private BoxPlotPreferenceDialog()
        {
            InitializeComponent();
            //Setup Items in combobox for alpha levels.
            double[] availableAlphaLevels = new double[] {
                0.01d, 0.05d, 0.1d
            };
            for (int i = 0; i < availableAlphaLevels.Length; i++) {
                AlphaLevelComboBox.Items.Add(availableAlphaLevels[i]);
            }
            // The text entry must stay last, because the SelectedAlphaLevel getter treats the last
            // index as a request for a custom level and casts every other entry to double.
            AlphaLevelComboBox.Items.Add(Resources.BoxPlotAlphaLevelOther);

            //Set Default to first value.
            AlphaLevelComboBox.SelectedIndex = 0;
        }
        #endregion


        /// <summary>
        /// Runs the designer setup and fills the alpha-level list through this() before preferences
        /// is assigned.
        /// </summary>
        public BoxPlotPreferenceDialog(
            BoxPlotPreferences preferences)
            : this()
        {
            Robustness.ValidateArgumentNotNull("preferences", preferences);

            this.preferences = preferences;

            this.UpdateUi();
        }

        /// <summary>
        /// Updates the ui with the data from the current preferences.
        /// </summary>
        private void UpdateUi()
        {
            // Setting these controls raises their change events, which write the same values back.
            // The checkbox is set before SelectedAlphaLevel so that the index handler sees the
            // stored circles setting.
            this.ShowGridlines.Checked = this.preferences.ShowGridlines;
            // Both track bars span 0 to 100, and a value outside that range makes the Value setter
            // throw. Converting a fractional width rounds halves to even, so 50.5 becomes 50.
            this.widthTrackBarBox.Value = Convert.ToInt32(this.preferences.BoxWidth);
            this.legendVisibleCheckBox.Checked = this.preferences.LegendVisible;
            this.markerSizeTrackBar.Value = Convert.ToInt32(this.preferences.MarkerSize);
            this.showConfidenceIntervalCheckBox.Checked = this.preferences.Show95ConfidenceInterval;
            this.showDistributionCheckBox.Checked = this.preferences.ShowDistribution;
            this.ShowComparisonCirclescheckBox.Checked = this.preferences.ShowComparisonCircles;
            // A level that is not already listed is inserted at the front. For example, 0.02 gives
            // the items 0.02, 0.01, 0.05, 0.1 and the custom entry, with 0.02 selected.
            SelectedAlphaLevel = this.preferences.AlphaLevel;
            // This is needed because CheckedChanged does not fire when Checked is assigned its
            // current value, which would leave the combo box's Enabled state out of step.
            this.AlphaLevelComboBox.Enabled = this.preferences.ShowComparisonCircles;
            this.useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
            this.defaultTitleTextBox.Text = this.preferences.DefaultTitle;
        }

        /// <summary>
        /// Saves the preferences in this dialog to the properties.
        /// </summary>
        private void Save()
        {
            this.preferences.ShowGridlines = this.ShowGridlines.Checked;
            this.preferences.BoxWidth = Convert.ToSingle(this.widthTrackBarBox.Value);
            this.preferences.LegendVisible = this.legendVisibleCheckBox.Checked;
            this.preferences.MarkerSize = Convert.ToSingle(this.markerSizeTrackBar.Value);
            this.preferences.Show95ConfidenceInterval = this.showConfidenceIntervalCheckBox.Checked;
            this.preferences.ShowDistribution = this.showDistributionCheckBox.Checked;
            this.preferences.ShowComparisonCircles = this.ShowComparisonCirclescheckBox.Checked;
            // This is -1 if the custom-level entry is still selected.
            this.preferences.AlphaLevel = SelectedAlphaLevel;
            this.preferences.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
            this.preferences.DefaultTitle = this.defaultTitleTextBox.Text;
        }

        /// <summary>
        /// Gets/Sets the selected alphaLevel shown in the combobox.
        /// If another value is needed it is inserted as first item in the list.
        /// </summary>
        private double SelectedAlphaLevel
        {
            set
            {
                // Contains compares boxed doubles by value, so an exact 0.05 reuses its entry. Any
                // other level adds an entry at index 0 that stays in the list. Moving the
                // selection raises SelectedIndexChanged.
                if (AlphaLevelComboBox.Items.Contains(value)) {
                    AlphaLevelComboBox.SelectedItem = value;
                } else {
                    AlphaLevelComboBox.Items.Insert(0, value);
                    AlphaLevelComboBox.SelectedIndex = 0;
                }
            }
            get
            {
                //If last value, means that Alpha Level has to be changed through dialog.
                if (AlphaLevelComboBox.SelectedIndex == AlphaLevelComboBox.Items.Count - 1) {
                    // The index handler treats -1 as the cue to open AlphaLevelDialog.
                    return -1;
                }
                return (double)AlphaLevelComboBox.SelectedItem;
            }
        }

        #region IPreferenceDialog Members
        private void BoxPlotPreferenceDialog_Validated(object sender, EventArgs e)
        {
            // Edits reach preferences here, apart from the values that the handlers below store
            // directly.
            this.Save();
        }

        public void Reset()
        {
            this.preferences.Reset();
            this.UpdateUi();
        }

        private string helpTopicId = "309012";

        public string HelpTopicId
        {
            get
            {
                return this.helpTopicId;
            }
        }
        #endregion

        /// <summary>
        /// Builds one PreferencePointAdapter per stored reference point for the property page to
        /// edit.
        /// </summary>
        private void referencePointsButton_Click(object sender, EventArgs e)
        {
            IList<ReferencePointAdapter> referencePointSettings = new List<ReferencePointAdapter>();
            foreach (BoxPlotPointPreference item in this.preferences.ReferencePoints) {
                referencePointSettings.Add(new PreferencePointAdapter(new BoxPlotPointPreference(item)));
            }

            string helpTopicId = "309014";
            PropertyDialog propertyDialog = new PropertyDialog(
                    new BoxPlotReferencePointPropertyPage(
                        referencePointSettings, helpTopicId), helpTopicId) {
                            Text = Resources.ReferencePointsPropertyDialogTitle
                        };

            // On OK, each adapter becomes a new BoxPlotPointPreference, and the list replaces
            // ReferencePoints as a whole. On cancel, preferences is untouched.
            if (propertyDialog.ShowDialog(this) == DialogResult.OK) {
                // Get Result in preferences format.
                IList<BoxPlotPointPreference> resultPrefCollection = new List<BoxPlotPointPreference>();
                foreach (ReferencePointAdapter item in referencePointSettings) {
                    BoxPlotPointPreference preferenceItem = new BoxPlotPointPreference(item.MethodName, item.Visible, item.Color, item.LineStyle, MarkerTypeConvert.ToPreferenceMarkerType(item.MarkerType), item.ShowAsLine);
                    resultPrefCollection.Add(preferenceItem);
                }
                // Save it
                this.preferences.ReferencePoints = resultPrefCollection;
            }
        }

        private void statisticsTableButton_Click(object sender, EventArgs e)
        {
            String sortMeasureExactName = BoxPlotPointPreference.GetExactMethodName(BoxPlot.AvailableAggregationMethods, this.preferences.SortMeasure);
            // We fix a not set sort measure, if it is not found use empty string to get the same behaviour as when exiting the dialog
            if (sortMeasureExactName == null) {
                sortMeasureExactName = String.Empty;
            }
            // The adapter carries the sort order, the sort measure and these exact names into
            // BoxPlotTablePropertyPage.
            IList<String> measureExactNames = BoxPlotPointPreference.GetExactMethodList(this.preferences.Measures);
            PreferenceTablePropertyPageAdapter propertyPageAdapter = new PreferenceTablePropertyPageAdapter(
                this.preferences.SortOrder, sortMeasureExactName, measureExactNames);

            String helpTopicId = "309015";
            PropertyDialog propertyDialog = new PropertyDialog(
                        new BoxPlotTablePropertyPage(
                            propertyPageAdapter, helpTopicId), helpTopicId) {
                                Text = Resources.StatisticsTablePropertyDialogTitle
                            };
            // Only OK overwrites the three stored table settings.
            if (propertyDialog.ShowDialog(this) == DialogResult.OK) {
                // Save it
                this.preferences.SortOrder = propertyPageAdapter.SortMode;
                this.preferences.SortMeasure = propertyPageAdapter.SortMeasure;
                this.preferences.Measures = propertyPageAdapter.Measures;
            }
        }

        private void ShowComparisonCirclescheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Disabling the combo box while circles are off means an alpha level can only be
            // picked when it applies.
            this.preferences.ShowComparisonCircles = this.ShowComparisonCirclescheckBox.Checked;
            this.AlphaLevelComboBox.Enabled = this.ShowComparisonCirclescheckBox.Checked;
        }

        private void AlphaLevelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The private constructor's initial selection passes through here before preferences
            // is assigned, so this check must come first.
            if (this.ShowComparisonCirclescheckBox.Checked) {
                // Check if anything else needed.
                if (SelectedAlphaLevel != -1) {
                    this.preferences.AlphaLevel = this.SelectedAlphaLevel;
                } else {
                    // Display a dialog to let the user enter a custom alpha level.
                    AlphaLevelDialog alphaLevelForm = new AlphaLevelDialog(this.preferences.AlphaLevel);

                    // The dialog starts from the stored level. On cancel, that level is reselected
                    // so the custom entry does not stay selected.
                    if (alphaLevelForm.ShowDialog(this) == DialogResult.OK) {
                        // User clicked OK
                        this.SelectedAlphaLevel = alphaLevelForm.AlphaLevel;
                        this.preferences.AlphaLevel = alphaLevelForm.AlphaLevel;
                    } else {
                        // User cancelled or clicked X
                        this.SelectedAlphaLevel = this.preferences.AlphaLevel;
                    }
                }
            }
        }
    }
}
