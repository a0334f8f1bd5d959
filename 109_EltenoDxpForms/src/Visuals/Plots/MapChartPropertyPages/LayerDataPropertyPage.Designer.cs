using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// Property page for layer data using a Configure handler to customize the contents of the page.
	/// </summary>
	partial class LayerDataPropertyPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.OpenFileDialog imageOpenFileDialog;
		private System.Windows.Forms.Label dataTableLabel;
		private DataTableTrayControl dataTableTrayControl;
		private Panel markingAndMatchingPanel;
		private ColorAndTextComboBox markingComboBox;
		private Label markingLabel;
		private LabelWithDivider dataLimitingLabel;
		private DataLimitingControl dataLimitingControl;
		private LabelWithDivider matchingLabel;
		private MultipleTablesPropertyControl multipleTablesPropertyControl1;
		private System.Windows.Forms.Button applyAutomaticGeocodingButton;
		private System.Windows.Forms.ComboBox crsComboBox;
		private System.Windows.Forms.Label crsLabel;
		private System.Windows.Forms.Button otherCrsButton;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (LayerDataPropertyPage));
			this.imageOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.otherCrsButton = new System.Windows.Forms.Button();
			this.crsComboBox = new System.Windows.Forms.ComboBox();
			this.crsLabel = new System.Windows.Forms.Label();
			this.applyAutomaticGeocodingButton = new System.Windows.Forms.Button();
			this.markingAndMatchingPanel = new System.Windows.Forms.Panel();
			this.markingComboBox = new Elteno.Dxp.Forms.Visuals.ColorAndTextComboBox();
			this.markingLabel = new System.Windows.Forms.Label();
			this.dataLimitingLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.dataLimitingControl = new Elteno.Dxp.Forms.Visuals.Plots.DataLimitingControl();
			this.matchingLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.multipleTablesPropertyControl1 = new Elteno.Dxp.Forms.Visuals.Plots.MultipleTablesPropertyControl();
			this.dataTableTrayControl = new Elteno.Dxp.Forms.Visuals.DataTableTrayControl();
			this.dataTableLabel = new System.Windows.Forms.Label();
			this.markingAndMatchingPanel.SuspendLayout();
			this.SuspendLayout();
			resources.ApplyResources(this.imageOpenFileDialog, "imageOpenFileDialog");
			resources.ApplyResources(this.otherCrsButton, "otherCrsButton");
			this.otherCrsButton.Name = "otherCrsButton";
			this.otherCrsButton.UseVisualStyleBackColor = true;
			this.otherCrsButton.Click += new System.EventHandler(this.OtherCrsButtonClick);
			resources.ApplyResources(this.crsComboBox, "crsComboBox");
			this.crsComboBox.DisplayMember = "DisplayName";
			this.crsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.crsComboBox.FormattingEnabled = true;
			this.crsComboBox.Name = "crsComboBox";
			this.crsComboBox.ValueMember = "Identifier";
			this.crsComboBox.SelectedIndexChanged += new System.EventHandler(this.CrsComboBoxSelectedIndexChanged);
			resources.ApplyResources(this.crsLabel, "crsLabel");
			this.crsLabel.Name = "crsLabel";
			resources.ApplyResources(this.applyAutomaticGeocodingButton, "applyAutomaticGeocodingButton");
			this.applyAutomaticGeocodingButton.Name = "applyAutomaticGeocodingButton";
			this.applyAutomaticGeocodingButton.UseVisualStyleBackColor = true;
			this.applyAutomaticGeocodingButton.Click += new System.EventHandler(this.OnApplyAutomaticGeocodingButtonClicked);
			resources.ApplyResources(this.markingAndMatchingPanel, "markingAndMatchingPanel");
			this.markingAndMatchingPanel.Controls.Add(this.markingComboBox);
			this.markingAndMatchingPanel.Controls.Add(this.markingLabel);
			this.markingAndMatchingPanel.Controls.Add(this.dataLimitingLabel);
			this.markingAndMatchingPanel.Controls.Add(this.dataLimitingControl);
			this.markingAndMatchingPanel.Controls.Add(this.matchingLabel);
			this.markingAndMatchingPanel.Controls.Add(this.multipleTablesPropertyControl1);
			this.markingAndMatchingPanel.Name = "markingAndMatchingPanel";
			// 
			// markingComboBox
			// 
			resources.ApplyResources(this.markingComboBox, "markingComboBox");
			this.markingComboBox.DisplayMember = "Name";
			this.markingComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			this.markingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.markingComboBox.FormattingEnabled = true;
			this.markingComboBox.Name = "markingComboBox";
			this.markingComboBox.SelectedIndexChanged += new System.EventHandler(this.MarkingComboBoxSelectedIndexChanged);
			// 
			// markingLabel
			// 
			resources.ApplyResources(this.markingLabel, "markingLabel");
			this.markingLabel.Name = "markingLabel";
			// 
			// dataLimitingLabel
			// 
			resources.ApplyResources(this.dataLimitingLabel, "dataLimitingLabel");
			this.dataLimitingLabel.Name = "dataLimitingLabel";
			// 
			// dataLimitingControl
			// 
			resources.ApplyResources(this.dataLimitingControl, "dataLimitingControl");
			this.dataLimitingControl.Name = "dataLimitingControl";
			// 
			// matchingLabel
			// 
			resources.ApplyResources(this.matchingLabel, "matchingLabel");
			this.matchingLabel.Name = "matchingLabel";
			// 
			// multipleTablesPropertyControl1
			// 
			resources.ApplyResources(this.multipleTablesPropertyControl1, "multipleTablesPropertyControl1");
			this.multipleTablesPropertyControl1.Name = "multipleTablesPropertyControl1";
			// 
			// dataTableTrayControl
			// 
			this.dataTableTrayControl.AllowDrop = true;
			resources.ApplyResources(this.dataTableTrayControl, "dataTableTrayControl");
			this.dataTableTrayControl.BackColor = System.Drawing.Color.White;
			this.dataTableTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.dataTableTrayControl.Centered = false;
			this.dataTableTrayControl.Name = "dataTableTrayControl";
			this.dataTableTrayControl.ShowBorder = true;
			this.dataTableTrayControl.Vertical = false;
			// 
			// dataTableLabel
			// 
			resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
			this.dataTableLabel.Name = "dataTableLabel";
			// 
			// LayerDataPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.otherCrsButton);
			this.Controls.Add(this.crsComboBox);
			this.Controls.Add(this.crsLabel);
			this.Controls.Add(this.applyAutomaticGeocodingButton);
			this.Controls.Add(this.markingAndMatchingPanel);
			this.Controls.Add(this.dataTableTrayControl);
			this.Controls.Add(this.dataTableLabel);
			this.Name = "LayerDataPropertyPage";
			this.Resize += new System.EventHandler(this.LayerDataPropertyPage_Resize);
			this.markingAndMatchingPanel.ResumeLayout(false);
			this.markingAndMatchingPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
