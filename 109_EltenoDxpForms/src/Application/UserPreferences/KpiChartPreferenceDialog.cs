/*
 * Shows a KPI chart's preference values in editable controls and writes them back to the
 * preferences object. The public constructor loads the controls through UpdateUi; the control's
 * Validated event calls Save to copy the edits back. The newRowPerKpi check box turns the title
 * check box and the spacing controls on or off, both on load and when the user toggles it.
 */
using System;
using System.ComponentModel;

using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    /// <summary>
    /// Settings for a KPI Chart.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [DesignTimeVisible(false)]
    internal partial class KpiChartPreferenceDialog : System.Windows.Forms.UserControl, IPreferenceDialog
    {
        /// <summary>
        /// Shared state for the dialog: UpdateUi reads every value shown from it, and Save writes
        /// every value back to it.
        /// </summary>
        private readonly KpiChartPreferences preferences;

        /// <summary>
        /// Creates a new KpiChartPreferenceDialog.
        /// </summary>
        /// <param name="preferences">the user preferences</param>
        public KpiChartPreferenceDialog(KpiChartPreferences preferences)
            : this()
        {
            Robustness.ValidateArgumentNotNull("preferences", preferences);

            this.preferences = preferences;

            // These ranges must be set before UpdateUi, because NumericUpDown.Value throws
            // ArgumentOutOfRangeException outside Minimum..Maximum. For example, a stored width of
            // 50 would fail against the designer's 100..1000 range but fits 10..9999.
            this.preferedTileWidthNumericUpDown.Minimum = new decimal(10);
            this.preferedTileWidthNumericUpDown.Maximum = new decimal(9999);

            this.spacing.Minimum = 0;
            this.spacing.Maximum = 100;

            this.UpdateUi();
        }

        /// <summary>
        /// Returned unchanged through HelpTopicId.
        /// </summary>
        private string helpTopicId = "309039";
        // See PreferenceDialog.cs, IPreferenceDialog interface
        /// <summary>
        /// Gets the help topic id
        /// </summary>
        public string HelpTopicId
        {
            get { return helpTopicId;}
        }

        /// <summary>
        /// Builds the controls only; the public constructor then adds the preferences object and
        /// loads the values.
        /// </summary>
        private KpiChartPreferenceDialog()
        {
            this.InitializeComponent();

            this.preferedTileWidthNumericUpDown.Minimum = new decimal(10);
            this.preferedTileWidthNumericUpDown.Maximum = new decimal(9999);

            this.spacing.Minimum = 0;
            this.spacing.Maximum = 100;
        }

        // See PreferenceDialog.cs, IPreferenceDialog interface
        /// <summary>
        /// Resets the dialog to the default values.
        /// </summary>
        public void Reset()
        {
            // Reset first restores the defaults in the preferences object, then reloads the
            // controls. Nothing is written back until Validated fires.
            this.preferences.Reset();
            this.UpdateUi();
        }

        private void UpdateUi()
        {
            this.defaultTitleTextBox.Text = this.preferences.DefaultTitle;
            this.useSeparateColorForMarkedItems.Checked = this.preferences.UseSeparateColorForMarkedItems;
            this.preferedTileWidthNumericUpDown.Value = this.preferences.PreferredTileWidth;

            this.showSparkline.Checked = this.preferences.ShowSparkline;
            this.includeOrigin.Checked = this.preferences.IncludeOrigin;
            this.showSparklineScale.Checked = this.preferences.ShowSparklineScale;

            // If this changes Checked, the CheckedChanged handler fires and sets the same Enabled
            // states that the lines below set.
            this.newRowPerKpi.Checked = this.preferences.NewRowPerKpi;
            this.showTitle.Checked = this.preferences.ShowTitles;
            // Showing titles and extra spacing only apply when each KPI gets its own row, so these
            // controls follow that setting.
            this.showTitle.Enabled = this.preferences.NewRowPerKpi;

            this.spacing.Value = this.preferences.AdditionalSpacingBetweeenKpis;
            this.spacing.Enabled = this.preferences.NewRowPerKpi;
            this.spacingLabel.Enabled = this.preferences.NewRowPerKpi;
        }

        private void Save()
        {
            this.preferences.DefaultTitle = this.defaultTitleTextBox.Text;
            this.preferences.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
            // NumericUpDown holds a decimal, and the cast drops any fraction to fit the int
            // preference.
            this.preferences.PreferredTileWidth = (int)this.preferedTileWidthNumericUpDown.Value;

            this.preferences.ShowSparkline = this.showSparkline.Checked;
            this.preferences.IncludeOrigin = this.includeOrigin.Checked;
            this.preferences.ShowSparklineScale = this.showSparklineScale.Checked;

            this.preferences.NewRowPerKpi = this.newRowPerKpi.Checked;
            this.preferences.ShowTitles = this.showTitle.Checked;
            this.preferences.AdditionalSpacingBetweeenKpis = (int)this.spacing.Value;
        }

        /// <summary>
        /// Validated is the only path that commits the edits to the preferences object.
        /// </summary>
        private void KpiChartPreferenceDialogValidated(object sender, EventArgs e)
        {
            this.Save();
        }

        /// <summary>
        /// Keeps the dependent controls usable only while newRowPerKpi is checked.
        /// </summary>
        private void NewRowPerKpi_CheckedChanged(object sender, EventArgs e)
        {
            this.showTitle.Enabled = this.newRowPerKpi.Checked;
            this.spacing.Enabled = this.newRowPerKpi.Checked;
            this.spacingLabel.Enabled = this.newRowPerKpi.Checked;
        }
    }
}
