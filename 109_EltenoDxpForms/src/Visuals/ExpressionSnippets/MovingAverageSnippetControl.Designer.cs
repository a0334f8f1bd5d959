namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
    partial class MovingAverageSnippetControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MovingAverageSnippetControl));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.windowSizeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.axisNameComboBox = new Elteno.Dxp.Forms.Visuals.ExpressionSnippets.AxisNameComboBox();
            this.excludeIncompleteValuesCheckBox = new System.Windows.Forms.CheckBox();
            this.hideEmptyValuesButton = new Elteno.Dxp.Forms.Visuals.ExpressionSnippets.HideEmptyValuesButton();
            this.showHideRulePropertiesButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.windowSizeNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // windowSizeNumericUpDown
            // 
            resources.ApplyResources(this.windowSizeNumericUpDown, "windowSizeNumericUpDown");
            this.windowSizeNumericUpDown.Name = "windowSizeNumericUpDown";
            this.windowSizeNumericUpDown.ValueChanged += new System.EventHandler(this.WindowSizeNumericUpDownValueChanged);
            // 
            // axisNameComboBox
            // 
            this.axisNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.axisNameComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.axisNameComboBox, "axisNameComboBox");
            this.axisNameComboBox.Name = "axisNameComboBox";
            this.axisNameComboBox.OnAxisChangedCallback = null;
            // 
            // excludeIncompleteValuesCheckBox
            // 
            resources.ApplyResources(this.excludeIncompleteValuesCheckBox, "excludeIncompleteValuesCheckBox");
            this.excludeIncompleteValuesCheckBox.Name = "excludeIncompleteValuesCheckBox";
            this.excludeIncompleteValuesCheckBox.UseVisualStyleBackColor = true;
            // 
            // hideEmptyValuesButton
            // 
            resources.ApplyResources(this.hideEmptyValuesButton, "hideEmptyValuesButton");
            this.hideEmptyValuesButton.Name = "hideEmptyValuesButton";
            this.hideEmptyValuesButton.UseVisualStyleBackColor = true;
            // 
            // showHideRulePropertiesButton
            // 
            this.showHideRulePropertiesButton.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.showHideRulePropertiesButton, "showHideRulePropertiesButton");
            this.showHideRulePropertiesButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.AxisExpressionVisualizationProperties;
            this.showHideRulePropertiesButton.Name = "showHideRulePropertiesButton";
            this.showHideRulePropertiesButton.UseVisualStyleBackColor = true;
            this.showHideRulePropertiesButton.Click += new System.EventHandler(this.ShowRulesPropertyPage);
            // 
            // MovingAverageSnippetControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.showHideRulePropertiesButton);
            this.Controls.Add(this.hideEmptyValuesButton);
            this.Controls.Add(this.excludeIncompleteValuesCheckBox);
            this.Controls.Add(this.axisNameComboBox);
            this.Controls.Add(this.windowSizeNumericUpDown);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "MovingAverageSnippetControl";
            ((System.ComponentModel.ISupportInitialize)(this.windowSizeNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown windowSizeNumericUpDown;
        private AxisNameComboBox axisNameComboBox;
        private System.Windows.Forms.CheckBox excludeIncompleteValuesCheckBox;
        private HideEmptyValuesButton hideEmptyValuesButton;
        private System.Windows.Forms.Button showHideRulePropertiesButton;
    }
}
