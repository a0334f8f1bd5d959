namespace Elteno.Dxp.Forms.Data.Transformations {
    internal partial class NormalizationTransformationDialog {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton replaceColumnsButton;
        private System.Windows.Forms.RadioButton addColumnsButton;
        private SimpleSelectColumnsControl simpleSelectColumnsControl1;
        private System.Windows.Forms.ComboBox normalizationMethodComboBox;
        private System.Windows.Forms.Label normalizationMethodLabel;
        private System.Windows.Forms.ComboBox baseLineColumnComboBox;
        private System.Windows.Forms.Label baseLineColumnLabel;
        private System.Windows.Forms.Label percentageLabel;
        private System.Windows.Forms.TextBox percentageTextBox;
        private System.Windows.Forms.TextBox descriptionTextBox;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.GroupBox normalizationMethodBox;
        private System.Windows.Forms.Panel addReplacePanel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button helpButton;
        private DxpHelpProvider helpProvider;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.ComboBox addColumnsNamesComboBox;
        private System.Windows.Forms.Label columNamesLabel;
        private System.Windows.Forms.ComboBox replaceColumnsComboBox;
        private System.Windows.Forms.Label resultLabel;

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NormalizationTransformationDialog));
            this.replaceColumnsButton = new System.Windows.Forms.RadioButton();
            this.addColumnsButton = new System.Windows.Forms.RadioButton();
            this.normalizationMethodComboBox = new System.Windows.Forms.ComboBox();
            this.normalizationMethodLabel = new System.Windows.Forms.Label();
            this.baseLineColumnComboBox = new System.Windows.Forms.ComboBox();
            this.baseLineColumnLabel = new System.Windows.Forms.Label();
            this.percentageLabel = new System.Windows.Forms.Label();
            this.percentageTextBox = new System.Windows.Forms.TextBox();
            this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.normalizationMethodBox = new System.Windows.Forms.GroupBox();
            this.addReplacePanel = new System.Windows.Forms.Panel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.columNamesLabel = new System.Windows.Forms.Label();
            this.addColumnsNamesComboBox = new System.Windows.Forms.ComboBox();
            this.replaceColumnsComboBox = new System.Windows.Forms.ComboBox();
            this.simpleSelectColumnsControl1 = new SimpleSelectColumnsControl();
            this.helpProvider = new DxpHelpProvider();
            this.resultLabel = new System.Windows.Forms.Label();
            this.normalizationMethodBox.SuspendLayout();
            this.addReplacePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // replaceColumnsButton
            // 
            resources.ApplyResources(this.replaceColumnsButton, "replaceColumnsButton");
            this.replaceColumnsButton.Name = "replaceColumnsButton";
            this.replaceColumnsButton.TabStop = true;
            this.replaceColumnsButton.UseVisualStyleBackColor = true;
            // 
            // addColumnsButton
            // 
            resources.ApplyResources(this.addColumnsButton, "addColumnsButton");
            this.addColumnsButton.Checked = true;
            this.addColumnsButton.Name = "addColumnsButton";
            this.addColumnsButton.TabStop = true;
            this.addColumnsButton.UseVisualStyleBackColor = true;
            this.addColumnsButton.CheckedChanged += new System.EventHandler(this.AddColumnsButton_CheckedChanged);
            // 
            // normalizationMethodComboBox
            // 
            resources.ApplyResources(this.normalizationMethodComboBox, "normalizationMethodComboBox");
            this.normalizationMethodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.normalizationMethodComboBox.FormattingEnabled = true;
            this.normalizationMethodComboBox.Name = "normalizationMethodComboBox";
            this.normalizationMethodComboBox.SelectedIndexChanged += new System.EventHandler(this.NormalizationMethodComboBox_SelectedIndexChanged);
            // 
            // normalizationMethodLabel
            // 
            resources.ApplyResources(this.normalizationMethodLabel, "normalizationMethodLabel");
            this.normalizationMethodLabel.Name = "normalizationMethodLabel";
            // 
            // baseLineColumnComboBox
            // 
            resources.ApplyResources(this.baseLineColumnComboBox, "baseLineColumnComboBox");
            this.baseLineColumnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.baseLineColumnComboBox.FormattingEnabled = true;
            this.baseLineColumnComboBox.Name = "baseLineColumnComboBox";
            // 
            // baseLineColumnLabel
            // 
            resources.ApplyResources(this.baseLineColumnLabel, "baseLineColumnLabel");
            this.baseLineColumnLabel.Name = "baseLineColumnLabel";
            // 
            // percentageLabel
            // 
            resources.ApplyResources(this.percentageLabel, "percentageLabel");
            this.percentageLabel.Name = "percentageLabel";
            // 
            // percentageTextBox
            // 
            resources.ApplyResources(this.percentageTextBox, "percentageTextBox");
            this.percentageTextBox.MaximumSize = new System.Drawing.Size(168, 20);
            this.percentageTextBox.Name = "percentageTextBox";
            this.percentageTextBox.TextChanged += new System.EventHandler(this.PercentageTextBox_TextChanged);
            this.percentageTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.PercentageTextBox_Validating);
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.ReadOnly = true;
            this.descriptionTextBox.TabStop = false;
            // 
            // descriptionLabel
            // 
            resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
            this.descriptionLabel.Name = "descriptionLabel";
            // 
            // normalizationMethodBox
            // 
            resources.ApplyResources(this.normalizationMethodBox, "normalizationMethodBox");
            this.normalizationMethodBox.Controls.Add(this.descriptionTextBox);
            this.normalizationMethodBox.Controls.Add(this.descriptionLabel);
            this.normalizationMethodBox.Controls.Add(this.normalizationMethodComboBox);
            this.normalizationMethodBox.Controls.Add(this.normalizationMethodLabel);
            this.normalizationMethodBox.Controls.Add(this.baseLineColumnComboBox);
            this.normalizationMethodBox.Controls.Add(this.percentageTextBox);
            this.normalizationMethodBox.Controls.Add(this.baseLineColumnLabel);
            this.normalizationMethodBox.Controls.Add(this.percentageLabel);
            this.normalizationMethodBox.Name = "normalizationMethodBox";
            this.normalizationMethodBox.TabStop = false;
            // 
            // addReplacePanel
            // 
            resources.ApplyResources(this.addReplacePanel, "addReplacePanel");
            this.addReplacePanel.Controls.Add(this.addColumnsButton);
            this.addReplacePanel.Controls.Add(this.replaceColumnsButton);
            this.addReplacePanel.Name = "addReplacePanel";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // columNamesLabel
            // 
            resources.ApplyResources(this.columNamesLabel, "columNamesLabel");
            this.columNamesLabel.Name = "columNamesLabel";
            // 
            // addColumnsNamesComboBox
            // 
            resources.ApplyResources(this.addColumnsNamesComboBox, "addColumnsNamesComboBox");
            this.addColumnsNamesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.addColumnsNamesComboBox.FormattingEnabled = true;
            this.addColumnsNamesComboBox.Name = "addColumnsNamesComboBox";
            this.addColumnsNamesComboBox.SelectedIndexChanged += new System.EventHandler(this.AddColumnsNamesComboBox_SelectedIndexChanged);
            // 
            // replaceColumnsComboBox
            // 
            resources.ApplyResources(this.replaceColumnsComboBox, "replaceColumnsComboBox");
            this.replaceColumnsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.replaceColumnsComboBox.FormattingEnabled = true;
            this.replaceColumnsComboBox.Name = "replaceColumnsComboBox";
            this.replaceColumnsComboBox.TabStop = false;
            this.replaceColumnsComboBox.SelectedIndexChanged += new System.EventHandler(this.ReplaceColumnsComboBox_SelectedIndexChanged);
            // 
            // simpleSelectColumnsControl1
            // 
            resources.ApplyResources(this.simpleSelectColumnsControl1, "simpleSelectColumnsControl1");
            this.simpleSelectColumnsControl1.ColumnIncludePredicate = null;
            this.simpleSelectColumnsControl1.IncludeHierarchies = false;
            this.simpleSelectColumnsControl1.MinimumSize = new System.Drawing.Size(350, 220);
            this.simpleSelectColumnsControl1.Name = "simpleSelectColumnsControl1";
            this.simpleSelectColumnsControl1.ShowAdditionalSettingsPanel = false;
            this.simpleSelectColumnsControl1.ShowMoveUpDown = true;
            this.simpleSelectColumnsControl1.UseFilter = true;
            this.simpleSelectColumnsControl1.ExpressionsChanged += new System.EventHandler(this.SimpleSelectColumnsControl1_ExpressionsChanged);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // resultLabel
            // 
            resources.ApplyResources(this.resultLabel, "resultLabel");
            this.resultLabel.Name = "resultLabel";
            // 
            // NormalizationTransformationDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.resultLabel);
            this.Controls.Add(this.replaceColumnsComboBox);
            this.Controls.Add(this.addColumnsNamesComboBox);
            this.Controls.Add(this.columNamesLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.addReplacePanel);
            this.Controls.Add(this.normalizationMethodBox);
            this.Controls.Add(this.simpleSelectColumnsControl1);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NormalizationTransformationDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.normalizationMethodBox.ResumeLayout(false);
            this.normalizationMethodBox.PerformLayout();
            this.addReplacePanel.ResumeLayout(false);
            this.addReplacePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
