namespace Elteno.Dxp.Forms.Data.Access
{
    partial class EditParameterDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private DxpHelpProvider helpProvider;
        private System.Windows.Forms.ComboBox DataTypeComboBox;
        private System.Windows.Forms.Label DataTypeLabel;
        private System.Windows.Forms.TextBox NameTextBox;
        private System.Windows.Forms.Label NameLabel;
        private System.Windows.Forms.Button ButtonOk;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonHelp;
        private System.Windows.Forms.Label ValueTypeLabel;
        private System.Windows.Forms.RadioButton ArrayRadioButton;
        private System.Windows.Forms.RadioButton SingleValueRadioButton;
        private System.Windows.Forms.Label ExternalDataTypeLabel;
        private System.Windows.Forms.ComboBox ExternalTypeComboBox;
        private System.Windows.Forms.Panel ExternalDataTypePanel;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditParameterDialog));
            this.DataTypeComboBox = new System.Windows.Forms.ComboBox();
            this.DataTypeLabel = new System.Windows.Forms.Label();
            this.NameTextBox = new System.Windows.Forms.TextBox();
            this.NameLabel = new System.Windows.Forms.Label();
            this.ButtonOk = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonHelp = new System.Windows.Forms.Button();
            this.ValueTypeLabel = new System.Windows.Forms.Label();
            this.ArrayRadioButton = new System.Windows.Forms.RadioButton();
            this.SingleValueRadioButton = new System.Windows.Forms.RadioButton();
            this.ExternalDataTypeLabel = new System.Windows.Forms.Label();
            this.ExternalTypeComboBox = new System.Windows.Forms.ComboBox();
            this.ExternalDataTypePanel = new System.Windows.Forms.Panel();
            this.helpProvider = new DxpHelpProvider();
            this.ExternalDataTypePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // DataTypeComboBox
            // 
            resources.ApplyResources(this.DataTypeComboBox, "DataTypeComboBox");
            this.DataTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DataTypeComboBox.FormattingEnabled = true;
            this.DataTypeComboBox.Name = "DataTypeComboBox";
            this.helpProvider.SetShowHelp(this.DataTypeComboBox, ((bool)(resources.GetObject("DataTypeComboBox.ShowHelp"))));
            this.DataTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTypeComboBoxSelectedIndexChanged);
            // 
            // DataTypeLabel
            // 
            resources.ApplyResources(this.DataTypeLabel, "DataTypeLabel");
            this.DataTypeLabel.Name = "DataTypeLabel";
            this.helpProvider.SetShowHelp(this.DataTypeLabel, ((bool)(resources.GetObject("DataTypeLabel.ShowHelp"))));
            // 
            // NameTextBox
            // 
            resources.ApplyResources(this.NameTextBox, "NameTextBox");
            this.NameTextBox.Name = "NameTextBox";
            this.helpProvider.SetShowHelp(this.NameTextBox, ((bool)(resources.GetObject("NameTextBox.ShowHelp"))));
            this.NameTextBox.TextChanged += new System.EventHandler(this.NameTextBoxTextChanged);
            // 
            // NameLabel
            // 
            resources.ApplyResources(this.NameLabel, "NameLabel");
            this.NameLabel.Name = "NameLabel";
            this.helpProvider.SetShowHelp(this.NameLabel, ((bool)(resources.GetObject("NameLabel.ShowHelp"))));
            // 
            // ButtonOk
            // 
            resources.ApplyResources(this.ButtonOk, "ButtonOk");
            this.ButtonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ButtonOk.Name = "ButtonOk";
            this.helpProvider.SetShowHelp(this.ButtonOk, ((bool)(resources.GetObject("ButtonOk.ShowHelp"))));
            this.ButtonOk.UseVisualStyleBackColor = true;
            this.ButtonOk.Click += new System.EventHandler(this.ButtonOkClick);
            // 
            // ButtonCancel
            // 
            resources.ApplyResources(this.ButtonCancel, "ButtonCancel");
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Name = "ButtonCancel";
            this.helpProvider.SetShowHelp(this.ButtonCancel, ((bool)(resources.GetObject("ButtonCancel.ShowHelp"))));
            this.ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // ButtonHelp
            // 
            resources.ApplyResources(this.ButtonHelp, "ButtonHelp");
            this.ButtonHelp.Name = "ButtonHelp";
            this.helpProvider.SetShowHelp(this.ButtonHelp, ((bool)(resources.GetObject("ButtonHelp.ShowHelp"))));
            this.ButtonHelp.UseVisualStyleBackColor = true;
            this.ButtonHelp.Click += new System.EventHandler(this.ButtonHelpClick);
            // 
            // ValueTypeLabel
            // 
            resources.ApplyResources(this.ValueTypeLabel, "ValueTypeLabel");
            this.ValueTypeLabel.Name = "ValueTypeLabel";
            this.helpProvider.SetShowHelp(this.ValueTypeLabel, ((bool)(resources.GetObject("ValueTypeLabel.ShowHelp"))));
            // 
            // ArrayRadioButton
            // 
            resources.ApplyResources(this.ArrayRadioButton, "ArrayRadioButton");
            this.ArrayRadioButton.Name = "ArrayRadioButton";
            this.helpProvider.SetShowHelp(this.ArrayRadioButton, ((bool)(resources.GetObject("ArrayRadioButton.ShowHelp"))));
            this.ArrayRadioButton.UseVisualStyleBackColor = true;
            this.ArrayRadioButton.CheckedChanged += new System.EventHandler(this.ArrayRadioButtonCheckedChanged);
            // 
            // SingleValueRadioButton
            // 
            resources.ApplyResources(this.SingleValueRadioButton, "SingleValueRadioButton");
            this.SingleValueRadioButton.Checked = true;
            this.SingleValueRadioButton.Name = "SingleValueRadioButton";
            this.helpProvider.SetShowHelp(this.SingleValueRadioButton, ((bool)(resources.GetObject("SingleValueRadioButton.ShowHelp"))));
            this.SingleValueRadioButton.TabStop = true;
            this.SingleValueRadioButton.UseVisualStyleBackColor = true;
            this.SingleValueRadioButton.CheckedChanged += new System.EventHandler(this.SingleValueRadioButtonCheckedChanged);
            // 
            // ExternalDataTypeLabel
            // 
            resources.ApplyResources(this.ExternalDataTypeLabel, "ExternalDataTypeLabel");
            this.ExternalDataTypeLabel.Name = "ExternalDataTypeLabel";
            this.helpProvider.SetShowHelp(this.ExternalDataTypeLabel, ((bool)(resources.GetObject("ExternalDataTypeLabel.ShowHelp"))));
            // 
            // ExternalTypeComboBox
            // 
            resources.ApplyResources(this.ExternalTypeComboBox, "ExternalTypeComboBox");
            this.ExternalTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ExternalTypeComboBox.FormattingEnabled = true;
            this.ExternalTypeComboBox.Name = "ExternalTypeComboBox";
            this.helpProvider.SetShowHelp(this.ExternalTypeComboBox, ((bool)(resources.GetObject("ExternalTypeComboBox.ShowHelp"))));
            this.ExternalTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.ExternalTypeComboBoxSelectedIndexChanged);
            // 
            // ExternalDataTypePanel
            // 
            resources.ApplyResources(this.ExternalDataTypePanel, "ExternalDataTypePanel");
            this.ExternalDataTypePanel.Controls.Add(this.ExternalDataTypeLabel);
            this.ExternalDataTypePanel.Controls.Add(this.ExternalTypeComboBox);
            this.ExternalDataTypePanel.Name = "ExternalDataTypePanel";
            this.helpProvider.SetShowHelp(this.ExternalDataTypePanel, ((bool)(resources.GetObject("ExternalDataTypePanel.ShowHelp"))));
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // EditParameterDialog
            // 
            this.AcceptButton = this.ButtonOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.Controls.Add(this.ExternalDataTypePanel);
            this.Controls.Add(this.SingleValueRadioButton);
            this.Controls.Add(this.ArrayRadioButton);
            this.Controls.Add(this.ValueTypeLabel);
            this.Controls.Add(this.DataTypeComboBox);
            this.Controls.Add(this.DataTypeLabel);
            this.Controls.Add(this.NameTextBox);
            this.Controls.Add(this.NameLabel);
            this.Controls.Add(this.ButtonOk);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonHelp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditParameterDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ExternalDataTypePanel.ResumeLayout(false);
            this.ExternalDataTypePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
