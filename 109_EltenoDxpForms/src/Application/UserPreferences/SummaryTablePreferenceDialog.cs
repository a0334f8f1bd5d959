/*
 * A user control that edits a SummaryTablePreferences object in place, following the same load and
 * save path as the scatter plot control. The constructor stores the non-null preferences and calls
 * UpdateUi, the Validated event runs Save, and Reset restores the preferences before reloading the
 * controls. The export check box is enabled only when the license manager reports the
 * Exportability feature.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	[System.ComponentModel.DesignTimeVisible(false)]
	[DoNotUseOutsideAssemblyAttribute]
    internal class SummaryTablePreferenceDialog : UserControl, IPreferenceDialog
    {
        /// <summary>
        /// Read by UpdateUi and written by Save; assigned only by the public constructor.
        /// </summary>
        private Elteno.Dxp.Application.UserPreferences.SummaryTablePreferences preferences;

        private System.ComponentModel.IContainer components;
		private CheckBox ShowGridlines;
		private CheckBox legendVisibleCheckBox;
		private CheckBox AllowTableDataExport;
		private CheckBox autoAddNewColumns;
		private TextBox defaultTitleTextBox;
		private Label defaultTitleLabel;
		/// <summary>
		/// Returned unchanged by HelpTopicId.
		/// </summary>
		private string helpTopicId = "309013";

        /// <summary>
        /// Builds the child controls; the public constructor chains here so they exist before
        /// UpdateUi sets them.
        /// </summary>
        SummaryTablePreferenceDialog()
        {
            InitializeComponent();
        }

        public SummaryTablePreferenceDialog(Elteno.Dxp.Application.UserPreferences.SummaryTablePreferences preferences) : this()
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("preferences", preferences);
            this.preferences = preferences;
            UpdateUi();
        }

        private void UpdateUi()
        {
            this.legendVisibleCheckBox.Checked = preferences.LegendVisible;
            this.ShowGridlines.Checked = preferences.ShowGridlines;
            LicenseManager licMgr = AnalysisServices.GetService<LicenseManager>();
            // Disabling only blocks user changes: the stored value is still loaded into Checked
            // below and written back by Save, so an unlicensed user keeps whatever value the
            // preferences hold.
            this.AllowTableDataExport.Enabled =
                licMgr.IsEnabled(LicensedFeatures.Exportability);
            this.AllowTableDataExport.Checked = preferences.ExportSummaryTableData;
            this.autoAddNewColumns.Checked = preferences.AutoAddNewColumns;
            this.defaultTitleTextBox.Text = preferences.DefaultTitle;
        }

        private void Save()
        {
            preferences.LegendVisible = this.legendVisibleCheckBox.Checked;
            preferences.ShowGridlines = this.ShowGridlines.Checked;
            preferences.ExportSummaryTableData = this.AllowTableDataExport.Checked;
            preferences.AutoAddNewColumns = this.autoAddNewColumns.Checked;
			preferences.DefaultTitle = this.defaultTitleTextBox.Text;
        }

        /// <summary>
        /// Saving happens when the control raises Validated, not on each check box change.
        /// </summary>
        private void SummaryTablePreferenceDialog_Validated(object sender, System.EventArgs e)
        {
            Save();
        }

        #region IPreferenceDialog Members

        /// <summary>
        /// Reloads the controls after the preferences reset, so the license check in UpdateUi runs
        /// again.
        /// </summary>
        public void Reset()
        {
            preferences.Reset();
            UpdateUi();
        }

		public string HelpTopicId
		{
			get { return helpTopicId; }
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// The Validated handler that drives Save is wired at the end, after the controls are
		/// added.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SummaryTablePreferenceDialog));
			this.ShowGridlines = new CheckBox();
			this.legendVisibleCheckBox = new CheckBox();
			this.AllowTableDataExport = new CheckBox();
			this.autoAddNewColumns = new CheckBox();
			this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
			this.defaultTitleLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// ShowGridlines
			// 
			resources.ApplyResources(this.ShowGridlines, "ShowGridlines");
			this.ShowGridlines.Name = "ShowGridlines";
			this.ShowGridlines.UseVisualStyleBackColor = true;
			// 
			// legendVisibleCheckBox
			// 
			resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
			this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
			this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
			// 
			// AllowTableDataExport
			// 
			resources.ApplyResources(this.AllowTableDataExport, "AllowTableDataExport");
			this.AllowTableDataExport.Name = "AllowTableDataExport";
			this.AllowTableDataExport.UseVisualStyleBackColor = true;
			// 
			// autoAddNewColumns
			// 
			resources.ApplyResources(this.autoAddNewColumns, "autoAddNewColumns");
			this.autoAddNewColumns.Name = "autoAddNewColumns";
			this.autoAddNewColumns.UseVisualStyleBackColor = true;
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
			// SummaryTablePreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.autoAddNewColumns);
			this.Controls.Add(this.AllowTableDataExport);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Controls.Add(this.ShowGridlines);
			this.Name = "SummaryTablePreferenceDialog";
			this.Validated += new System.EventHandler(this.SummaryTablePreferenceDialog_Validated);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
