using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
namespace Elteno.Dxp.Forms.Visuals.Plots
{
    partial class ClusterFromTableForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private Label columnsLabel;
        private CheckBox computeRowCheckBox;
        private Button rowSettingsButton;
        private Button columnSettingsButton;
        private CheckBox computeColumnCheckBox;
        private Button helpButton;
        private Button okButton;
        private Button cancelButton;

        private DxpHelpProvider dxpHelpProvider;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClusterFromTableForm));
            this.columnsLabel = new System.Windows.Forms.Label();
            this.computeRowCheckBox = new System.Windows.Forms.CheckBox();
            this.rowSettingsButton = new System.Windows.Forms.Button();
            this.columnSettingsButton = new System.Windows.Forms.Button();
            this.computeColumnCheckBox = new System.Windows.Forms.CheckBox();
            this.helpButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.selectColumnsButton = new System.Windows.Forms.Button();
            this.dataTableComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.dxpHelpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.SuspendLayout();
            // 
            // columnsLabel
            // 
            resources.ApplyResources(this.columnsLabel, "columnsLabel");
            this.dxpHelpProvider.SetHelpKeyword(this.columnsLabel, resources.GetString("columnsLabel.HelpKeyword"));
            this.columnsLabel.Name = "columnsLabel";
            this.dxpHelpProvider.SetShowHelp(this.columnsLabel, ((bool)(resources.GetObject("columnsLabel.ShowHelp"))));
            // 
            // computeRowCheckBox
            // 
            resources.ApplyResources(this.computeRowCheckBox, "computeRowCheckBox");
            this.dxpHelpProvider.SetHelpKeyword(this.computeRowCheckBox, resources.GetString("computeRowCheckBox.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this.computeRowCheckBox, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("computeRowCheckBox.HelpNavigator"))));
            this.computeRowCheckBox.Name = "computeRowCheckBox";
            this.dxpHelpProvider.SetShowHelp(this.computeRowCheckBox, ((bool)(resources.GetObject("computeRowCheckBox.ShowHelp"))));
            this.computeRowCheckBox.UseVisualStyleBackColor = true;
            this.computeRowCheckBox.CheckedChanged += new System.EventHandler(this.ComputeRowCheckBox_CheckedChanged);
            // 
            // rowSettingsButton
            // 
            this.dxpHelpProvider.SetHelpKeyword(this.rowSettingsButton, resources.GetString("rowSettingsButton.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this.rowSettingsButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("rowSettingsButton.HelpNavigator"))));
            resources.ApplyResources(this.rowSettingsButton, "rowSettingsButton");
            this.rowSettingsButton.Name = "rowSettingsButton";
            this.dxpHelpProvider.SetShowHelp(this.rowSettingsButton, ((bool)(resources.GetObject("rowSettingsButton.ShowHelp"))));
            this.rowSettingsButton.UseVisualStyleBackColor = true;
            this.rowSettingsButton.Click += new System.EventHandler(this.RowSettingsButton_Click);
            // 
            // columnSettingsButton
            // 
            this.dxpHelpProvider.SetHelpKeyword(this.columnSettingsButton, resources.GetString("columnSettingsButton.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this.columnSettingsButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("columnSettingsButton.HelpNavigator"))));
            resources.ApplyResources(this.columnSettingsButton, "columnSettingsButton");
            this.columnSettingsButton.Name = "columnSettingsButton";
            this.dxpHelpProvider.SetShowHelp(this.columnSettingsButton, ((bool)(resources.GetObject("columnSettingsButton.ShowHelp"))));
            this.columnSettingsButton.UseVisualStyleBackColor = true;
            this.columnSettingsButton.Click += new System.EventHandler(this.ColumnSettingsButton_Click);
            // 
            // computeColumnCheckBox
            // 
            resources.ApplyResources(this.computeColumnCheckBox, "computeColumnCheckBox");
            this.dxpHelpProvider.SetHelpKeyword(this.computeColumnCheckBox, resources.GetString("computeColumnCheckBox.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this.computeColumnCheckBox, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("computeColumnCheckBox.HelpNavigator"))));
            this.computeColumnCheckBox.Name = "computeColumnCheckBox";
            this.dxpHelpProvider.SetShowHelp(this.computeColumnCheckBox, ((bool)(resources.GetObject("computeColumnCheckBox.ShowHelp"))));
            this.computeColumnCheckBox.UseVisualStyleBackColor = true;
            this.computeColumnCheckBox.CheckedChanged += new System.EventHandler(this.ComputeColumnCheckBox_CheckedChanged);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.dxpHelpProvider.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this.helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("helpButton.HelpNavigator"))));
            this.helpButton.Name = "helpButton";
            this.dxpHelpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.dxpHelpProvider.SetHelpKeyword(this.okButton, resources.GetString("okButton.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this.okButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("okButton.HelpNavigator"))));
            this.okButton.Name = "okButton";
            this.dxpHelpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.dxpHelpProvider.SetHelpKeyword(this.cancelButton, resources.GetString("cancelButton.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this.cancelButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("cancelButton.HelpNavigator"))));
            this.cancelButton.Name = "cancelButton";
            this.dxpHelpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // selectColumnsButton
            // 
            this.dxpHelpProvider.SetHelpKeyword(this.selectColumnsButton, resources.GetString("selectColumnsButton.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this.selectColumnsButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("selectColumnsButton.HelpNavigator"))));
            resources.ApplyResources(this.selectColumnsButton, "selectColumnsButton");
            this.selectColumnsButton.Name = "selectColumnsButton";
            this.dxpHelpProvider.SetShowHelp(this.selectColumnsButton, ((bool)(resources.GetObject("selectColumnsButton.ShowHelp"))));
            this.selectColumnsButton.UseVisualStyleBackColor = true;
            this.selectColumnsButton.Click += new System.EventHandler(this.SelectColumnsButton_Click);
            // 
            // dataTableComboBox
            // 
            this.dataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataTableComboBox.FormattingEnabled = true;
            this.dxpHelpProvider.SetHelpKeyword(this.dataTableComboBox, resources.GetString("dataTableComboBox.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this.dataTableComboBox, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("dataTableComboBox.HelpNavigator"))));
            resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
            this.dataTableComboBox.Name = "dataTableComboBox";
            this.dxpHelpProvider.SetShowHelp(this.dataTableComboBox, ((bool)(resources.GetObject("dataTableComboBox.ShowHelp"))));
            this.dataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTableComboBox_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.dxpHelpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
            this.label1.Name = "label1";
            this.dxpHelpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // dxpHelpProvider
            // 
            resources.ApplyResources(this.dxpHelpProvider, "dxpHelpProvider");
            // 
            // ClusterFromTableForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.dataTableComboBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.selectColumnsButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.columnSettingsButton);
            this.Controls.Add(this.computeColumnCheckBox);
            this.Controls.Add(this.rowSettingsButton);
            this.Controls.Add(this.computeRowCheckBox);
            this.Controls.Add(this.columnsLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.dxpHelpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.dxpHelpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClusterFromTableForm";
            this.dxpHelpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private Button selectColumnsButton;
        private Label label1;
        private ComboBox dataTableComboBox;
    }
}
