using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Class to reset cross table preferences.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false), Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	internal class CrossTablePreferenceDialog : UserControl, IPreferenceDialog
	{
		/// <summary>
		/// The cross table preferences
		/// </summary>
		private Elteno.Dxp.Application.UserPreferences.CrossTablePreferences preferences;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private CheckBox ShowRowGrandTotal;
		private CheckBox ShowColumnGrandTotal;
		private CheckBox ShowGridlines;
		private CheckBox legendVisibleCheckBox;
		private CheckBox AllowTableDataExport;
		private Label columnSubtotalsLayoutLabel;
		private RadioButton ColumnSubtotalsAfter;
		private RadioButton ColumnSubtotalsBefore;
		private CheckBox useSeparateColorForMarkedItems;
		private TextBox defaultTitleTextBox;
		private Label defaultTitleLabel;
		private Panel emptyCellsPanel;
		private Label emptyCellTextLabel;
		private TextBox emptyCellsText;
		private RadioButton blankTextOption;
		private RadioButton customTextOption;
		private string helpTopicId = "309005";

		/// <summary>
		/// The cross table preference dialog
		/// </summary>
		private CrossTablePreferenceDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Create a new instance of the cross table preference dialog.
		/// </summary>
		/// <param name="preferences">The preferences to edit.</param>
		public CrossTablePreferenceDialog(Elteno.Dxp.Application.UserPreferences.CrossTablePreferences preferences)
			: this()
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("preferences", preferences);
            this.preferences = preferences;
			UpdateUi();
		}

		/// <summary>
		/// Updates the UI after a preferences object has been loaded or a config reset has been made.
		/// </summary>
		private void UpdateUi()
        {
			legendVisibleCheckBox.Checked = preferences.LegendVisible;
			ShowGridlines.Checked = preferences.ShowGridlines;
			ShowColumnGrandTotal.Checked = preferences.ShowColumnGrandTotals;
			ShowRowGrandTotal.Checked = preferences.ShowRowGrandTotals;

			var licenseManager = Elteno.Dxp.Framework.ApplicationModel.AnalysisServices.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
			AllowTableDataExport.Enabled = licenseManager.IsEnabled(Elteno.Dxp.Framework.Licenses.LicensedFeatures.Exportability);
			AllowTableDataExport.Checked = preferences.ExportCrossTableData;
			if (preferences.SubtotalsLayout == Elteno.Dxp.Application.Visuals.CrossTableSubtotalsLayout.Before)
            {
				ColumnSubtotalsBefore.Checked = true;
			}
            else
            {
				ColumnSubtotalsAfter.Checked = true;
            }
			useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
			defaultTitleTextBox.Text = preferences.DefaultTitle;
			blankTextOption.Checked = preferences.BlankEmptyCellText;
			customTextOption.Checked = !preferences.BlankEmptyCellText;
			emptyCellsText.Text = preferences.EmptyCellText;
			emptyCellsText.Enabled = customTextOption.Checked;
		}

		/// <summary>
		/// Save the properties to the preferences.
		/// </summary>
		private void Save()
        {
			preferences.LegendVisible = legendVisibleCheckBox.Checked;
			preferences.ShowGridlines = ShowGridlines.Checked;
			preferences.ShowColumnGrandTotals = ShowColumnGrandTotal.Checked;
			preferences.ShowRowGrandTotals = ShowRowGrandTotal.Checked;
			preferences.ExportCrossTableData = AllowTableDataExport.Checked;
			preferences.SubtotalsLayout = ColumnSubtotalsBefore.Checked ? Elteno.Dxp.Application.Visuals.CrossTableSubtotalsLayout.Before : Elteno.Dxp.Application.Visuals.CrossTableSubtotalsLayout.After;
			preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
			preferences.DefaultTitle = defaultTitleTextBox.Text;
			preferences.BlankEmptyCellText = blankTextOption.Checked;
			preferences.EmptyCellText = emptyCellsText.Text;
		}

		private void CrossTablePreferenceDialog_Validated(object sender, EventArgs e)
        {
			Save();
        }

		/// <summary>
		/// Resets the section and updates the UI.
		/// </summary>
		public void Reset()
		{
			preferences.Reset();
			UpdateUi();
		}

		/// <summary>
		/// Gets the help topic string for the help system provided in this dialog.
		/// </summary>
		/// <value>The help topic string.</value>
		public string HelpTopicId
		{
			get { return helpTopicId; }
		}

		/// <summary>
		/// Handles the CheckedChanged event of the customTextOption control
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		private void customTextOption_CheckedChanged(object sender, EventArgs e)
		{
			emptyCellsText.Enabled = customTextOption.Checked;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrossTablePreferenceDialog));
			this.ShowRowGrandTotal = new System.Windows.Forms.CheckBox();
			this.ShowColumnGrandTotal = new System.Windows.Forms.CheckBox();
			this.ShowGridlines = new System.Windows.Forms.CheckBox();
			this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
			this.AllowTableDataExport = new System.Windows.Forms.CheckBox();
			this.columnSubtotalsLayoutLabel = new System.Windows.Forms.Label();
			this.ColumnSubtotalsAfter = new System.Windows.Forms.RadioButton();
			this.ColumnSubtotalsBefore = new System.Windows.Forms.RadioButton();
			this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
			this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
			this.defaultTitleLabel = new System.Windows.Forms.Label();
			this.emptyCellsPanel = new System.Windows.Forms.Panel();
			this.emptyCellTextLabel = new System.Windows.Forms.Label();
			this.emptyCellsText = new System.Windows.Forms.TextBox();
			this.blankTextOption = new System.Windows.Forms.RadioButton();
			this.customTextOption = new System.Windows.Forms.RadioButton();
			this.emptyCellsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// ShowRowGrandTotal
			// 
			resources.ApplyResources(this.ShowRowGrandTotal, "ShowRowGrandTotal");
			this.ShowRowGrandTotal.Name = "ShowRowGrandTotal";
			this.ShowRowGrandTotal.UseVisualStyleBackColor = true;
			// 
			// ShowColumnGrandTotal
			// 
			resources.ApplyResources(this.ShowColumnGrandTotal, "ShowColumnGrandTotal");
			this.ShowColumnGrandTotal.Name = "ShowColumnGrandTotal";
			this.ShowColumnGrandTotal.UseVisualStyleBackColor = true;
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
			// columnSubtotalsLayoutLabel
			// 
			resources.ApplyResources(this.columnSubtotalsLayoutLabel, "columnSubtotalsLayoutLabel");
			this.columnSubtotalsLayoutLabel.Name = "columnSubtotalsLayoutLabel";
			// 
			// ColumnSubtotalsAfter
			// 
			resources.ApplyResources(this.ColumnSubtotalsAfter, "ColumnSubtotalsAfter");
			this.ColumnSubtotalsAfter.Name = "ColumnSubtotalsAfter";
			this.ColumnSubtotalsAfter.TabStop = true;
			this.ColumnSubtotalsAfter.UseVisualStyleBackColor = true;
			// 
			// ColumnSubtotalsBefore
			// 
			resources.ApplyResources(this.ColumnSubtotalsBefore, "ColumnSubtotalsBefore");
			this.ColumnSubtotalsBefore.Name = "ColumnSubtotalsBefore";
			this.ColumnSubtotalsBefore.TabStop = true;
			this.ColumnSubtotalsBefore.UseVisualStyleBackColor = true;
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
			// emptyCellsPanel
			// 
			resources.ApplyResources(this.emptyCellsPanel, "emptyCellsPanel");
			this.emptyCellsPanel.Controls.Add(this.emptyCellTextLabel);
			this.emptyCellsPanel.Controls.Add(this.emptyCellsText);
			this.emptyCellsPanel.Controls.Add(this.blankTextOption);
			this.emptyCellsPanel.Controls.Add(this.customTextOption);
			this.emptyCellsPanel.Name = "emptyCellsPanel";
			// 
			// emptyCellTextLabel
			// 
			resources.ApplyResources(this.emptyCellTextLabel, "emptyCellTextLabel");
			this.emptyCellTextLabel.Name = "emptyCellTextLabel";
			// 
			// emptyCellsText
			// 
			resources.ApplyResources(this.emptyCellsText, "emptyCellsText");
			this.emptyCellsText.Name = "emptyCellsText";
			// 
			// blankTextOption
			// 
			resources.ApplyResources(this.blankTextOption, "blankTextOption");
			this.blankTextOption.Name = "blankTextOption";
			this.blankTextOption.TabStop = true;
			this.blankTextOption.UseVisualStyleBackColor = true;
			// 
			// customTextOption
			// 
			resources.ApplyResources(this.customTextOption, "customTextOption");
			this.customTextOption.Name = "customTextOption";
			this.customTextOption.TabStop = true;
			this.customTextOption.UseVisualStyleBackColor = true;
			this.customTextOption.CheckedChanged += new System.EventHandler(this.customTextOption_CheckedChanged);
			// 
			// CrossTablePreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.emptyCellsPanel);
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.ColumnSubtotalsAfter);
			this.Controls.Add(this.ColumnSubtotalsBefore);
			this.Controls.Add(this.columnSubtotalsLayoutLabel);
			this.Controls.Add(this.AllowTableDataExport);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Controls.Add(this.ShowRowGrandTotal);
			this.Controls.Add(this.ShowColumnGrandTotal);
			this.Controls.Add(this.ShowGridlines);
			this.Name = "CrossTablePreferenceDialog";
			this.Validated += new System.EventHandler(this.CrossTablePreferenceDialog_Validated);
			this.emptyCellsPanel.ResumeLayout(false);
			this.emptyCellsPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
