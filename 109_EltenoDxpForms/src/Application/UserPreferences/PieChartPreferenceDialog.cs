/*
 * Binds a PieChartPreferences object to a WinForms panel covering legend, sector labels,
 * percentage threshold and decimals, marked-item colouring and a default title. The public
 * constructor chains to the private one so the controls exist before UpdateUi copies the
 * preferences into them. After that, the object is written only when the Validated event runs
 * Save. Reset reverts the object and then reloads the controls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    /// <summary>
    /// Preferences dialog for pie charts
    /// </summary>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal class PieChartPreferenceDialog : UserControl, IPreferenceDialog
    {
        private Elteno.Dxp.Application.UserPreferences.PieChartPreferences preferences;
        private IContainer components;
        private CheckBox pieSectorCategoryCheckBox;
        private CheckBox pieSectorValueCheckBox;
        private CheckBox pieSectorPercentageCheckBox;
        private NumericUpDown pieDecimalsControl;
        private Label label3;
        private NumericUpDown pieThresholdControl;
        private Label label2;
        private CheckBox legendVisibleCheckBox;
        private LabelWithDivider labelDivider;
        private CheckBox useSeparateColorForMarkedItems;
        private TextBox defaultTitleTextBox;
        private Label defaultTitleLabel;
        private string helpTopicId = "309009";
        
        /// <summary>
        /// Used only via this() from the public constructor; without it the control fields would
        /// still be null when UpdateUi runs.
        /// </summary>
        private PieChartPreferenceDialog()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="preferences">The user preferences</param>
        public PieChartPreferenceDialog(Elteno.Dxp.Application.UserPreferences.PieChartPreferences preferences) : this()
        {
            // The null check precedes the field assignment, so no later method sees a null
            // preferences object.
            Robustness.ValidateArgumentNotNull("preferences", preferences);

            this.preferences = preferences;
            UpdateUi();
        }

        private void UpdateUi()
        {
            this.legendVisibleCheckBox.Checked = this.preferences.LegendVisible;
            this.pieSectorValueCheckBox.Checked = this.preferences.PieSectorValueLabel;
            this.pieSectorCategoryCheckBox.Checked = this.preferences.PieSectorCategoryLabel;
            this.pieSectorPercentageCheckBox.Checked = this.preferences.PieSectorPercentageLabel;
            // A NumericUpDown throws when given a value outside its range rather than clamping it.
            // The decimals control allows 0 to 6, so a stored PieSectorPercentageDecimals of 7
            // would fail on the next line.
            this.pieThresholdControl.Value = this.preferences.PieSectorPercentageThreshold;
            this.pieDecimalsControl.Value = this.preferences.PieSectorPercentageDecimals;
            this.useSeparateColorForMarkedItems.Checked = this.preferences.UseSeparateColorForMarkedItems;
            this.defaultTitleTextBox.Text = this.preferences.DefaultTitle;
        }

        private void Save()
        {
            this.preferences.LegendVisible = this.legendVisibleCheckBox.Checked;
            this.preferences.PieSectorValueLabel = this.pieSectorValueCheckBox.Checked;
            this.preferences.PieSectorCategoryLabel = this.pieSectorCategoryCheckBox.Checked;
            this.preferences.PieSectorPercentageLabel = this.pieSectorPercentageCheckBox.Checked;
            // Both casts from decimal truncate; with no decimal places configured the controls
            // hold whole numbers, so 5.0 becomes 5.
            this.preferences.PieSectorPercentageThreshold = (int)this.pieThresholdControl.Value;
            this.preferences.PieSectorPercentageDecimals = (int)this.pieDecimalsControl.Value;
            this.preferences.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
            this.preferences.DefaultTitle = this.defaultTitleTextBox.Text;
        }

        /// <summary>
        /// Fires after the control as a whole has validated, which makes this the single point
        /// where all eight settings are written back together.
        /// </summary>
        private void PieChartPreferenceDialog_Validated(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Reverts to the Settings saved on the disk file after having opened the dialog.
        /// </summary>
        public void Reset()
        {
            preferences.Reset();
            // preferences.Reset alters the underlying values, so the controls must be reloaded or
            // a later Save would overwrite the reverted settings.
            UpdateUi();
        }

        /// <summary>
        /// Returns the help topic id to be displayed.
        /// </summary>
        public string HelpTopicId
        {
            get { return helpTopicId; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Values set here, such as 5 for threshold and decimals, are placeholders that UpdateUi
        /// replaces. BeginInit and EndInit defer range checks while Maximum and Value are assigned.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PieChartPreferenceDialog));
            this.pieSectorCategoryCheckBox = new CheckBox();
            this.pieSectorValueCheckBox = new CheckBox();
            this.pieSectorPercentageCheckBox = new CheckBox();
            this.pieDecimalsControl = new NumericUpDown();
            this.label3 = new Label();
            this.pieThresholdControl = new NumericUpDown();
            this.label2 = new Label();
            this.legendVisibleCheckBox = new CheckBox();
            this.labelDivider = new LabelWithDivider();
            this.useSeparateColorForMarkedItems = new CheckBox();
            this.defaultTitleTextBox = new TextBox();
            this.defaultTitleLabel = new Label();
            ((ISupportInitialize)(this.pieDecimalsControl)).BeginInit();
            ((ISupportInitialize)(this.pieThresholdControl)).BeginInit();
            this.SuspendLayout();
            // 
            // pieSectorCategoryCheckBox
            // 
            resources.ApplyResources(this.pieSectorCategoryCheckBox, "pieSectorCategoryCheckBox");
            this.pieSectorCategoryCheckBox.Name = "pieSectorCategoryCheckBox";
            this.pieSectorCategoryCheckBox.UseVisualStyleBackColor = true;
            // 
            // pieSectorValueCheckBox
            // 
            resources.ApplyResources(this.pieSectorValueCheckBox, "pieSectorValueCheckBox");
            this.pieSectorValueCheckBox.Name = "pieSectorValueCheckBox";
            this.pieSectorValueCheckBox.UseVisualStyleBackColor = true;
            // 
            // pieSectorPercentageCheckBox
            // 
            resources.ApplyResources(this.pieSectorPercentageCheckBox, "pieSectorPercentageCheckBox");
            this.pieSectorPercentageCheckBox.Name = "pieSectorPercentageCheckBox";
            this.pieSectorPercentageCheckBox.UseVisualStyleBackColor = true;
            // 
            // pieDecimalsControl
            // 
            resources.ApplyResources(this.pieDecimalsControl, "pieDecimalsControl");
            this.pieDecimalsControl.Maximum = new decimal(new int[] { 6, 0, 0, 0 });
            this.pieDecimalsControl.Name = "pieDecimalsControl";
            this.pieDecimalsControl.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // pieThresholdControl
            // 
            resources.ApplyResources(this.pieThresholdControl, "pieThresholdControl");
            this.pieThresholdControl.Name = "pieThresholdControl";
            this.pieThresholdControl.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // legendVisibleCheckBox
            // 
            resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
            this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
            this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
            // 
            // labelDivider
            // 
            resources.ApplyResources(this.labelDivider, "labelDivider");
            this.labelDivider.Name = "labelDivider";
            // 
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            // 
            // defaultTitleTextBox
            // 
            resources.ApplyResources(this.defaultTitleTextBox, "defaultTitleTextBox");
            this.defaultTitleTextBox.Name = "defaultTitleTextBox";
            // 
            // defaultTitleLabel
            // 
            resources.ApplyResources(this.defaultTitleLabel, "defaultTitleLabel");
            this.defaultTitleLabel.Name = "defaultTitleLabel";
            // 
            // PieChartPreferenceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.defaultTitleTextBox);
            this.Controls.Add(this.defaultTitleLabel);
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.labelDivider);
            this.Controls.Add(this.legendVisibleCheckBox);
            this.Controls.Add(this.pieDecimalsControl);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pieThresholdControl);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pieSectorCategoryCheckBox);
            this.Controls.Add(this.pieSectorValueCheckBox);
            this.Controls.Add(this.pieSectorPercentageCheckBox);
            this.Name = "PieChartPreferenceDialog";
            this.Validated += new EventHandler(this.PieChartPreferenceDialog_Validated);
            ((ISupportInitialize)(this.pieDecimalsControl)).EndInit();
            ((ISupportInitialize)(this.pieThresholdControl)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
