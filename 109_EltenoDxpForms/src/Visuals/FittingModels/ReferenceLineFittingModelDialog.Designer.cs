namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
    internal partial class ReferenceLineFittingModelDialog
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton lineAtValueRadioButton;
        private System.Windows.Forms.RadioButton lineAtCustomExpressionRadioButton;
        private System.Windows.Forms.RadioButton lineAtAggregatedValueRadioButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TextBox valueTextBox;
        private System.Windows.Forms.ComboBox aggregationMethodComboBox;
        private System.Windows.Forms.TextBox expressionTextBox;
        private System.Windows.Forms.Button editExpressionButton;
        private System.Windows.Forms.GroupBox linePositionGroupBox;
        private System.Windows.Forms.Label lineLabelLabel;
        private System.Windows.Forms.RadioButton automaticLabelRadioButton;
        private System.Windows.Forms.RadioButton customLabelRadioButton;
        private System.Windows.Forms.TextBox customLabelTextBox;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.CheckBox useAxisTransformCheckBox;
        private System.Windows.Forms.RadioButton lineAtColumnPropertyValueRadioButton;
        private System.Windows.Forms.ComboBox columnPropertyComboBox;
        private DxpHelpProvider helpProvider;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReferenceLineFittingModelDialog));
            this.lineAtValueRadioButton = new System.Windows.Forms.RadioButton();
            this.lineAtCustomExpressionRadioButton = new System.Windows.Forms.RadioButton();
            this.lineAtAggregatedValueRadioButton = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.valueTextBox = new System.Windows.Forms.TextBox();
            this.aggregationMethodComboBox = new System.Windows.Forms.ComboBox();
            this.expressionTextBox = new System.Windows.Forms.TextBox();
            this.editExpressionButton = new System.Windows.Forms.Button();
            this.linePositionGroupBox = new System.Windows.Forms.GroupBox();
            this.lineAtColumnPropertyValueRadioButton = new System.Windows.Forms.RadioButton();
            this.columnPropertyComboBox = new System.Windows.Forms.ComboBox();
            this.useAxisTransformCheckBox = new System.Windows.Forms.CheckBox();
            this.lineLabelLabel = new System.Windows.Forms.Label();
            this.automaticLabelRadioButton = new System.Windows.Forms.RadioButton();
            this.customLabelRadioButton = new System.Windows.Forms.RadioButton();
            this.customLabelTextBox = new System.Windows.Forms.TextBox();
            this.helpButton = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.helpProvider = new DxpHelpProvider();
            this.linePositionGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // lineAtValueRadioButton
            // 
            resources.ApplyResources(this.lineAtValueRadioButton, "lineAtValueRadioButton");
            this.lineAtValueRadioButton.CausesValidation = false;
            this.lineAtValueRadioButton.Name = "lineAtValueRadioButton";
            this.lineAtValueRadioButton.TabStop = true;
            this.lineAtValueRadioButton.UseVisualStyleBackColor = true;
            this.lineAtValueRadioButton.CheckedChanged += new System.EventHandler(this.lineAtValueRadioButton_CheckedChanged);
            // 
            // lineAtCustomExpressionRadioButton
            // 
            resources.ApplyResources(this.lineAtCustomExpressionRadioButton, "lineAtCustomExpressionRadioButton");
            this.lineAtCustomExpressionRadioButton.CausesValidation = false;
            this.lineAtCustomExpressionRadioButton.Name = "lineAtCustomExpressionRadioButton";
            this.lineAtCustomExpressionRadioButton.TabStop = true;
            this.lineAtCustomExpressionRadioButton.UseVisualStyleBackColor = true;
            this.lineAtCustomExpressionRadioButton.CheckedChanged += new System.EventHandler(this.lineAtCustomExpressionRadioButton_CheckedChanged);
            // 
            // lineAtAggregatedValueRadioButton
            // 
            resources.ApplyResources(this.lineAtAggregatedValueRadioButton, "lineAtAggregatedValueRadioButton");
            this.lineAtAggregatedValueRadioButton.CausesValidation = false;
            this.lineAtAggregatedValueRadioButton.Name = "lineAtAggregatedValueRadioButton";
            this.lineAtAggregatedValueRadioButton.TabStop = true;
            this.lineAtAggregatedValueRadioButton.UseVisualStyleBackColor = true;
            this.lineAtAggregatedValueRadioButton.CheckedChanged += new System.EventHandler(this.lineAtAggregatedValueRadioButton_CheckedChanged);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.CausesValidation = false;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // valueTextBox
            // 
            resources.ApplyResources(this.valueTextBox, "valueTextBox");
            this.valueTextBox.Name = "valueTextBox";
            // 
            // aggregationMethodComboBox
            // 
            resources.ApplyResources(this.aggregationMethodComboBox, "aggregationMethodComboBox");
            this.aggregationMethodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.aggregationMethodComboBox.Name = "aggregationMethodComboBox";
            this.aggregationMethodComboBox.SelectedIndexChanged += new System.EventHandler(this.aggregationMethodComboBox_SelectedIndexChanged);
            // 
            // expressionTextBox
            // 
            resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
            this.expressionTextBox.Name = "expressionTextBox";
            this.expressionTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.expressionTextBox_Validating);
            // 
            // editExpressionButton
            // 
            resources.ApplyResources(this.editExpressionButton, "editExpressionButton");
            this.editExpressionButton.CausesValidation = false;
            this.editExpressionButton.Name = "editExpressionButton";
            this.editExpressionButton.UseVisualStyleBackColor = true;
            this.editExpressionButton.Click += new System.EventHandler(this.editExpressionButton_Click);
            // 
            // linePositionGroupBox
            // 
            resources.ApplyResources(this.linePositionGroupBox, "linePositionGroupBox");
            this.linePositionGroupBox.Controls.Add(this.lineAtColumnPropertyValueRadioButton);
            this.linePositionGroupBox.Controls.Add(this.columnPropertyComboBox);
            this.linePositionGroupBox.Controls.Add(this.useAxisTransformCheckBox);
            this.linePositionGroupBox.Controls.Add(this.lineAtValueRadioButton);
            this.linePositionGroupBox.Controls.Add(this.editExpressionButton);
            this.linePositionGroupBox.Controls.Add(this.valueTextBox);
            this.linePositionGroupBox.Controls.Add(this.expressionTextBox);
            this.linePositionGroupBox.Controls.Add(this.lineAtAggregatedValueRadioButton);
            this.linePositionGroupBox.Controls.Add(this.aggregationMethodComboBox);
            this.linePositionGroupBox.Controls.Add(this.lineAtCustomExpressionRadioButton);
            this.linePositionGroupBox.Name = "linePositionGroupBox";
            this.linePositionGroupBox.TabStop = false;
            // 
            // lineAtColumnPropertyValueRadioButton
            // 
            resources.ApplyResources(this.lineAtColumnPropertyValueRadioButton, "lineAtColumnPropertyValueRadioButton");
            this.lineAtColumnPropertyValueRadioButton.CausesValidation = false;
            this.lineAtColumnPropertyValueRadioButton.Name = "lineAtColumnPropertyValueRadioButton";
            this.lineAtColumnPropertyValueRadioButton.TabStop = true;
            this.lineAtColumnPropertyValueRadioButton.UseVisualStyleBackColor = true;
            this.lineAtColumnPropertyValueRadioButton.CheckedChanged += new System.EventHandler(this.lineAtColumnPropertyValueRadioButton_CheckedChanged);
            // 
            // columnPropertyComboBox
            // 
            resources.ApplyResources(this.columnPropertyComboBox, "columnPropertyComboBox");
            this.columnPropertyComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.columnPropertyComboBox.Name = "columnPropertyComboBox";
            this.columnPropertyComboBox.SelectedIndexChanged += new System.EventHandler(this.columnPropertyComboBox_SelectedIndexChanged);
            // 
            // useAxisTransformCheckBox
            // 
            resources.ApplyResources(this.useAxisTransformCheckBox, "useAxisTransformCheckBox");
            this.useAxisTransformCheckBox.Name = "useAxisTransformCheckBox";
            this.useAxisTransformCheckBox.UseVisualStyleBackColor = true;
            // 
            // lineLabelLabel
            // 
            resources.ApplyResources(this.lineLabelLabel, "lineLabelLabel");
            this.lineLabelLabel.Name = "lineLabelLabel";
            // 
            // automaticLabelRadioButton
            // 
            resources.ApplyResources(this.automaticLabelRadioButton, "automaticLabelRadioButton");
            this.automaticLabelRadioButton.Name = "automaticLabelRadioButton";
            this.automaticLabelRadioButton.TabStop = true;
            this.automaticLabelRadioButton.UseVisualStyleBackColor = true;
            this.automaticLabelRadioButton.CheckedChanged += new System.EventHandler(this.defaultLabelRadioButton_CheckedChanged);
            // 
            // customLabelRadioButton
            // 
            resources.ApplyResources(this.customLabelRadioButton, "customLabelRadioButton");
            this.customLabelRadioButton.Name = "customLabelRadioButton";
            this.customLabelRadioButton.TabStop = true;
            this.customLabelRadioButton.UseVisualStyleBackColor = true;
            this.customLabelRadioButton.CheckedChanged += new System.EventHandler(this.customLabelRadioButton_CheckedChanged);
            // 
            // customLabelTextBox
            // 
            resources.ApplyResources(this.customLabelTextBox, "customLabelTextBox");
            this.customLabelTextBox.Name = "customLabelTextBox";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.CausesValidation = false;
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // ReferenceLineFittingModelDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.customLabelTextBox);
            this.Controls.Add(this.customLabelRadioButton);
            this.Controls.Add(this.automaticLabelRadioButton);
            this.Controls.Add(this.lineLabelLabel);
            this.Controls.Add(this.linePositionGroupBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReferenceLineFittingModelDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowInTaskbar = false;
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ReferenceLineFittingModelDialog_HelpRequested);
            this.linePositionGroupBox.ResumeLayout(false);
            this.linePositionGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
