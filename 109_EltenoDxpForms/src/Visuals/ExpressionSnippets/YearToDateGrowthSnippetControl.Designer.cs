namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
    partial class YearToDateGrowthSnippetControl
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(YearToDateGrowthSnippetControl));
            this.label2 = new System.Windows.Forms.Label();
            this.axisNameComboBox = new Elteno.Dxp.Forms.Visuals.ExpressionSnippets.AxisNameComboBox();
            this.hideEmptyValuesButton = new Elteno.Dxp.Forms.Visuals.ExpressionSnippets.HideEmptyValuesButton();
            this.showHideRulePropertiesButton = new System.Windows.Forms.Button();
            this.formattingButton = new Elteno.Dxp.Forms.Visuals.ExpressionSnippets.DropDownButton();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // axisNameComboBox
            // 
            this.axisNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.axisNameComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.axisNameComboBox, "axisNameComboBox");
            this.axisNameComboBox.Name = "axisNameComboBox";
            this.axisNameComboBox.OnAxisChangedCallback = null;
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
            // formattingButton
            // 
            resources.ApplyResources(this.formattingButton, "formattingButton");
            this.formattingButton.Name = "formattingButton";
            this.formattingButton.UseVisualStyleBackColor = true;
            this.formattingButton.DropDownOpening += new System.ComponentModel.CancelEventHandler(this.FormattingButtonDropDownOpening);
            // 
            // YearToDateGrowthSnippetControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.formattingButton);
            this.Controls.Add(this.showHideRulePropertiesButton);
            this.Controls.Add(this.hideEmptyValuesButton);
            this.Controls.Add(this.axisNameComboBox);
            this.Controls.Add(this.label2);
            this.Name = "YearToDateGrowthSnippetControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label2;
        private AxisNameComboBox axisNameComboBox;
        private HideEmptyValuesButton hideEmptyValuesButton;
        private System.Windows.Forms.Button showHideRulePropertiesButton;
        private DropDownButton formattingButton;
    }
}
