using System.Windows.Forms;

using IDataColumn = Elteno.Dxp.Data.IDataColumn;
using ColumnSelectorItem = Elteno.Dxp.Forms.Data.Transformations.Common.SimpleColumnSelector.ColumnSelectorItem;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
	partial class TabbedPropertySelector
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TabControl propertyClassTabControl;
		private System.Windows.Forms.TabPage documentTabPage;
		private System.Windows.Forms.TabPage dataTableTabPage;
		private System.Windows.Forms.TabPage columnTabPage;
		private PropertySelectorControl documentPropertySelector;
		private System.Windows.Forms.Label documentPropertiesLabel;
		private PropertySelectorControl dataTablePropertySelector;
		private Label label1;
		private ComboBox dataTableComboBox;
		private Label dataTableLabel;
		private Label columnSelectorLabel;
		private Label columnDataTableLabel;
		private ComboBox columnDataTableComboBox;
		private Label columnPropertySelectorLabel;
		private PropertySelectorControl columnPropertySelector;
		private Elteno.Dxp.Forms.Data.ColumnSelectorComboBox columnSelectorComboBox;
		private TableLayoutPanel dataTableLayoutPanel;
		private Panel dataTablePanel;
		private Panel columnDataTablePanel;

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

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TabbedPropertySelector));
			this.propertyClassTabControl = new System.Windows.Forms.TabControl();
			this.documentTabPage = new System.Windows.Forms.TabPage();
			this.documentPropertiesLabel = new System.Windows.Forms.Label();
			this.documentPropertySelector = new PropertySelectorControl();
			this.dataTableTabPage = new System.Windows.Forms.TabPage();
			this.dataTableLabel = new System.Windows.Forms.Label();
			this.dataTableComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.dataTablePropertySelector = new PropertySelectorControl();
			this.columnTabPage = new System.Windows.Forms.TabPage();
			this.dataTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.dataTablePanel = new System.Windows.Forms.Panel();
			this.columnDataTableLabel = new System.Windows.Forms.Label();
			this.columnDataTableComboBox = new System.Windows.Forms.ComboBox();
			this.columnDataTablePanel = new System.Windows.Forms.Panel();
			this.columnSelectorLabel = new System.Windows.Forms.Label();
			this.columnSelectorComboBox = new Elteno.Dxp.Forms.Data.ColumnSelectorComboBox();
			this.columnPropertySelectorLabel = new System.Windows.Forms.Label();
			this.columnPropertySelector = new PropertySelectorControl();
			this.propertyClassTabControl.SuspendLayout();
			this.documentTabPage.SuspendLayout();
			this.dataTableTabPage.SuspendLayout();
			this.columnTabPage.SuspendLayout();
			this.dataTableLayoutPanel.SuspendLayout();
			this.dataTablePanel.SuspendLayout();
			this.columnDataTablePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// propertyClassTabControl
			// 
			this.propertyClassTabControl.Controls.Add(this.documentTabPage);
			this.propertyClassTabControl.Controls.Add(this.dataTableTabPage);
			this.propertyClassTabControl.Controls.Add(this.columnTabPage);
			resources.ApplyResources(this.propertyClassTabControl, "propertyClassTabControl");
			this.propertyClassTabControl.Name = "propertyClassTabControl";
			this.propertyClassTabControl.SelectedIndex = 0;
			// 
			// documentTabPage
			// 
			this.documentTabPage.Controls.Add(this.documentPropertiesLabel);
			this.documentTabPage.Controls.Add(this.documentPropertySelector);
			resources.ApplyResources(this.documentTabPage, "documentTabPage");
			this.documentTabPage.Name = "documentTabPage";
			this.documentTabPage.UseVisualStyleBackColor = true;
			// 
			// documentPropertiesLabel
			// 
			resources.ApplyResources(this.documentPropertiesLabel, "documentPropertiesLabel");
			this.documentPropertiesLabel.Name = "documentPropertiesLabel";
			// 
			// documentPropertySelector
			// 
			resources.ApplyResources(this.documentPropertySelector, "documentPropertySelector");
			this.documentPropertySelector.Name = "documentPropertySelector";
			// 
			// dataTableTabPage
			// 
			this.dataTableTabPage.Controls.Add(this.dataTableLabel);
			this.dataTableTabPage.Controls.Add(this.dataTableComboBox);
			this.dataTableTabPage.Controls.Add(this.label1);
			this.dataTableTabPage.Controls.Add(this.dataTablePropertySelector);
			resources.ApplyResources(this.dataTableTabPage, "dataTableTabPage");
			this.dataTableTabPage.Name = "dataTableTabPage";
			this.dataTableTabPage.UseVisualStyleBackColor = true;
			// 
			// dataTableLabel
			// 
			resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
			this.dataTableLabel.Name = "dataTableLabel";
			// 
			// dataTableComboBox
			// 
			resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
			this.dataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dataTableComboBox.FormattingEnabled = true;
			this.dataTableComboBox.Name = "dataTableComboBox";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// dataTablePropertySelector
			// 
			resources.ApplyResources(this.dataTablePropertySelector, "dataTablePropertySelector");
			this.dataTablePropertySelector.Name = "dataTablePropertySelector";
			// 
			// columnTabPage
			// 
			this.columnTabPage.Controls.Add(this.dataTableLayoutPanel);
			this.columnTabPage.Controls.Add(this.columnPropertySelectorLabel);
			this.columnTabPage.Controls.Add(this.columnPropertySelector);
			resources.ApplyResources(this.columnTabPage, "columnTabPage");
			this.columnTabPage.Name = "columnTabPage";
			this.columnTabPage.UseVisualStyleBackColor = true;
			// 
			// dataTableLayoutPanel
			// 
			resources.ApplyResources(this.dataTableLayoutPanel, "dataTableLayoutPanel");
			this.dataTableLayoutPanel.Controls.Add(this.dataTablePanel, 0, 0);
			this.dataTableLayoutPanel.Controls.Add(this.columnDataTablePanel, 1, 0);
			this.dataTableLayoutPanel.Name = "dataTableLayoutPanel";
			// 
			// dataTablePanel
			// 
			this.dataTablePanel.Controls.Add(this.columnDataTableLabel);
			this.dataTablePanel.Controls.Add(this.columnDataTableComboBox);
			resources.ApplyResources(this.dataTablePanel, "dataTablePanel");
			this.dataTablePanel.Name = "dataTablePanel";
			// 
			// columnDataTableLabel
			// 
			resources.ApplyResources(this.columnDataTableLabel, "columnDataTableLabel");
			this.columnDataTableLabel.Name = "columnDataTableLabel";
			// 
			// columnDataTableComboBox
			// 
			resources.ApplyResources(this.columnDataTableComboBox, "columnDataTableComboBox");
			this.columnDataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.columnDataTableComboBox.FormattingEnabled = true;
			this.columnDataTableComboBox.Name = "columnDataTableComboBox";
			// 
			// columnDataTablePanel
			// 
			this.columnDataTablePanel.Controls.Add(this.columnSelectorLabel);
			this.columnDataTablePanel.Controls.Add(this.columnSelectorComboBox);
			resources.ApplyResources(this.columnDataTablePanel, "columnDataTablePanel");
			this.columnDataTablePanel.Name = "columnDataTablePanel";
			// 
			// columnSelectorLabel
			// 
			resources.ApplyResources(this.columnSelectorLabel, "columnSelectorLabel");
			this.columnSelectorLabel.Name = "columnSelectorLabel";
			// 
			// columnSelectorComboBox
			// 
			this.columnSelectorComboBox.AllowExpression = false;
			this.columnSelectorComboBox.AllowNoneSelection = false;
			resources.ApplyResources(this.columnSelectorComboBox, "columnSelectorComboBox");
			this.columnSelectorComboBox.ColumnIncludePredicate = null;
			this.columnSelectorComboBox.Expression = null;
			this.columnSelectorComboBox.Name = "columnSelectorComboBox";
			this.columnSelectorComboBox.SelectedColumnSelectorItem = null;
			// 
			// columnPropertySelectorLabel
			// 
			resources.ApplyResources(this.columnPropertySelectorLabel, "columnPropertySelectorLabel");
			this.columnPropertySelectorLabel.Name = "columnPropertySelectorLabel";
			// 
			// columnPropertySelector
			// 
			resources.ApplyResources(this.columnPropertySelector, "columnPropertySelector");
			this.columnPropertySelector.Name = "columnPropertySelector";
			// 
			// TabbedPropertySelector
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.propertyClassTabControl);
			this.Name = "TabbedPropertySelector";
			this.propertyClassTabControl.ResumeLayout(false);
			this.documentTabPage.ResumeLayout(false);
			this.documentTabPage.PerformLayout();
			this.dataTableTabPage.ResumeLayout(false);
			this.dataTableTabPage.PerformLayout();
			this.columnTabPage.ResumeLayout(false);
			this.columnTabPage.PerformLayout();
			this.dataTableLayoutPanel.ResumeLayout(false);
			this.dataTablePanel.ResumeLayout(false);
			this.dataTablePanel.PerformLayout();
			this.columnDataTablePanel.ResumeLayout(false);
			this.columnDataTablePanel.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
