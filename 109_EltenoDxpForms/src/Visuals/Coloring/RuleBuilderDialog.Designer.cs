namespace Elteno.Dxp.Forms.Visuals.Coloring
{
    partial class RuleBuilderDialog
    {
        private System.ComponentModel.IContainer components = null;

        private DxpHelpProvider helpProvider;
        private System.Windows.Forms.Label shapeLabel;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label conditionValueLabel;
        private System.Windows.Forms.ComboBox ruleTypeComboBox;
        private System.Windows.Forms.Label valueTypeLabel;
        private Elteno.Dxp.Forms.Visuals.ColorComboBox colorComboBox;
        private System.Windows.Forms.Label startColorLabel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel rulePanel;
        private System.Windows.Forms.Panel colorPanel;
        private System.Windows.Forms.Panel symbolPanel;
        private System.Windows.Forms.Panel buttonPanel;
        private Elteno.Dxp.Forms.Visuals.Coloring.ValuePickerControl startValuePickerControl;
        private Elteno.Dxp.Forms.Visuals.ShapeComboBox shapeComboBox;
        private Elteno.Dxp.Forms.Visuals.Coloring.ValuePickerControl endValuePickerControl;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Panel fontStylePanel;
        private Elteno.Dxp.Forms.Visuals.FontStyleComboBox fontStyleComboBox;
        private System.Windows.Forms.Label fontStyleLabel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label TrayLabel;
        private Elteno.Dxp.Forms.Visuals.AxisTrayControl axisTrayControl;
        private System.Windows.Forms.Panel filterPanel;
        private System.Windows.Forms.Label filterLabel;
        private System.Windows.Forms.CheckBox evaluatePerTrellisCheckBox;
        private System.Windows.Forms.RadioButton hideRadioButton;
        private System.Windows.Forms.RadioButton showRadioButton;
        private System.Windows.Forms.Panel trellisOptionPanel;
        private System.Windows.Forms.Panel displayNamePanel;
        private System.Windows.Forms.Label displayNameLabel;
        private System.Windows.Forms.TextBox displayNameTextBox;
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        System.Windows.Forms.Application.RemoveMessageFilter(this);
        if (components != null) {
          components.Dispose();
          components = null;
        }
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RuleBuilderDialog));
            this.shapeLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.conditionValueLabel = new System.Windows.Forms.Label();
            this.ruleTypeComboBox = new System.Windows.Forms.ComboBox();
            this.valueTypeLabel = new System.Windows.Forms.Label();
            this.startColorLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.TrayLabel = new System.Windows.Forms.Label();
            this.axisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.rulePanel = new System.Windows.Forms.Panel();
            this.endValuePickerControl = new Elteno.Dxp.Forms.Visuals.Coloring.ValuePickerControl();
            this.startValuePickerControl = new Elteno.Dxp.Forms.Visuals.Coloring.ValuePickerControl();
            this.colorPanel = new System.Windows.Forms.Panel();
            this.colorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
            this.symbolPanel = new System.Windows.Forms.Panel();
            this.shapeComboBox = new Elteno.Dxp.Forms.Visuals.ShapeComboBox();
            this.fontStylePanel = new System.Windows.Forms.Panel();
            this.fontStyleComboBox = new Elteno.Dxp.Forms.Visuals.FontStyleComboBox();
            this.fontStyleLabel = new System.Windows.Forms.Label();
            this.filterPanel = new System.Windows.Forms.Panel();
            this.hideRadioButton = new System.Windows.Forms.RadioButton();
            this.showRadioButton = new System.Windows.Forms.RadioButton();
            this.filterLabel = new System.Windows.Forms.Label();
            this.trellisOptionPanel = new System.Windows.Forms.Panel();
            this.evaluatePerTrellisCheckBox = new System.Windows.Forms.CheckBox();
            this.displayNamePanel = new System.Windows.Forms.Panel();
            this.displayNameLabel = new System.Windows.Forms.Label();
            this.displayNameTextBox = new System.Windows.Forms.TextBox();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.rulePanel.SuspendLayout();
            this.colorPanel.SuspendLayout();
            this.symbolPanel.SuspendLayout();
            this.fontStylePanel.SuspendLayout();
            this.filterPanel.SuspendLayout();
            this.trellisOptionPanel.SuspendLayout();
            this.displayNamePanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // shapeLabel
            // 
            resources.ApplyResources(this.shapeLabel, "shapeLabel");
            this.shapeLabel.Name = "shapeLabel";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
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
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // conditionValueLabel
            // 
            resources.ApplyResources(this.conditionValueLabel, "conditionValueLabel");
            this.conditionValueLabel.Name = "conditionValueLabel";
            // 
            // ruleTypeComboBox
            // 
            this.ruleTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ruleTypeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ruleTypeComboBox, "ruleTypeComboBox");
            this.ruleTypeComboBox.Name = "ruleTypeComboBox";
            this.ruleTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.ComparisonOperatorComboBox_SelectedIndexChanged);
            // 
            // valueTypeLabel
            // 
            resources.ApplyResources(this.valueTypeLabel, "valueTypeLabel");
            this.valueTypeLabel.Name = "valueTypeLabel";
            // 
            // startColorLabel
            // 
            resources.ApplyResources(this.startColorLabel, "startColorLabel");
            this.startColorLabel.Name = "startColorLabel";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.panel1);
            this.flowLayoutPanel1.Controls.Add(this.rulePanel);
            this.flowLayoutPanel1.Controls.Add(this.colorPanel);
            this.flowLayoutPanel1.Controls.Add(this.symbolPanel);
            this.flowLayoutPanel1.Controls.Add(this.fontStylePanel);
            this.flowLayoutPanel1.Controls.Add(this.filterPanel);
            this.flowLayoutPanel1.Controls.Add(this.trellisOptionPanel);
            this.flowLayoutPanel1.Controls.Add(this.displayNamePanel);
            this.flowLayoutPanel1.Controls.Add(this.buttonPanel);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.TrayLabel);
            this.panel1.Controls.Add(this.axisTrayControl);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // TrayLabel
            // 
            resources.ApplyResources(this.TrayLabel, "TrayLabel");
            this.TrayLabel.Name = "TrayLabel";
            // 
            // axisTrayControl
            // 
            this.axisTrayControl.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
            this.axisTrayControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.axisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControl.Centered = false;
            this.axisTrayControl.DisplayExpression = false;
            this.axisTrayControl.ExcludeExpressionAlias = false;
            this.axisTrayControl.Name = "axisTrayControl";
            this.axisTrayControl.PreventDrag = false;
            this.axisTrayControl.ShowBorder = true;
            this.axisTrayControl.ShowCumulativeSum = false;
            this.axisTrayControl.Vertical = false;
            // 
            // rulePanel
            // 
            this.rulePanel.Controls.Add(this.ruleTypeComboBox);
            this.rulePanel.Controls.Add(this.valueTypeLabel);
            this.rulePanel.Controls.Add(this.endValuePickerControl);
            this.rulePanel.Controls.Add(this.conditionValueLabel);
            this.rulePanel.Controls.Add(this.startValuePickerControl);
            this.rulePanel.Controls.Add(this.label2);
            resources.ApplyResources(this.rulePanel, "rulePanel");
            this.rulePanel.Name = "rulePanel";
            // 
            // endValuePickerControl
            // 
            this.endValuePickerControl.BackColor = System.Drawing.SystemColors.Window;
            this.endValuePickerControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.endValuePickerControl.ExpressionMode = Elteno.Dxp.Application.Visuals.ConditionalColoring.RuleExpressionMode.Custom;
            resources.ApplyResources(this.endValuePickerControl, "endValuePickerControl");
            this.endValuePickerControl.Name = "endValuePickerControl";
            this.endValuePickerControl.PickerMode = Elteno.Dxp.Application.Visuals.ConditionalColoring.PickerMode.Unknown;
            // 
            // startValuePickerControl
            // 
            this.startValuePickerControl.BackColor = System.Drawing.SystemColors.Window;
            this.startValuePickerControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.startValuePickerControl.ExpressionMode = Elteno.Dxp.Application.Visuals.ConditionalColoring.RuleExpressionMode.Custom;
            resources.ApplyResources(this.startValuePickerControl, "startValuePickerControl");
            this.startValuePickerControl.Name = "startValuePickerControl";
            this.startValuePickerControl.PickerMode = Elteno.Dxp.Application.Visuals.ConditionalColoring.PickerMode.Unknown;
            // 
            // colorPanel
            // 
            this.colorPanel.Controls.Add(this.startColorLabel);
            this.colorPanel.Controls.Add(this.colorComboBox);
            resources.ApplyResources(this.colorPanel, "colorPanel");
            this.colorPanel.Name = "colorPanel";
            // 
            // colorComboBox
            // 
            this.colorComboBox.Color = System.Drawing.Color.Empty;
            this.colorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.colorComboBox.DropDownHeight = 1;
            this.colorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.colorComboBox.DropDownWidth = 1;
            this.colorComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.colorComboBox, "colorComboBox");
            this.colorComboBox.Name = "colorComboBox";
            // 
            // symbolPanel
            // 
            this.symbolPanel.Controls.Add(this.shapeComboBox);
            this.symbolPanel.Controls.Add(this.shapeLabel);
            resources.ApplyResources(this.symbolPanel, "symbolPanel");
            this.symbolPanel.Name = "symbolPanel";
            // 
            // shapeComboBox
            // 
            this.shapeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.shapeComboBox.DropDownHeight = 1;
            this.shapeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.shapeComboBox.DropDownWidth = 1;
            this.shapeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.shapeComboBox, "shapeComboBox");
            this.shapeComboBox.Name = "shapeComboBox";
            // 
            // fontStylePanel
            // 
            this.fontStylePanel.Controls.Add(this.fontStyleComboBox);
            this.fontStylePanel.Controls.Add(this.fontStyleLabel);
            resources.ApplyResources(this.fontStylePanel, "fontStylePanel");
            this.fontStylePanel.Name = "fontStylePanel";
            // 
            // fontStyleComboBox
            // 
            this.fontStyleComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.fontStyleComboBox.DropDownHeight = 1;
            this.fontStyleComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fontStyleComboBox.DropDownWidth = 1;
            this.fontStyleComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.fontStyleComboBox, "fontStyleComboBox");
            this.fontStyleComboBox.Name = "fontStyleComboBox";
            // 
            // fontStyleLabel
            // 
            resources.ApplyResources(this.fontStyleLabel, "fontStyleLabel");
            this.fontStyleLabel.Name = "fontStyleLabel";
            // 
            // filterPanel
            // 
            this.filterPanel.Controls.Add(this.hideRadioButton);
            this.filterPanel.Controls.Add(this.showRadioButton);
            this.filterPanel.Controls.Add(this.filterLabel);
            resources.ApplyResources(this.filterPanel, "filterPanel");
            this.filterPanel.Name = "filterPanel";
            // 
            // hideRadioButton
            // 
            resources.ApplyResources(this.hideRadioButton, "hideRadioButton");
            this.hideRadioButton.Name = "hideRadioButton";
            this.hideRadioButton.TabStop = true;
            this.hideRadioButton.UseVisualStyleBackColor = true;
            // 
            // showRadioButton
            // 
            resources.ApplyResources(this.showRadioButton, "showRadioButton");
            this.showRadioButton.Name = "showRadioButton";
            this.showRadioButton.TabStop = true;
            this.showRadioButton.UseVisualStyleBackColor = true;
            // 
            // filterLabel
            // 
            resources.ApplyResources(this.filterLabel, "filterLabel");
            this.filterLabel.Name = "filterLabel";
            // 
            // trellisOptionPanel
            // 
            this.trellisOptionPanel.Controls.Add(this.evaluatePerTrellisCheckBox);
            resources.ApplyResources(this.trellisOptionPanel, "trellisOptionPanel");
            this.trellisOptionPanel.Name = "trellisOptionPanel";
            // 
            // evaluatePerTrellisCheckBox
            // 
            resources.ApplyResources(this.evaluatePerTrellisCheckBox, "evaluatePerTrellisCheckBox");
            this.evaluatePerTrellisCheckBox.Name = "evaluatePerTrellisCheckBox";
            this.evaluatePerTrellisCheckBox.UseVisualStyleBackColor = true;
            // 
            // displayNamePanel
            // 
            this.displayNamePanel.Controls.Add(this.displayNameLabel);
            this.displayNamePanel.Controls.Add(this.displayNameTextBox);
            resources.ApplyResources(this.displayNamePanel, "displayNamePanel");
            this.displayNamePanel.Name = "displayNamePanel";
            this.helpProvider.SetShowHelp(this.displayNamePanel, ((bool)(resources.GetObject("displayNamePanel.ShowHelp"))));
            // 
            // displayNameLabel
            // 
            resources.ApplyResources(this.displayNameLabel, "displayNameLabel");
            this.displayNameLabel.Name = "displayNameLabel";
            // 
            // displayNameTextBox
            // 
            resources.ApplyResources(this.displayNameTextBox, "displayNameTextBox");
            this.displayNameTextBox.Name = "displayNameTextBox";
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.helpButton);
            this.buttonPanel.Controls.Add(this.okButton);
            this.buttonPanel.Controls.Add(this.cancelButton);
            resources.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.Name = "buttonPanel";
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
            // RuleBuilderDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RuleBuilderDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.flowLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.rulePanel.ResumeLayout(false);
            this.rulePanel.PerformLayout();
            this.colorPanel.ResumeLayout(false);
            this.colorPanel.PerformLayout();
            this.symbolPanel.ResumeLayout(false);
            this.symbolPanel.PerformLayout();
            this.fontStylePanel.ResumeLayout(false);
            this.fontStylePanel.PerformLayout();
            this.filterPanel.ResumeLayout(false);
            this.filterPanel.PerformLayout();
            this.trellisOptionPanel.ResumeLayout(false);
            this.trellisOptionPanel.PerformLayout();
            this.displayNamePanel.ResumeLayout(false);
            this.displayNamePanel.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion
    }

     
}
