namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    internal partial class DataFunctionsPreferenceDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataFunctionsPreferenceDialog));
            this.UseDefaultServerRadioButton = new System.Windows.Forms.RadioButton();
            this.CustomServerURLRadioButton = new System.Windows.Forms.RadioButton();
            this.CustomServerURLTextBox = new System.Windows.Forms.TextBox();
            this.EnableDebugCheckbox = new System.Windows.Forms.CheckBox();
            this.pythonFilenameTextbox = new System.Windows.Forms.TextBox();
            this.pythonExplicitExecutable = new System.Windows.Forms.RadioButton();
            this.pythonUseDefault = new System.Windows.Forms.RadioButton();
            this.tsssGroupBox = new System.Windows.Forms.GroupBox();
            this.useLocalDaldatroCheckBox = new System.Windows.Forms.CheckBox();
            this.pythonGroupBox = new System.Windows.Forms.GroupBox();
            this.pythonLocalSettingsPanel = new System.Windows.Forms.Panel();
            this.pythonHotSparesTimeOutLabel = new System.Windows.Forms.Label();
            this.pythonNoOfSpecificHotSparesLabel = new System.Windows.Forms.Label();
            this.pythonNoOfDefaultHotSparesLabel = new System.Windows.Forms.Label();
            this.pythonHotSparesTimeOut = new System.Windows.Forms.NumericUpDown();
            this.pythonNoOfSpecificHotSpares = new System.Windows.Forms.NumericUpDown();
            this.pythonNoOfDefaultHotSpares = new System.Windows.Forms.NumericUpDown();
            this.pythonUseHotSpares = new System.Windows.Forms.CheckBox();
            this.pythonAllowLocal = new System.Windows.Forms.RadioButton();
            this.pythonDisallowLocal = new System.Windows.Forms.RadioButton();
            this.ShowFxIconCheckBox = new System.Windows.Forms.CheckBox();
            this.tsssGroupBox.SuspendLayout();
            this.pythonGroupBox.SuspendLayout();
            this.pythonLocalSettingsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pythonHotSparesTimeOut)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pythonNoOfSpecificHotSpares)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pythonNoOfDefaultHotSpares)).BeginInit();
            this.SuspendLayout();
            // 
            // UseDefaultServerRadioButton
            // 
            resources.ApplyResources(this.UseDefaultServerRadioButton, "UseDefaultServerRadioButton");
            this.UseDefaultServerRadioButton.Name = "UseDefaultServerRadioButton";
            this.UseDefaultServerRadioButton.TabStop = true;
            this.UseDefaultServerRadioButton.UseVisualStyleBackColor = true;
            this.UseDefaultServerRadioButton.CheckedChanged += new System.EventHandler(this.UseDefaultServerRadioButton_CheckedChanged);
            // 
            // CustomServerURLRadioButton
            // 
            resources.ApplyResources(this.CustomServerURLRadioButton, "CustomServerURLRadioButton");
            this.CustomServerURLRadioButton.Name = "CustomServerURLRadioButton";
            this.CustomServerURLRadioButton.TabStop = true;
            this.CustomServerURLRadioButton.UseVisualStyleBackColor = true;
            // 
            // CustomServerURLTextBox
            // 
            resources.ApplyResources(this.CustomServerURLTextBox, "CustomServerURLTextBox");
            this.CustomServerURLTextBox.Name = "CustomServerURLTextBox";
            // 
            // EnableDebugCheckbox
            // 
            resources.ApplyResources(this.EnableDebugCheckbox, "EnableDebugCheckbox");
            this.EnableDebugCheckbox.Name = "EnableDebugCheckbox";
            this.EnableDebugCheckbox.UseVisualStyleBackColor = true;
            // 
            // pythonFilenameTextbox
            // 
            resources.ApplyResources(this.pythonFilenameTextbox, "pythonFilenameTextbox");
            this.pythonFilenameTextbox.Name = "pythonFilenameTextbox";
            // 
            // pythonExplicitExecutable
            // 
            resources.ApplyResources(this.pythonExplicitExecutable, "pythonExplicitExecutable");
            this.pythonExplicitExecutable.Name = "pythonExplicitExecutable";
            this.pythonExplicitExecutable.UseVisualStyleBackColor = true;
            // 
            // pythonUseDefault
            // 
            resources.ApplyResources(this.pythonUseDefault, "pythonUseDefault");
            this.pythonUseDefault.Name = "pythonUseDefault";
            this.pythonUseDefault.UseVisualStyleBackColor = true;
            this.pythonUseDefault.CheckedChanged += new System.EventHandler(this.UseDefaultPythonRadioButton_CheckedChanged);
            // 
            // tsssGroupBox
            // 
            resources.ApplyResources(this.tsssGroupBox, "tsssGroupBox");
            this.tsssGroupBox.Controls.Add(this.useLocalDaldatroCheckBox);
            this.tsssGroupBox.Controls.Add(this.UseDefaultServerRadioButton);
            this.tsssGroupBox.Controls.Add(this.CustomServerURLRadioButton);
            this.tsssGroupBox.Controls.Add(this.CustomServerURLTextBox);
            this.tsssGroupBox.Name = "tsssGroupBox";
            this.tsssGroupBox.TabStop = false;
            // 
            // useLocalDaldatroCheckBox
            // 
            resources.ApplyResources(this.useLocalDaldatroCheckBox, "useLocalDaldatroCheckBox");
            this.useLocalDaldatroCheckBox.Name = "useLocalDaldatroCheckBox";
            this.useLocalDaldatroCheckBox.UseVisualStyleBackColor = true;
            // 
            // pythonGroupBox
            // 
            resources.ApplyResources(this.pythonGroupBox, "pythonGroupBox");
            this.pythonGroupBox.Controls.Add(this.pythonLocalSettingsPanel);
            this.pythonGroupBox.Controls.Add(this.pythonAllowLocal);
            this.pythonGroupBox.Controls.Add(this.pythonDisallowLocal);
            this.pythonGroupBox.Name = "pythonGroupBox";
            this.pythonGroupBox.TabStop = false;
            // 
            // pythonLocalSettingsPanel
            // 
            resources.ApplyResources(this.pythonLocalSettingsPanel, "pythonLocalSettingsPanel");
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonHotSparesTimeOutLabel);
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonNoOfSpecificHotSparesLabel);
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonNoOfDefaultHotSparesLabel);
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonHotSparesTimeOut);
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonNoOfSpecificHotSpares);
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonNoOfDefaultHotSpares);
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonUseHotSpares);
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonFilenameTextbox);
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonUseDefault);
            this.pythonLocalSettingsPanel.Controls.Add(this.pythonExplicitExecutable);
            this.pythonLocalSettingsPanel.Name = "pythonLocalSettingsPanel";
            // 
            // pythonHotSparesTimeOutLabel
            // 
            resources.ApplyResources(this.pythonHotSparesTimeOutLabel, "pythonHotSparesTimeOutLabel");
            this.pythonHotSparesTimeOutLabel.Name = "pythonHotSparesTimeOutLabel";
            // 
            // pythonNoOfSpecificHotSparesLabel
            // 
            resources.ApplyResources(this.pythonNoOfSpecificHotSparesLabel, "pythonNoOfSpecificHotSparesLabel");
            this.pythonNoOfSpecificHotSparesLabel.Name = "pythonNoOfSpecificHotSparesLabel";
            // 
            // pythonNoOfDefaultHotSparesLabel
            // 
            resources.ApplyResources(this.pythonNoOfDefaultHotSparesLabel, "pythonNoOfDefaultHotSparesLabel");
            this.pythonNoOfDefaultHotSparesLabel.Name = "pythonNoOfDefaultHotSparesLabel";
            // 
            // pythonHotSparesTimeOut
            // 
            resources.ApplyResources(this.pythonHotSparesTimeOut, "pythonHotSparesTimeOut");
            this.pythonHotSparesTimeOut.Maximum = new decimal(new int[] { 7200, 0, 0, 0 });
            this.pythonHotSparesTimeOut.Minimum = new decimal(new int[] { 15, 0, 0, 0 });
            this.pythonHotSparesTimeOut.Name = "pythonHotSparesTimeOut";
            this.pythonHotSparesTimeOut.Value = new decimal(new int[] { 600, 0, 0, 0 });
            // 
            // pythonNoOfSpecificHotSpares
            // 
            resources.ApplyResources(this.pythonNoOfSpecificHotSpares, "pythonNoOfSpecificHotSpares");
            this.pythonNoOfSpecificHotSpares.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.pythonNoOfSpecificHotSpares.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.pythonNoOfSpecificHotSpares.Name = "pythonNoOfSpecificHotSpares";
            this.pythonNoOfSpecificHotSpares.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // pythonNoOfDefaultHotSpares
            // 
            resources.ApplyResources(this.pythonNoOfDefaultHotSpares, "pythonNoOfDefaultHotSpares");
            this.pythonNoOfDefaultHotSpares.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.pythonNoOfDefaultHotSpares.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.pythonNoOfDefaultHotSpares.Name = "pythonNoOfDefaultHotSpares";
            this.pythonNoOfDefaultHotSpares.Value = new decimal(new int[] { 3, 0, 0, 0 });
            // 
            // pythonUseHotSpares
            // 
            resources.ApplyResources(this.pythonUseHotSpares, "pythonUseHotSpares");
            this.pythonUseHotSpares.Name = "pythonUseHotSpares";
            this.pythonUseHotSpares.UseVisualStyleBackColor = true;
            this.pythonUseHotSpares.CheckedChanged += new System.EventHandler(this.PythonUseHotSpares_CheckedChanged);
            // 
            // pythonAllowLocal
            // 
            resources.ApplyResources(this.pythonAllowLocal, "pythonAllowLocal");
            this.pythonAllowLocal.Name = "pythonAllowLocal";
            this.pythonAllowLocal.UseVisualStyleBackColor = true;
            this.pythonAllowLocal.CheckedChanged += new System.EventHandler(this.PythonAllowLocal_CheckedChanged);
            // 
            // pythonDisallowLocal
            // 
            resources.ApplyResources(this.pythonDisallowLocal, "pythonDisallowLocal");
            this.pythonDisallowLocal.Name = "pythonDisallowLocal";
            this.pythonDisallowLocal.UseVisualStyleBackColor = true;
            this.pythonDisallowLocal.CheckedChanged += new System.EventHandler(this.PythonDisallowLocal_CheckedChanged);
            // 
            // ShowFxIconCheckBox
            // 
            resources.ApplyResources(this.ShowFxIconCheckBox, "ShowFxIconCheckBox");
            this.ShowFxIconCheckBox.Name = "ShowFxIconCheckBox";
            this.ShowFxIconCheckBox.UseVisualStyleBackColor = true;
            // 
            // DataFunctionsPreferenceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ShowFxIconCheckBox);
            this.Controls.Add(this.pythonGroupBox);
            this.Controls.Add(this.tsssGroupBox);
            this.Controls.Add(this.EnableDebugCheckbox);
            this.Name = "DataFunctionsPreferenceDialog";
            this.Validated += new System.EventHandler(this.DataFunctionsPreferenceDialog_Validated);
            this.tsssGroupBox.ResumeLayout(false);
            this.tsssGroupBox.PerformLayout();
            this.pythonGroupBox.ResumeLayout(false);
            this.pythonGroupBox.PerformLayout();
            this.pythonLocalSettingsPanel.ResumeLayout(false);
            this.pythonLocalSettingsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pythonHotSparesTimeOut)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pythonNoOfSpecificHotSpares)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pythonNoOfDefaultHotSpares)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton UseDefaultServerRadioButton;
        private System.Windows.Forms.RadioButton CustomServerURLRadioButton;
        private System.Windows.Forms.TextBox CustomServerURLTextBox;
        private System.Windows.Forms.CheckBox EnableDebugCheckbox;
        private System.Windows.Forms.TextBox pythonFilenameTextbox;
        private System.Windows.Forms.RadioButton pythonExplicitExecutable;
        private System.Windows.Forms.RadioButton pythonUseDefault;
        private System.Windows.Forms.GroupBox tsssGroupBox;
        private System.Windows.Forms.GroupBox pythonGroupBox;
        private System.Windows.Forms.RadioButton pythonDisallowLocal;
        private System.Windows.Forms.CheckBox ShowFxIconCheckBox;
        private System.Windows.Forms.Panel pythonLocalSettingsPanel;
        private System.Windows.Forms.RadioButton pythonAllowLocal;
        private System.Windows.Forms.Label pythonHotSparesTimeOutLabel;
        private System.Windows.Forms.Label pythonNoOfSpecificHotSparesLabel;
        private System.Windows.Forms.Label pythonNoOfDefaultHotSparesLabel;
        private System.Windows.Forms.NumericUpDown pythonHotSparesTimeOut;
        private System.Windows.Forms.NumericUpDown pythonNoOfSpecificHotSpares;
        private System.Windows.Forms.NumericUpDown pythonNoOfDefaultHotSpares;
        private System.Windows.Forms.CheckBox pythonUseHotSpares;
        private System.Windows.Forms.CheckBox useLocalDaldatroCheckBox;
    }
}
