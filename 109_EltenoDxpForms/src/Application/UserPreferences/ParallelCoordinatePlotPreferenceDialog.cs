/*
 * Binds a ParallelCoordinatePlotPreferences object to a small WinForms panel. The public
 * constructor builds the controls and copies each preference into them. After that, edits reach
 * the object only when the control's Validated event runs Save. Reset asks the object to revert
 * itself and then refreshes the controls, so the panel and the object stay in step.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    /// <summary>Preferences dialog for line/profile charts</summary>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal class ParallelCoordinatePlotPreferenceDialog : UserControl, IPreferenceDialog
    {
        private Elteno.Dxp.Application.UserPreferences.ParallelCoordinatePlotPreferences preferences;
        private IContainer components;
        private CheckBox BreakOnEmptyCheckBox;
        private NumericUpDown LineWidthNumericUpDown;
        private Label label1;
        private CheckBox legendVisibleCheckBox;
        private CheckBox useSeparateColorForMarkedItems;
        private TextBox defaultTitleTextBox;
        private Label defaultTitleLabel;
        private string helpTopicId = "309008";
        
        /// <summary>
        /// Reached only through constructor chaining, this creates the child controls that UpdateUi
        /// and Save later dereference.
        /// </summary>
        private ParallelCoordinatePlotPreferenceDialog()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="preferences">The user preferences</param>
        public ParallelCoordinatePlotPreferenceDialog(Elteno.Dxp.Application.UserPreferences.ParallelCoordinatePlotPreferences preferences) : this()
        {
            // Rejecting null before the field is assigned means UpdateUi and Save never run
            // against a missing preferences object.
            Robustness.ValidateArgumentNotNull("preferences", preferences);

            this.preferences = preferences;
            UpdateUi();
        }

        private void UpdateUi()
        {
            this.legendVisibleCheckBox.Checked = this.preferences.LegendVisible;
            // NumericUpDown throws on values outside its Minimum and Maximum, so a stored
            // LineWidth outside 1 to 10 fails here instead of being clamped.
            this.LineWidthNumericUpDown.Value = this.preferences.LineWidth;
            this.BreakOnEmptyCheckBox.Checked = this.preferences.BreakLinesOnEmptyValues;
            this.useSeparateColorForMarkedItems.Checked = this.preferences.UseSeparateColorForMarkedItems;
            this.defaultTitleTextBox.Text = this.preferences.DefaultTitle;
        }

        private void Save()
        {
            this.preferences.LegendVisible = this.legendVisibleCheckBox.Checked;
            // With no decimal places configured the value is always whole, so the cast only drops
            // a zero fraction, for example 3.0 becomes 3.
            this.preferences.LineWidth = (int)this.LineWidthNumericUpDown.Value;
            this.preferences.BreakLinesOnEmptyValues = this.BreakOnEmptyCheckBox.Checked;
            this.preferences.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
            this.preferences.DefaultTitle = this.defaultTitleTextBox.Text;
        }

        /// <summary>
        /// Runs after the whole UserControl has passed validation, so edits reach the preferences
        /// object only at this point and not on each change.
        /// </summary>
        private void ParallelCoordinatePlotPreferenceDialog_Validated(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Reverts to the Settings saved on the disk file after having opened the dialog.
        /// </summary>
        public void Reset()
        {
            preferences.Reset();
            // Required because preferences.Reset changes the values behind the controls; without
            // the refresh the panel would show stale values that the next Save would write back.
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
        /// The control values set here, such as a width of 1, are defaults that UpdateUi replaces.
        /// BeginInit and EndInit let Minimum, Maximum and Value be assigned without intermediate
        /// range checks.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ParallelCoordinatePlotPreferenceDialog));
            this.BreakOnEmptyCheckBox = new CheckBox();
            this.LineWidthNumericUpDown = new NumericUpDown();
            this.label1 = new Label();
            this.legendVisibleCheckBox = new CheckBox();
            this.useSeparateColorForMarkedItems = new CheckBox();
            this.defaultTitleTextBox = new TextBox();
            this.defaultTitleLabel = new Label();
            ((ISupportInitialize)(this.LineWidthNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // BreakOnEmptyCheckBox
            // 
            resources.ApplyResources(this.BreakOnEmptyCheckBox, "BreakOnEmptyCheckBox");
            this.BreakOnEmptyCheckBox.Name = "BreakOnEmptyCheckBox";
            this.BreakOnEmptyCheckBox.UseVisualStyleBackColor = true;
            // 
            // LineWidthNumericUpDown
            // 
            resources.ApplyResources(this.LineWidthNumericUpDown, "LineWidthNumericUpDown");
            this.LineWidthNumericUpDown.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.LineWidthNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.LineWidthNumericUpDown.Name = "LineWidthNumericUpDown";
            this.LineWidthNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // legendVisibleCheckBox
            // 
            resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
            this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
            this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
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
            // ParallelCoordinatePlotPreferenceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.defaultTitleTextBox);
            this.Controls.Add(this.defaultTitleLabel);
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.legendVisibleCheckBox);
            this.Controls.Add(this.BreakOnEmptyCheckBox);
            this.Controls.Add(this.LineWidthNumericUpDown);
            this.Controls.Add(this.label1);
            this.Name = "ParallelCoordinatePlotPreferenceDialog";
            this.Validated += new EventHandler(this.ParallelCoordinatePlotPreferenceDialog_Validated);
            ((ISupportInitialize)(this.LineWidthNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
