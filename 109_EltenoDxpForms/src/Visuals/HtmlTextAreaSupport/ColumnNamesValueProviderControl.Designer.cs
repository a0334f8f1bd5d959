using System.ComponentModel;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
    partial class ColumnNamesValueProviderControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ComboBox dataTableComboBox;
        private Elteno.Dxp.Forms.Data.Transformations.Common.SimpleColumnSelector columnSelector;
        private System.Windows.Forms.Label columnSelectorLabel;
        private System.Windows.Forms.CheckBox includeNoneCheckBox;
        private System.Windows.Forms.Label helpInfoLabel;
        private System.Windows.Forms.Label dataTableLabel;
        private System.Windows.Forms.Button constraintsButton;
        private System.Windows.Forms.Button selectColumnsButton;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel dataTablePanel;
        private System.Windows.Forms.Panel columnsPanel;
        private System.Windows.Forms.Panel optionsPanel;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnNamesValueProviderControl));
            this.dataTableComboBox = new System.Windows.Forms.ComboBox();
            this.columnSelector = new Elteno.Dxp.Forms.Data.Transformations.Common.SimpleColumnSelector();
            this.columnSelectorLabel = new System.Windows.Forms.Label();
            this.includeNoneCheckBox = new System.Windows.Forms.CheckBox();
            this.helpInfoLabel = new System.Windows.Forms.Label();
            this.dataTableLabel = new System.Windows.Forms.Label();
            this.constraintsButton = new System.Windows.Forms.Button();
            this.selectColumnsButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.dataTablePanel = new System.Windows.Forms.Panel();
            this.columnsPanel = new System.Windows.Forms.Panel();
            this.optionsPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1.SuspendLayout();
            this.dataTablePanel.SuspendLayout();
            this.columnsPanel.SuspendLayout();
            this.optionsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataTableComboBox
            // 
            resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
            this.dataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataTableComboBox.FormattingEnabled = true;
            this.dataTableComboBox.Name = "dataTableComboBox";
            this.dataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTableComboBox_SelectedIndexChanged);
            // 
            // columnSelector
            // 
            resources.ApplyResources(this.columnSelector, "columnSelector");
            this.columnSelector.ColumnIncludePredicate = null;
            this.columnSelector.DataTable = null;
            this.columnSelector.HideSelection = true;
            this.columnSelector.IncludeHierarchies = true;
            this.columnSelector.MinimumSize = new System.Drawing.Size(110, 97);
            this.columnSelector.MultiSelection = true;
            this.columnSelector.Name = "columnSelector";
            this.columnSelector.SelectWithMouseOver = false;
            this.columnSelector.ShowDataType = true;
            this.columnSelector.SwitchTab = null;
            // 
            // columnSelectorLabel
            // 
            resources.ApplyResources(this.columnSelectorLabel, "columnSelectorLabel");
            this.columnSelectorLabel.Name = "columnSelectorLabel";
            // 
            // includeNoneCheckBox
            // 
            resources.ApplyResources(this.includeNoneCheckBox, "includeNoneCheckBox");
            this.includeNoneCheckBox.Name = "includeNoneCheckBox";
            this.includeNoneCheckBox.UseVisualStyleBackColor = true;
            // 
            // helpInfoLabel
            // 
            resources.ApplyResources(this.helpInfoLabel, "helpInfoLabel");
            this.helpInfoLabel.Name = "helpInfoLabel";
            // 
            // dataTableLabel
            // 
            resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
            this.dataTableLabel.Name = "dataTableLabel";
            // 
            // constraintsButton
            // 
            resources.ApplyResources(this.constraintsButton, "constraintsButton");
            this.constraintsButton.Name = "constraintsButton";
            this.constraintsButton.UseVisualStyleBackColor = true;
            this.constraintsButton.Click += new System.EventHandler(this.ConstraintsButton_Click);
            // 
            // selectColumnsButton
            // 
            resources.ApplyResources(this.selectColumnsButton, "selectColumnsButton");
            this.selectColumnsButton.Name = "selectColumnsButton";
            this.selectColumnsButton.UseVisualStyleBackColor = true;
            this.selectColumnsButton.Click += new System.EventHandler(this.SelectColumnsButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.dataTablePanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.columnsPanel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.optionsPanel, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // dataTablePanel
            // 
            this.dataTablePanel.Controls.Add(this.dataTableLabel);
            this.dataTablePanel.Controls.Add(this.dataTableComboBox);
            resources.ApplyResources(this.dataTablePanel, "dataTablePanel");
            this.dataTablePanel.Name = "dataTablePanel";
            // 
            // columnsPanel
            // 
            this.columnsPanel.Controls.Add(this.columnSelectorLabel);
            this.columnsPanel.Controls.Add(this.columnSelector);
            resources.ApplyResources(this.columnsPanel, "columnsPanel");
            this.columnsPanel.Name = "columnsPanel";
            // 
            // optionsPanel
            // 
            this.optionsPanel.Controls.Add(this.includeNoneCheckBox);
            this.optionsPanel.Controls.Add(this.selectColumnsButton);
            this.optionsPanel.Controls.Add(this.helpInfoLabel);
            this.optionsPanel.Controls.Add(this.constraintsButton);
            resources.ApplyResources(this.optionsPanel, "optionsPanel");
            this.optionsPanel.Name = "optionsPanel";
            // 
            // ColumnNamesValueProviderControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(190, 212);
            this.Name = "ColumnNamesValueProviderControl";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.dataTablePanel.ResumeLayout(false);
            this.dataTablePanel.PerformLayout();
            this.columnsPanel.ResumeLayout(false);
            this.columnsPanel.PerformLayout();
            this.optionsPanel.ResumeLayout(false);
            this.optionsPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
