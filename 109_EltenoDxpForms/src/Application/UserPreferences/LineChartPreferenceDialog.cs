/*
 * Shows a line chart's preference values in editable controls and copies them back to the
 * preferences object. The public constructor validates the preferences and loads them with
 * UpdateUi. The Validated event then calls Save, and Reset restores the defaults and reloads the
 * controls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    /// <summary>
    /// User-dialog for line charts.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DesignTimeVisible(false)]
    internal partial class LineChartPreferenceDialog : UserControl, IPreferenceDialog
    {
        /// <summary>
        /// Read by UpdateUi and written by Save, so it must be set before either runs.
        /// </summary>
        private LineChartPreferences preferences;
        private string helpTopicId = "309007";

        private LineChartPreferenceDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Creates a new LineChartPreferenceDialog.
        /// </summary>
        /// <param name="preferences">the user preferences</param>
        public LineChartPreferenceDialog(LineChartPreferences preferences)
            : this()
        {
            // UpdateUi dereferences preferences, so a null argument is rejected here, before the
            // controls are loaded.
            Robustness.ValidateArgumentNotNull("preferences", preferences);

            this.preferences = preferences;
            this.UpdateUi();
        }

        private void UpdateUi()
        {
            this.legendVisibleCheckBox.Checked = preferences.LegendVisible;
            // The designer limits this control to 1..10; a stored width outside that range makes
            // Value throw ArgumentOutOfRangeException.
            this.lineWidthNumericUpDown.Value = preferences.LineWidth;
            this.showMarkersCheckBox.Checked = preferences.ShowMarkers;
            // TrackBar.Value throws outside the designer range of 1..100, so a stored size of 0 or
            // 150 would fail here.
            this.markerSizeTrackBar.Value = preferences.MarkerSize;
            this.breakOnEmptyCheckBox.Checked = preferences.BreakLinesOnEmptyValues;
            this.includeYaxisOriginCheckBox.Checked = preferences.IncludeYaxisOrigin;
            this.useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
            this.defaultTitleTextBox.Text = preferences.DefaultTitle;
        }

        private void Save()
        {
            this.preferences.LegendVisible = this.legendVisibleCheckBox.Checked;
            // The decimal value is cast to int to fit the preference.
            this.preferences.LineWidth = (int)this.lineWidthNumericUpDown.Value;
            this.preferences.ShowMarkers = this.showMarkersCheckBox.Checked;
            this.preferences.MarkerSize = markerSizeTrackBar.Value;
            this.preferences.BreakLinesOnEmptyValues = this.breakOnEmptyCheckBox.Checked;
            this.preferences.IncludeYaxisOrigin = this.includeYaxisOriginCheckBox.Checked;
            this.preferences.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
            this.preferences.DefaultTitle = this.defaultTitleTextBox.Text;

        }

        /// <summary>
        /// Edits reach the preferences object only when the control passes validation.
        /// </summary>
        private void LineChartPreferenceDialog_Validated(object sender, EventArgs e)
        {
            this.Save();
        }

        // See PreferenceDialog.cs, IPreferenceDialog interface
        /// <summary>
        /// Resets the dialog to the default values.
        /// </summary>
        public void Reset()
        {
            // Order matters here: the defaults are restored in the preferences object first, so
            // UpdateUi shows the default values.
            this.preferences.Reset();
            this.UpdateUi();
        }

        // See PreferenceDialog.cs, IPreferenceDialog interface

        /// <summary>
        /// Gets the help topic id
        /// </summary>
        public string HelpTopicId
        {
            get { return helpTopicId; }
        }

    }
}
